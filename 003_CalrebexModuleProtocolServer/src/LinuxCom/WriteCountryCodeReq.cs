namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 写入国家码请求参数
    /// </summary>
    public class WriteCountryCodeReq
    {
        /// <summary>
        /// 国家码缩写,比如中国是CN,印度的IN,美国US
        /// 注意参数是大写
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }
}
