namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 请求基类 (无数据的指令以 null 发送)
    /// </summary>
    public class BaseReq
    {
    }

    /// <summary>
    /// 应答基类
    /// </summary>
    public class BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
    }
}
