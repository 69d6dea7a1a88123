/*
 * Builds a configuration object from the cloud token and auth responses and the test-mode reply,
 * then sends it to the Wi-Fi module through WifiComServer. The chip model and NeedWriteMac decide
 * whether an identifier is sent as prod_idx or as uuid. Hotspot, key and pin fields are added only
 * when their inputs are present. SetConfig returns true only when the send succeeds and the
 * reply's Ret is set; every failure path fills retMsg with WriteAuthConfFail through
 * FunctionHelper.ReturnMessage.
 */
using System;
using System.Linq;
using Calrebex.AuthCollection.Model;
using System.Dynamic;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Code;
using ElleLin;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class WifiAuthBll
    {
        /// <summary>
        /// Must be assigned before SetConfig runs, because SetConfig calls it without a null check.
        /// </summary>
        public WiFiComServer WifiComServer { get; set; }

        public bool SetConfig(GetTokenInfoRspParas tokenInfo, CloudAuthRspModel rspParas, EnterTestModeRsp enterTestModeRsp, string wifiHotspotName, out AuthResultModel retMsg, string PSKSL = "")
        {
            retMsg = null;
            // An ExpandoObject lets fields be added only when they apply, so the config that is
            // sent holds just the keys set below.
            dynamic wifiConfig = new ExpandoObject();
            wifiConfig.auzkey = rspParas.result.accessKey;

            #region 获取进入产测的信息
            //选择wifi模块型号

            if (tokenInfo.result.moduleModelChip.ToLower().Contains("esp8266") || tokenInfo.result.moduleModelChip.ToLower().Contains("esp8285"))
            {
                // For ESP8266 or ESP8285 chips, a NeedWriteMac below 3 (for example 0, 1 or 2)
                // sends prod_idx, while 3 or more sends uuid.
                if (enterTestModeRsp.NeedWriteMac < 3)
                    wifiConfig.prod_idx = tokenInfo.result.productionId;
                else
                    wifiConfig.uuid = rspParas.result.uuid;
            }
            else
            {
                wifiConfig.uuid = rspParas.result.uuid;
            }
            wifiConfig.prod_test = Convert.ToBoolean(tokenInfo.result.test);
            #endregion

            #region wifi热点信息
            //wifi热点信息
            if (!string.IsNullOrEmpty(wifiHotspotName))
            {
                wifiConfig.ap_ssid = wifiHotspotName;
                if (!string.IsNullOrEmpty(tokenInfo.result.wifiPassword))
                {
                    wifiConfig.ap_pwd = tokenInfo.result.wifiPassword;
                }
            }
            else
            {
                // With no hotspot name, a product whose instructions contain "pin_hotspot" fails
                // here before anything is sent; any other product falls back to the fixed SSID.
                if (tokenInfo.result.instructions.Contains("pin_hotspot"))
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WifiHostNoNull), false);
                }
                wifiConfig.ap_ssid = "SmartLife";
            }
            #endregion

            #region 自定义写入信息
            //自定义写入信息

            //psk
            if (enterTestModeRsp.IsPskkey)
                wifiConfig.pskKey = rspParas.result.pskKey;

            //SL
            if (enterTestModeRsp.SL != -1)
                wifiConfig.pskKey = PSKSL;


            #endregion

            #region  模组程序指针,客户写入，要添加到头文件的数值
            if (!string.IsNullOrEmpty(tokenInfo.result.productId))
                wifiConfig.fac_pin = tokenInfo.result.productId;
            #endregion
            BaseRsp erroAckRsp;

            // If the send returns false, the failure uses FirmwareRetNull. If it returns true but
            // the reply's Ret is false, the failure uses FirmwareRetFail.
            if (WifiComServer.SetConfigInfo(wifiConfig, out erroAckRsp, 1, 50, 90))
            {
                if (erroAckRsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }
    }
}
