/*
 * Writes Matter resources and register-center settings to a device over the WiFi-COM channel. Each
 * method builds a payload, passes it to WifiComServer.SendData with 28 as the first argument, and
 * maps the outcome. A failed send yields a FirmwareRetNull description, a reply whose Ret is false
 * yields FirmwareRetFail, and only a successful reply returns true. The first two methods wrap
 * their data in a dynamic request with type 0 and the enum name as key, while the string overload
 * sends raw UTF-8 bytes.
 */
using System.Dynamic;
using System.Text;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// 用wifi-com模式写入认证信息或矩阵资源
    /// 承上启下
    /// </summary>
    public partial class WifiAuthBll
    {
        /// <summary>
        /// 写入矩阵资源到设备
        /// </summary>
        /// <param name="keyEnum">枚举值</param>
        /// <param name="resource">写入资源</param>
        /// <param name="retMsg">错误消息</param>
        /// <returns>true or false</returns>
        public bool WriteMatterResource(SetCertificateTypeEnum keyEnum, MatterResource resource,
            out AuthResultModel retMsg)
        {
            // Cleared up front so callers see null on success; only the failure branches assign a
            // result model.
            retMsg = null;

            var retRespData = new PublicKeyRsp();

            //封包
            dynamic req = new ExpandoObject();
            req.type = 0;
            // Enum ToString gives the member name, so the device receives the name rather than the
            // numeric value.
            req.key = keyEnum.ToString();

            dynamic value = new ExpandoObject();
            value.payload = resource.matterPayload;
            value.spakeParam = resource.spakeParam;
            value.cd = resource.cd;
            // The Matter fields are serialized to a JSON string first, so value travels as an
            // escaped string nested inside the outer request rather than as a nested object.
            req.value = JsonConvert.SerializeObject(value);

            // SendData returning false means no usable reply and maps to FirmwareRetNull, while a
            // reply with Ret false maps to FirmwareRetFail below. This call passes 1, 5 and 300
            // where the register-center write passes 5, 20 and 300.
            if (WifiComServer.SendData(28, req, out retRespData, 1, 5, 300))
            {
                if (!retRespData.Ret)
                {
                    //返回失败
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMatterResFail, out retMsg,
                        CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                //返回空
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMatterResFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }

            // Reached only when the send succeeded and the device reported Ret true.
            return true;
        }

        /// <summary>
        /// 写入设备中心到设备
        /// </summary>
        /// <param name="keyEnum">枚举值</param>
        /// <param name="deviceCentre">矩阵资源的设备中心部分</param>
        /// <param name="retMsg">错误消息</param>
        /// <returns>true or false</returns>
        public bool WriteDeviceCentre(SetCertificateTypeEnum keyEnum, DeviceAuthResAssignPskRegisterCenter deviceCentre,
            out AuthResultModel retMsg)
        {
            retMsg = null;

            var retRespData = new PublicKeyRsp();

            //封包
            dynamic req = new ExpandoObject();
            req.type = 0;
            req.key = keyEnum.ToString();
            var convert = new ConvertDeviceCenter();
            // With a null center, convert is serialized with whatever defaults ConvertDeviceCenter
            // has, so a request is still sent.
            if (deviceCentre != null)
            {
                convert.code = deviceCentre.code;
                // The boolean is sent as an integer: true becomes 1 and false becomes 0.
                convert.pub = deviceCentre.pub ? 1 : 0;
                convert.url0 = deviceCentre.url0;
                convert.url1 = deviceCentre.url1;
                convert.url2 = deviceCentre.url2;
                convert.url3 = deviceCentre.url3;
                convert.ca = deviceCentre.ca;
            }

            req.value = JsonConvert.SerializeObject(convert);

            if (WifiComServer.SendData(28, req, out retRespData, 5, 20, 300))
            {
                if (!retRespData.Ret)
                {
                    //返回失败
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteRegisterCenterFail, out retMsg,
                        CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                //返回空
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteRegisterCenterFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }

            return true;
        }

        /// <summary>
        /// 经典认证Json字符串 写入设备中心到设备
        /// </summary>
        /// <param name="keyEnum">枚举值</param>
        /// <param name="extraconfig">Json字符串</param>
        /// <param name="retMsg">错误消息</param>
        /// <returns>true or false</returns>
        public bool WriteDeviceCentre(SetCertificateTypeEnum keyEnum, string extraconfig, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Null or empty input stops here with RegisterCenterIsNull and an empty description,
            // before anything is sent.
            if (string.IsNullOrEmpty(extraconfig))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterCenterIsNull, out retMsg, "");
            }
            var retRespData = new PublicKeyRsp();
            //封包
            byte[] data = Encoding.UTF8.GetBytes(extraconfig);
            // The string's UTF-8 bytes go out as they are, without the type and key wrapper that
            // the other overloads build, and with no fifth argument to SendData.
            if (WifiComServer.SendData(28, data, out retRespData, 5, 20))
            {
                if (!retRespData.Ret)
                {
                    //返回失败
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteRegisterCenterFail, out retMsg,
                        CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                //返回空
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteRegisterCenterFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));

            }

            // As in the other writes, true means both the send and the device's Ret check
            // succeeded.
            return true;
        }
    }
}
