namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 获取临时蓝牙物理MAC地址
    /// </summary>
    public class GetTempBluetoothMACRsp:BaseRsp
    {
        /// <summary>
        /// 8字节蓝牙物理地址，hex字符串
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "addr")]
        public string Addr { get; set; }
    }
}
