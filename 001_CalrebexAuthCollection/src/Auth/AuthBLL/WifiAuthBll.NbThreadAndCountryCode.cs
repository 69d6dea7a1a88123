/*
 * Production-line device operations for a Wi-Fi module: reading identifiers, writing and verifying
 * configuration, local signatures, pairing PIN, Thread MAC and country-code power tables, plus one
 * cloud production check. Nearly every method sends a command through WifiComServer and then
 * checks two things in turn: whether the exchange succeeded, and whether the reply's Ret flag is
 * true. A failed exchange maps to FirmwareRetNull, and a false Ret maps to FirmwareRetFail.
 * Failures are turned into an AuthResultModel by FunctionHelper.ReturnMessage, and its result is
 * returned as the method's bool; retMsg stays null on success. Writes are paired with reads that
 * compare the device value with what was written, so callers should run the write first and keep
 * the written value for the read.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Code;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Enums;
using ElleLin;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class WifiAuthBll
    {
        #region 基础接口
        #region I.MX6/MT8518八核平台能力集采集参考代码
        /// <summary>
        /// 获取IMEI设备码
        /// </summary>
        /// <param name="imei"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool ReadImei(ref string imei, out AuthResultModel retMsg)
        {
            retMsg = null;

            // Pending bytes are discarded before the request goes out, so the reply read next is
            // not mixed with data left over from an earlier exchange.
            WifiComServer.ConnectEntity.ClearBuffer();
            dynamic req = new ExpandoObject();
            req.type = 4;
            req.key = "imei";

            UniversalDataReadRsp rsp;
            // imei is assigned only on a successful reply with Ret true; on either failure path
            // the caller's value is left unchanged.
            if (WifiComServer.SendData(28, req, out rsp, 1, 20, 200))
            {
                if (rsp.Ret == true)
                {
                    imei = rsp.Value;
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadImeiFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadImeiFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }
        #endregion

        #region (用于模拟器采集)
        /// <summary>
        /// 获取uuid
        /// </summary>
        /// <param name="rsp">uuid</param>
        /// <param name="retMsg">过程中返回的错误信息</param>
        /// <param name="timeout">获取uuid超时时间，单位毫秒</param>
        /// <returns></returns>
        public bool GetEfuseUuid(ref GetEfuseUuidRsp rsp, out AuthResultModel retMsg, long timeout = 8000)
        {
            // The stopwatch measures time across all attempts, so the timeout bounds the whole
            // method rather than each single call.
            Stopwatch stopwatch = new Stopwatch();
            retMsg = null;
            stopwatch.Start();
            WifiComServer.ConnectEntity.ClearBuffer();
            // Up to four attempts are made. A reply with Ret false or a failed exchange both lead
            // to another try, until four attempts are used or the elapsed time passes the timeout.
            for (int i = 0; i < 4; i++)
            {

                // The elapsed time is checked before each attempt, not during one, so the last
                // attempt can still run past the timeout.
                if (stopwatch.Elapsed.TotalMilliseconds > timeout) {

                    stopwatch.Stop();
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadEfuseUuidFail,  out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
                // The cast binds to timeout before the divisions, so with the default 8000 this
                // passes 8000/4/50 = 40. Multiplied by the final 50, that is 2000, a quarter of
                // the timeout.
                if (this.WifiComServer.GetEfuseUuid(out rsp, 1, (int)timeout/4/50, 50))
                {
                    if (rsp.Ret==true)
                    {
                        stopwatch.Stop();
                        return true;
                    }
                }
            }
            
            stopwatch.Stop();
            // Reached after four attempts without Ret true. rsp then holds whatever the last
            // attempt produced.
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadEfuseUuidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
        }

        /// <summary>
        /// 生产性判定
        /// </summary>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool PMSProducibilityJudgment(string efuseId,string tokenId, ref AuthEnforceabilityRsp rsp,out AuthResultModel retMsg)
        {
            retMsg = null;
            var req = new AuthEnforceabilityReq()
            {
                type = CheckType.EFUSEID,
                brunUuid = efuseId,
                tokenId=tokenId
            };

            // rsp is assigned before any check, so the caller receives the cloud response even
            // when the method returns false.
            rsp = CalrebexCloudIf.CheckAuthEnforceability(req, "1.0");

            // A null response is reported as a network problem. It is kept apart from a response
            // that arrives but reports failure.
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.PmsJudgeEfuseFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }

            // success says whether the cloud call itself worked, and result says whether
            // production is allowed. Both must be true to pass.
            if (rsp.success)
            {
                if (rsp.result == true)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.PmsJudgeEfuseFail, out retMsg, message:"Cloud check denied production");
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.PmsJudgeEfuseFail, out retMsg, message:"Cloud check failed: " + rsp.errorMsg);
            }
        }

        #endregion


        #region NB-IoT相关设置示例
        /// <summary>
        /// 写NB配置
        /// </summary>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetNBConfig(string nbConfig,  out AuthResultModel retMsg)
        {
            retMsg = null;

            SetCurrencyConfigInfoReq req = new SetCurrencyConfigInfoReq()
            {
                Type = 0,
                Key = "nbcfg",
                Value = nbConfig
            };

            SetCurrencyConfigInfoRsp rsp;
            // The value is written under the key "nbcfg" with Type 0. ReadNBConfig reads the same
            // key back with Type 4 to verify it.
            if (this.WifiComServer.SetCurrencyConfigInfo(req, out rsp, 1, 20, 150))
            {
                if (rsp.Ret == true)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteNbConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteNbConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));

        }


        /// <summary>
        /// 读NB配置
        /// </summary>
        /// <param name="nbConfig">该值是通过接口获取到，需要远端比对</param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool ReadNBConfig(string nbConfig, out AuthResultModel retMsg)
        {
            retMsg = null;

            GetCurrencyConfigInfoReq req = new GetCurrencyConfigInfoReq()
            {
                Type = 4,
                Key = "nbcfg"
            };
            GetCurrencyConfigInfoRsp rsp;
            if (this.WifiComServer.GetCurrencyConfigInfo(req, out rsp, 1, 20, 200))
            {
                if (rsp.Ret == true)
                {
                    // An empty or null value fails here before any comparison, even if the
                    // expected nbConfig is itself empty.
                    if (!string.IsNullOrEmpty(rsp.Value))
                    {
                        // This is an exact, case-sensitive string comparison against the value the
                        // caller expects, so any whitespace or formatting difference fails.
                        if (nbConfig == rsp.Value)
                        {
                            return true;
                        }
                        else
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadNbConfigCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_Mismatch));
                        }
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadNbConfigCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_ValueNull));
                    }
                }
                else
                {
                    // The firmware's error code and message are appended directly after the
                    // description, with no separator before the code.
                    var message = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail) + rsp.ErrCode + " \n" + rsp.ErrMsg;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadNbConfigCheckFail, out retMsg, message);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadNbConfigCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }


      
        #endregion
        #endregion


        #region 本地签名
        /// <summary>
        /// 获取本地签名Hash
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool ReadLocalSignHash(out string hash, out AuthResultModel retMsg)
        {
            retMsg = null;
            hash = "";
            string message = "";

            // The initial empty string is overwritten by GeneralRead's out parameter, so on
            // failure hash holds whatever GeneralRead set.
            if (!GeneralRead(GeneralWriteOrReadEnum.localAuthSignHash,out hash,out message))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignHashFail, out retMsg, message);
            }

            return true;
        }

        /// <summary>
        /// 将认证服务器的签名写入到模块中
        /// </summary>
        /// <param name="value"></param>
        /// <param name="crcCheck"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteLocalSign(string value,int crcCheck, out AuthResultModel retMsg)
        {
            retMsg = null;
            string message;

            // The write uses MAX_PARTITION_PACKAGE_SIZE and the caller's crcCheck.
            // WriteDistributeNetPin uses the shorter overload, which takes neither.
            if (!GeneralWrite(GeneralWriteOrReadEnum.localAuthSignMessage, value, MAX_PARTITION_PACKAGE_SIZE,out message,crcCheck))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteLocalSignResFail, out retMsg, message);
            }
            return true;
        }

        /// <summary>
        /// 获取本地签名认证结果
        /// </summary>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool ReadLoaclSignResult(out AuthResultModel retMsg)
        {
            retMsg = null;
            string value, message;

            // The value read back is not inspected; success depends only on GeneralRead returning
            // true.
            if (!GeneralRead(GeneralWriteOrReadEnum.localAuthSignMessageResult,out value, out message))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignResultFail, out retMsg, message);
            }

            return true;
        }

        /// <summary>
        /// 写入配网pin码
        /// </summary>
        /// <param name="value"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteDistributeNetPin(string value, out AuthResultModel retMsg)
        {
            retMsg = null;

            if (!GeneralWrite(GeneralWriteOrReadEnum.distributeNetPin, value, out string message))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCloudPinFail, out retMsg, message);
            }
            return true;
        }
        //读取配网pin码
        public bool ReadDistributeNetPin(string writeValue,out AuthResultModel retMsg)
        {
            retMsg = null;
            
            
            if (!GeneralRead(GeneralWriteOrReadEnum.distributeNetPin, out string readValue, out string message))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCloudPinFail, out retMsg, message);
            }
            // The PIN read from the device must equal the one just written. On a mismatch, both
            // values are put in the message so the difference can be seen.
            if (readValue != writeValue)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCloudPinFail, out retMsg, "CloudPinValue:"+ writeValue +",Firmware:" + readValue);
            }



            return true;
        }

        /// <summary>
        /// 获取join thread组网的eui和EUI128的后4字节
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetMacAndMuidThread(ref GetMacAndMuidRsp rsp,out AuthResultModel retMsg)
        {
            retMsg = null;

            WifiComServer.ConnectEntity.ClearBuffer();

            // Only a failed exchange is retried, up to four times. A reply with Ret false ends the
            // method at once instead of trying again.
            for (int i=0; i < 4; i++)
            {
                // Command 240 is sent with the two sub-command bytes 1, 5 and no request body.
                // SetThreadMac uses the same command with 1, 6.
                if (this.WifiComServer.SendData<BaseReq, GetMacAndMuidRsp>(240, new byte[] { 1, 5 }, null, out rsp, 1, 40, 50, 6))
                {
                    if (rsp.Ret == true)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacMuidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacMuidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// 写入MAC
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public bool SetThreadMac(string mac,out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            // The anonymous object is sent as the request body, so the field name mac becomes the
            // key of the sent payload.
            dynamic req = new
            {
                mac = mac
            };

            BaseRsp rsp = new BaseRsp();
            // The BaseRsp created above is replaced by the out argument, so the reply checked is
            // always the one from this call.
            if (this.WifiComServer.SendData<object, BaseRsp>(240, new byte[] { 1, 6 }, req, out rsp, 1, 40, 50, 6))
            {
                if (rsp.Ret == true)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }
        #endregion

        #region 国家码
        /// <summary>
        /// 写国家码
        /// </summary>
        /// <param name="tokenInfo"></param>
        /// <param name="Dic"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetCountryCodeV2(GetTokenInfoRspParas tokenInfo,ref Dictionary<string,object> Dic,out AuthResultModel retMsg)
        {
            retMsg = null;

            // The power table is downloaded synchronously from the URL in the token info. Network
            // or parse errors are not caught here and propagate to the caller.
            byte[] dataBuffer = new WebClient().DownloadData(tokenInfo.result.powerParamFileUrl);//获取功率表
            // Encoding.Default follows the platform: the system ANSI code page on .NET Framework,
            // UTF-8 on .NET Core and later. SetCountryCode encodes with the same setting.
            string jsonText = Encoding.Default.GetString(dataBuffer);
            // An empty download returns true without writing anything, and Dic keeps the caller's
            // value.
            if (string.IsNullOrEmpty(jsonText))
            {
                return true;
            }
            // Dic is replaced by the parsed table before writing. The caller can then pass the
            // same dictionary to GetCountryCodeV2 to verify what the device stored.
            Dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonText);
           return SetCountryCode(Dic, out retMsg);
        }

        /// <summary>
        /// 拦截型写入国家码
        /// </summary>
        /// <param name="Dic"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetCountryCode(Dictionary<string,object> Dic, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The dictionary is serialized back to JSON, so the device receives Newtonsoft's
            // formatting rather than the downloaded text byte for byte.
            string json = JsonConvert.SerializeObject(Dic);

            byte[] send_data = Encoding.Default.GetBytes(json);
            BaseRsp rsp;
            // Command 18 writes the table, and GetCountryCodeV2 reads it back with command 19.
            if (this.WifiComServer.SendData<byte[], BaseRsp>(18, send_data, out rsp, 1, 60, 50))
            {
                if(rsp.Ret == true)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }


        }
        #endregion

        #region 国家码读取
        /// <summary>
        /// 读取国家码
        /// </summary>
        /// <param name="Dic"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetCountryCodeV2(Dictionary<string,object> Dic, out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            BaseReq req = null;

            ReadCountryCodeV2Rsp rsp;

            // Command 19 takes no request body, so a null BaseReq is passed.
            if (this.WifiComServer.SendData<BaseReq, ReadCountryCodeV2Rsp>(19, req, out rsp, 1, 60, 50))
            {
                // A null reply after a successful exchange is treated as a firmware failure. Only
                // a failed exchange is reported as no reply.
                if (rsp != null)
                {
                    var value = rsp.Info;
                    // The device returns the table as a JSON string in Info, which is parsed into
                    // a dictionary so it can be compared by content with the table that was
                    // written.
                    var rspDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(value);


                    // Comparing both sides as JSON objects by content makes the order of entries
                    // irrelevant, so only matching pairs count. Both tables must hold the same set
                    // of keys: an extra or missing key on either side fails the check even when
                    // every shared key matches.
                    var result = JToken.DeepEquals(JToken.FromObject(rspDic), JToken.FromObject(Dic));

                    if (result)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CountryCodeMismatch));
                    }

                }
                else
                {
                    // Unlike the other readers, this branch is reached on a null reply rather than
                    // on a false Ret flag.
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }

        }
        #endregion
    }
}
