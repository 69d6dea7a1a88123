/*
 * Shapes for logging in and for looking up what a token allows: its full TokenInfo, the work order
 * it belongs to, a serial number assigned from it, and a production-info detail query by type and
 * value. Each request extends BaseRequest and each reply extends BaseResponse. The login,
 * work-order and SN replies return a bare string in result, while GetTokenInfoRspParas returns
 * TokenInfo. ProductionInfoDetailRsp adds no members, so only the base response fields of that
 * reply can be read.
 */
using System.Collections.Generic;

namespace ElleLin
{
    /// <summary>
    /// 登录请求：账号与密码
    /// </summary>
    public class UserLoginReqParas : BaseRequest
    {
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// 登录应答；result 为会话标识，由 CalrebexCloudIf 保存供后续调用使用
    /// </summary>
    public class UserLoginRsp : BaseResponse
    {
        public string result { get; set; }
    }

    public class GetTokenInfoReqParas : BaseRequest
    {
        public string tokenId { get; set; }
    }

    public class GetTokenInfoRspParas : BaseResponse
    {
        public TokenInfo result { get; set; }
    }

    /// <summary>
    /// 令牌信息（授权流程按此选择模组类型、指令与附加步骤）
    /// </summary>
    public class TokenInfo
    {
        public string id { get; set; }
        /// <summary>
        /// 协议类型，如 wifi、nb、nbIot、gprs、cat1、ble、zigbee、thread、linux
        /// </summary>
        public string type { get; set; }
        public string productId { get; set; }
        public string productionId { get; set; }
        public string moduleModelChip { get; set; }
        /// <summary>
        /// 须与模组主固件版本一致
        /// </summary>
        public string firmwareVersion { get; set; }
        public string fingerprint { get; set; }
        public string firmwareKey { get; set; }
        public string firmwareConfigUrl { get; set; }
        public string firmwareConfigMd5 { get; set; }
        public bool supportFirmwareConfig { get; set; }
        public string countryCode { get; set; }
        /// <summary>
        /// instructions holds bare codes, while instructionsV2 pairs each code with its own JSON
        /// configuration text; both lists, like cloudCapabilityList and componentPropertyList, stay
        /// null unless the reply fills them.
        /// </summary>
        public List<string> instructions { get; set; }
        public List<InstructionModel> instructionsV2 { get; set; }
        public List<int> cloudCapabilityList { get; set; }
        public List<ComponentPropertyModel> componentPropertyList { get; set; }
        /// <summary>
        /// pidBindingRelation is an int, and supportFirmwareConfig and test are bools, so an absent
        /// field reads as 0 or false rather than null.
        /// </summary>
        public int pidBindingRelation { get; set; }
        public string powerParamFileUrl { get; set; }
        public string bootPictureUrl { get; set; }
        public bool test { get; set; }
        public string wifiHotspotName { get; set; }
        public string wifiPassword { get; set; }
    }

    /// <summary>
    /// 指令：code 为指令码，extConfig 为其 JSON 配置文本
    /// </summary>
    public class InstructionModel
    {
        public string code { get; set; }
        public string extConfig { get; set; }
    }

    public class ComponentPropertyModel
    {
        public string propertyKey { get; set; }
        public string propertyValue { get; set; }
    }

    public class GetWorkOrderByTokenIdReqParas : BaseRequest
    {
        public string tokenId { get; set; }
    }

    /// <summary>
    /// result 为令牌所属工单号
    /// </summary>
    public class GetWorkOrderByTokenIdRspParas : BaseResponse
    {
        public string result { get; set; }
    }

    public class TokenSnReq : BaseRequest
    {
        public string tokenId { get; set; }
    }

    /// <summary>
    /// result 为分配的 SN
    /// </summary>
    public class TokenSnRsp : BaseResponse
    {
        public string result { get; set; }
    }

    public class ProductionInfoDetailReq : BaseRequest
    {
        public string type { get; set; }
        public string value { get; set; }
    }

    public class ProductionInfoDetailRsp : BaseResponse
    {
    }
}
