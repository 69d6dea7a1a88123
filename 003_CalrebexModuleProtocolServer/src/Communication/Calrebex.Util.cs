/*
 * Converts frame objects to and from bytes by reflection. Properties marked with FrameFormat are
 * ordered by FieldIndex. ConvertFrameToBytes concatenates their values, and ExtractFrame scans a
 * receive buffer for a frame whose fixed fields match a pattern object, using DataLength to size
 * the Data field and comparing the received check byte against the one the parsed frame computes.
 * CalculateLength builds big-endian length fields, and the string helpers format bytes for logs
 * and parse hex input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Calrebex.Util
{
    /// <summary>
    /// 帧字段描述: FieldIndex 为字段顺序, Length 为定长字段的字节数 (Data 为变长, 由 DataLength 决定)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FrameFormatAttribute : Attribute
    {
        /// <summary>
        /// Only the order matters, so gaps are allowed, as with 10 for Data.
        /// </summary>
        public int FieldIndex { get; set; }
        /// <summary>
        /// Ignored for the property named Data, whose size comes from DataLength.
        /// </summary>
        public int Length { get; set; }
    }

    /// <summary>
    /// 帧转字节时取的字段; 两者都输出整帧
    /// </summary>
    public enum FrameFieldType
    {
        All,
        Ihc
    }

    /// <summary>
    /// 解帧结果
    /// </summary>
    [Flags]
    public enum ExtractResult
    {
        None = 0,
        /// <summary>取出了一个完整帧</summary>
        Over = 0x01,
        /// <summary>该帧与模板相符</summary>
        ExactSucceed = 0x02,
        /// <summary>帧前有被跳过的字节 (errorData)</summary>
        Error = 0x04,
        /// <summary>缓冲区结束于一个未收完的帧</summary>
        ExceptOver = 0x08,
        /// <summary>缓冲区恰好是一个相符的完整帧</summary>
        Runout = Over | ExactSucceed | 0x10
    }

    public static class CommunicationHelper
    {
        /// <summary>
        /// 把 value 转为 byteCount 个字节 (大端)
        /// </summary>
        public static byte[] CalculateLength(int value, int byteCount = 2)
        {
            // Example: CalculateLength(300) gives 01 2C. Bits beyond byteCount are dropped, so
            // 70000 with 2 bytes gives 11 70.
            var result = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                result[byteCount - 1 - i] = (byte)(value >> (8 * i));
            }
            return result;
        }

        /// <summary>
        /// 带 FrameFormat 的属性按 FieldIndex 排序; 同名属性取最派生类的声明
        /// </summary>
        public static List<PropertyInfo> SortFrameProp(Type frameType)
        {
            // When a derived class hides a property with the same name, grouping by name keeps
            // only the most-derived declaration, so each field appears once.
            return frameType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<FrameFormatAttribute>() != null)
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First())
                .OrderBy(p => p.GetCustomAttribute<FrameFormatAttribute>().FieldIndex)
                .ToList();
        }

        /// <summary>
        /// Counts the types up to object; a larger number means a more derived class.
        /// </summary>
        private static int Depth(Type type)
        {
            int depth = 0;
            for (; type != null; type = type.BaseType) depth++;
            return depth;
        }

        /// <summary>
        /// 帧转字节: 按字段顺序拼接非空字段 (校验字段在取值时计算)
        /// </summary>
        public static List<byte> ConvertFrameToBytes<T>(this T frame, FrameFieldType type = FrameFieldType.All)
        {
            var bytes = new List<byte>();
            // Uses the runtime type, so derived fields are included even when the frame is passed
            // as a base type. Null fields are skipped, and Check is computed when it is read.
            foreach (var prop in SortFrameProp(frame.GetType()))
            {
                if (prop.GetValue(frame, null) is byte[] value)
                {
                    bytes.AddRange(value);
                }
            }
            return bytes;
        }

        /// <summary>
        /// 从 buffer 中取出第一个与 pattern 相符的帧. pattern 的非空字段 (DataLength/Data/Check 除外) 须相等;
        /// 按 pattern 的首字段 (帧头) 查找, 校验错的帧和不相符的帧被跳过. pattern 为 null 时只在偏移 0 解析.
        /// errorData 为帧前被跳过的字节.
        /// </summary>
        public static ExtractResult ExtractFrame<T>(byte[] buffer, T pattern, out T frame, out byte[] errorData) where T : new()
        {
            frame = default(T);
            buffer = buffer ?? new byte[0];
            var props = SortFrameProp(typeof(T));
            // The pattern's first field acts as the sync word; if it is null, every offset is
            // tried.
            byte[] sync = pattern == null ? null : props[0].GetValue(pattern, null) as byte[];
            // Without a pattern, only offset 0 is parsed.
            int lastPos = pattern == null ? 0 : buffer.Length - 1;

            for (int pos = 0; pos <= lastPos && pos < buffer.Length; pos++)
            {
                // Near the end of the buffer only the bytes present are compared, so a header
                // split across reads still counts as a candidate.
                if (sync != null && !MatchAt(buffer, pos, sync)) continue;

                int length = ParseFrame(buffer, pos, props, pattern, out T parsed, out bool matched);
                // A frame starting here is incomplete: scanning stops, and the bytes before it are
                // reported while the partial frame stays in the buffer.
                if (length == 0)
                {
                    // 帧未收完
                    errorData = buffer.Take(pos).ToArray();
                    return ExtractResult.ExceptOver | (pos > 0 ? ExtractResult.Error : ExtractResult.None);
                }
                // Bad length or check: advance one byte and retry.
                if (length < 0) continue;
                if (!matched)
                {
                    // 校验正确但不是要的帧, 整帧跳过
                    pos += length - 1;
                    continue;
                }

                frame = parsed;
                errorData = buffer.Take(pos).ToArray();
                // Runout means the buffer is exactly one matching frame with nothing before or
                // after it.
                if (pos == 0 && length == buffer.Length) return ExtractResult.Runout;
                return ExtractResult.Over | ExtractResult.ExactSucceed | (pos > 0 ? ExtractResult.Error : ExtractResult.None);
            }

            // No frame was found, so the whole buffer counts as skipped bytes.
            errorData = buffer;
            return buffer.Length > 0 ? ExtractResult.Error : ExtractResult.None;
        }

        /// <summary>
        /// buffer 在 pos 处以 sync 开头 (缓冲区到尾时只比较已有的字节)
        /// </summary>
        private static bool MatchAt(byte[] buffer, int pos, byte[] sync)
        {
            for (int i = 0; i < sync.Length && pos + i < buffer.Length; i++)
            {
                if (buffer[pos + i] != sync[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// 在 pos 处解析一帧: 返回帧长, 0 = 未收完, -1 = 不是有效帧 (长度或校验错)
        /// </summary>
        private static int ParseFrame<T>(byte[] buffer, int pos, List<PropertyInfo> props, T pattern, out T frame, out bool matched) where T : new()
        {
            frame = new T();
            matched = true;
            int index = pos, dataLength = -1, checkIndex = -1;
            byte[] check = null;
            for (int n = 0; n < props.Count; n++)
            {
                var prop = props[n];
                var format = prop.GetCustomAttribute<FrameFormatAttribute>();
                // If Data comes before DataLength, dataLength is still -1 and the frame is
                // rejected; a computed negative length is rejected the same way.
                int length = prop.Name == "Data" ? dataLength : format.Length;
                if (length < 0) return -1;
                // Running past the buffer means the frame is not fully received, and 0 is
                // returned.
                if (index + length > buffer.Length) return 0;
                var value = new byte[length];
                Array.Copy(buffer, index, value, 0, length);
                index += length;

                // Check is a computed property that cannot be set; the received bytes are kept and
                // compared once every other field is filled.
                if (prop.Name == "Check")
                {
                    check = value;
                    checkIndex = n;
                    continue;
                }
                prop.SetValue(frame, value, null);

                if (prop.Name == "DataLength")
                {
                    // DataLength 计入它与 Data 之间的定长字段
                    dataLength = value.Aggregate(0, (sum, b) => (sum << 8) + b)
                        - props.Skip(n + 1).TakeWhile(p => p.Name != "Data").Sum(p => p.GetCustomAttribute<FrameFormatAttribute>().Length);
                }
                else if (prop.Name != "Data" && pattern != null && prop.GetValue(pattern, null) is byte[] expect && !expect.SequenceEqual(value))
                {
                    matched = false;
                }
            }
            // The check getter recomputes over the parsed fields, so this compares the received
            // byte with the sum of the preceding bytes mod 256.
            if (check != null && !check.SequenceEqual((byte[])props[checkIndex].GetValue(frame, null))) return -1;
            return index - pos;
        }

        /// <summary>
        /// 字节转十六进制字符串 (小写), count = -1 为全部; null 得 ""
        /// </summary>
        public static string ConvertByteToHexString(this byte[] data, int count = -1, string separator = "")
        {
            if (data == null) return "";
            // The bytes are written as lowercase two-digit hex joined by separator; for example,
            // 0A FF with separator " " gives "0a ff".
            return string.Join(separator, data.Take(count == -1 ? data.Length : count).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// 字节按 UTF-8 转字符串; null 得 null
        /// </summary>
        public static string ConvertByteToString(this byte[] data)
        {
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// 十六进制字符串转字节, 忽略空白, 大小写均可
        /// </summary>
        public static byte[] ConvertHexStringToByte(this string hex)
        {
            if (hex == null) return null;
            var digits = new string(hex.Where(c => !char.IsWhiteSpace(c)).ToArray());
            // An odd digit count drops the last digit, so "abc" gives the single byte ab; a
            // non-hex character makes Convert.ToByte throw FormatException.
            var bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(digits.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }

    public static class StringHelper
    {
        /// <summary>
        /// 十六进制字符串转字节
        /// </summary>
        public static byte[] HexStringToBytes(string hex)
        {
            // A null input returns null.
            return CommunicationHelper.ConvertHexStringToByte(hex);
        }
    }
}
