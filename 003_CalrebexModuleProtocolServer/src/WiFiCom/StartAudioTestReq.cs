
namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 启动麦克风音频录制 Req
    /// </summary>
    public class StartAudioTestReq
    {
        /// <summary>
        /// 麦克风ID
        /// </summary>
        public int MicID { get; set; }
    }
}
