using Calrebex.Module.ProtocolServer.WiFiCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux读取HomeKit数据回复模型, 字段与WiFi的GetHomekitAtokenRsp相同(含ver)
    /// </summary>
    public class ReadHomekitRsp : GetHomekitAtokenRsp
    {
    }
}
