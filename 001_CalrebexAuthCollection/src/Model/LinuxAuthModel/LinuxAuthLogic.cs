/*
 * Command bytes for the Linux provisioning flow: reading config, the three-step file download and
 * generic key/value config.
 */
namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux授权流程用到的命令字
    /// </summary>
    public class LinuxAuthLogic
    {
        /// <summary>
        /// The byte base type keeps each command within one byte. The last value is written in
        /// decimal, unlike the others.
        /// </summary>
        public enum CommandType : byte
        {
            /// <summary>读取授权配置, 与ReadConfigInfo(out, out)发送的命令4相同</summary>
            READ_CONFIG_INFO = 0x04,
            /// <summary>文件下发准备</summary>
            PREPAIR_DOWNLOAD_FILE = 0x30,
            /// <summary>文件数据分包</summary>
            DOWNLOADING_FILE = 0x31,
            /// <summary>文件下发结束</summary>
            FINISH_DOWNLOAD_FILE = 0x32,
            /// <summary>通用配置读写(key/value), 与写默认语言等相同的命令82</summary>
            WRITE_URL_CONFIG_INFOR_AND_CHECK = 82,
        }
    }
}
