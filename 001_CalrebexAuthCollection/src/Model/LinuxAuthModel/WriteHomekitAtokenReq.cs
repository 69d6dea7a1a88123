using Calrebex.Module.ProtocolServer.WiFiCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux写入HomeKit数据请求模型, 字段与WiFi的SetHomekitAtokenReq相同
    /// </summary>
    public class WriteHomekitAtokenReq : SetHomekitAtokenReq
    {
    }
}
