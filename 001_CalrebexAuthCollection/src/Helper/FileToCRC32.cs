/*
 * Computes CRC-32 with a 256-entry lookup table built once at type load, for byte arrays, UTF-8
 * strings and whole files.
 */
using System.IO;
using System.Text;

namespace Calrebex.AuthCollection.Helper
{
    /// <summary>
    /// CRC-32 (IEEE 802.3: 多项式0xEDB88320反射, 初值和结果异或0xFFFFFFFF), 结果按int返回
    /// </summary>
    public static class FileToCRC32
    {
        private static readonly uint[] table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    // Eight shift-and-xor steps per index build the table entry for one byte in
                    // reflected form.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                t[i] = c;
            }
            return t;
        }

        /// <summary>
        /// 字节数组的CRC32
        /// </summary>
        public static int GetCRC32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            // unchecked lets values above int.MaxValue wrap to negative ints. The bits are kept,
            // so "123456789" gives 0xCBF43926 either way.
            return unchecked((int)(crc ^ 0xFFFFFFFF));
        }

        /// <summary>
        /// 字符串(UTF-8)的CRC32
        /// </summary>
        public static int GetCRC32(this string data)
        {
            return GetCRC32(Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// 文件的CRC32, 8位大写十六进制
        /// </summary>
        public static string GetFileCRC32(string path)
        {
            // X8 on a negative int prints its two's-complement bits, giving 8 upper-case hex
            // digits with no sign.
            return GetCRC32(File.ReadAllBytes(path)).ToString("X8");
        }
    }
}
