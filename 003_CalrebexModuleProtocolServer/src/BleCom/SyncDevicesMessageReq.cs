/*
 * Request body for the 0x00 0x1F device-sync command, carrying one JSON field, max_sync_time.
 */
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.BleCom
{
    public class SyncDevicesMessageReq : BaseReq
    {
        /// <summary>
        /// 超时时间
        /// </summary>
        [JsonProperty(PropertyName = "max_sync_time")]
        public int max_sync_time { get; set; }
    }
}
