/*
 * Serializes to a JSON object with the keys fileType, md5, size and fileName; Size is an int, so a
 * file larger than int.MaxValue bytes cannot be described.
 */
using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux文件下发前的准备请求模型
    /// </summary>
    public class PrepairDownloadFileReq
    {
        [JsonProperty(PropertyName = "fileType")]
        public string FileType { get; set; }

        [JsonProperty(PropertyName = "md5")]
        public string Md5 { get; set; }

        [JsonProperty(PropertyName = "size")]
        public int Size { get; set; }

        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }
    }
}
