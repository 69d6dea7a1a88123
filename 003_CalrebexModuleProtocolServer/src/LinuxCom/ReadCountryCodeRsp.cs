namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 读取国家码
    /// </summary>
    public class ReadCountryCodeRsp:BaseRsp
    {
        /// <summary>
        /// 国家码,比如CN,DE,US这种缩写,需要为大写
        /// 已经定义的国家码列表参考：wifi_common.h
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }
}
