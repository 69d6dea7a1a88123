/*
 * Runs a device authorization sequence that mixes Bluetooth passthrough commands to a device with
 * calls to cloud services through CalrebexCloudIf. The device side reads the board MAC, then
 * writes access key, uuid and MAC into the device configuration and reads them back to compare.
 * The cloud side looks up a MAC by work order and SN (or takes it from a supplied list), registers
 * a token or work order to obtain credentials, and validates the written result. Every method
 * reports success as a bool and, on failure, fills retMsg through FunctionHelper.ReturnMessage and
 * returns its result. The class does not enforce an order; the caller passes each step's outputs
 * into the next.
 */
using System;
using Newtonsoft.Json;
using System.Dynamic;
using ElleLin;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.AuthCollection.Server;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;


namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public class BleAuthPassthroughBll
    {

        #region 变量
        /// <summary>
        /// 蓝牙透传通讯对象
        /// </summary>
        public BluetoothPassthroughComServer bleComServer { get; set; }
        /// <summary>
        /// 最终返回
        /// </summary>
        public AuthResultModel m_retMsg = null;
        /// <summary>
        /// 分包发送，每包长度
        /// </summary>
        public readonly int MAX_PARTITION_PACKAGE_SIZE = 180; 
        #endregion

        #region 构造函数
        public BleAuthPassthroughBll(BluetoothPassthroughComServer _BleComServer)
        {
            // The channel is stored as given, and ReadPcbaMac and WriteAndCheckConfig use it on
            // every call.
            this.bleComServer = _BleComServer;
        }
        #endregion
        /// <summary>
        /// 读取pcbaMac
        /// </summary>
        /// <param name="mac">返回的Mac地址</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns>成功-true/失败-false</returns>
        public bool ReadPcbaMac(ref string mac,out AuthResultModel retMsg)
        {
            // Outputs are reset first, so on any failure path mac is left empty rather than
            // holding a caller's earlier value.
            retMsg = null;
            mac = string.Empty;
            // Buffered data on the connection is cleared before sending, so the reply parsed next
            // should belong to this request rather than an earlier exchange.
            this.bleComServer.ConnectEntity.ClearBuffer();
            ReadMacRsp rsp;
            // Command 19 is sent with no payload; the three numeric arguments are passed straight
            // to SendData. A false return and a reply with Ret false are reported under different
            // descriptions (no reply versus firmware failure) but the same ReadMacFail code.
            if (bleComServer.SendData<object, ReadMacRsp>((byte)19, null, out rsp, 3, 3, 300)){
                if (rsp.Ret)
                {
                    mac = rsp.Mac;
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, CommonMsgCode.FirmwareRetFail.GetCurrentCodeDesc());
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, CommonMsgCode.FirmwareRetNull.GetCurrentCodeDesc());
            }

        }
        /// <summary>
        /// 获取注册信息
        /// </summary>
        /// <param name="authInfo">验证信息</param>
        /// <param name="mac">设备Mac地址</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <param name="authRsp">返回的验证结果</param>
        /// <returns>成功-true/失败-false</returns>
        public bool TokenRegister(AuthInfoModel authInfo, string mac,out AuthResultModel retMsg, out TokenAuthRsp authRsp, string sn = "")
        {
            // Reads the token id through m_tokenInfo.result, so authInfo must carry a populated
            // token result before this is called.
            string tokenId = authInfo.m_tokenInfo.result.id;
            retMsg = null;
            TokenAuthReq req = new TokenAuthReq()
            {
                tokenId = tokenId,
                mac =mac,
                sftVersion = CalrebexCloudIf.SftVersion
            };
            // The SN is copied only when non-empty; otherwise req.sn keeps whatever value the
            // request type starts with.
            if (!string.IsNullOrEmpty(sn))
            {
                req.sn = sn;
            }
            // A null response is treated as a network problem; a non-null response with success
            // false passes the cloud's own errorMsg back instead.
            authRsp = CalrebexCloudIf.TokenAuth(req, "1.0");
            if (authRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, CommonMsgCode.PleaseCheckNet.GetCurrentCodeDesc());
            }
            // On success the log report reads authRsp.result.uuid, so a successful response is
            // expected to carry a result.
            if (authRsp.success)
            {
                //拼装聚合日志295由生产测试工具调用此接口拼装
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, authRsp.result.uuid);

                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, authRsp.errorMsg);
            }
        }
        
        /// <summary>
        /// 写入uuid，授权码等
        /// </summary>
        /// <param name="cloudAccessKey"></param>
        /// <param name="cloudUuid"></param>
        /// <param name="cloudMac"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteAndCheckConfig(string cloudAccessKey, string cloudUuid, string cloudMac, out AuthResultModel retMsg)
        {

            retMsg = null;
            // The payload is built as a dynamic object, so the member names auzkey, uuid, mac and
            // prod_test are exactly what SetConfigInfo receives.
            dynamic data = new ExpandoObject();
            data.auzkey = cloudAccessKey;
            data.uuid = cloudUuid;
            // The MAC is written in reversed form; the read-back check reverses the device value
            // again, so both sides are compared in the cloud's order.
            data.mac = FunctionHelper.GetReverseMac(cloudMac);
            data.prod_test = false;
            BaseRsp rsp;
            if (this.bleComServer.SetConfigInfo(data, out rsp, 3, 20, 300))
            {
                if (rsp.Ret)
                {
                    GetConfigInfoRsp configInfo;
                    // After a successful write the configuration is read back to confirm the
                    // device really stored the values, with retry and timing arguments different
                    // from the write.
                    if (this.bleComServer.GetConfigInfo(out configInfo, 1, 6, 1000))
                    {
                        if (configInfo.Ret)//防止出现 回复中不带ret字段的情况
                        {
                            // The checks run in a fixed order and only the first mismatch is
                            // reported: if both the key and uuid differ, only the AccessKey
                            // message is returned. The MAC is compared only when the device
                            // reports a non-empty Mac, so an empty Mac passes.
                            bool isWriteAuzkeyFail = (configInfo.Auzkey != cloudAccessKey);
                            bool isWriteUuidFail = (configInfo.Uuid != cloudUuid);
                            bool isWriteMacFail = (!string.IsNullOrEmpty(configInfo.Mac) && FunctionHelper.GetReverseMac(configInfo.Mac) != cloudMac);
                            if (isWriteAuzkeyFail)
                            {
                                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfigCheckFail, out retMsg, "Write AccessKey:" + cloudAccessKey + ",Read AccessKey" + configInfo.Auzkey);
                            }
                            if (isWriteUuidFail)
                            {
                                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfigCheckFail, out retMsg, "Write Uuid:" + cloudUuid + ",Read Uuid" + configInfo.Uuid);
                            }
                            if (isWriteMacFail)
                            {
                                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfigCheckFail, out retMsg, "Write Mac:" + cloudMac + ",Read Mac" + configInfo.Mac);
                            }
                            return true;


                        }
                        else
                        {
                            // Read-back failures use ReadAuthConfFail while write failures below
                            // use WriteAuthConfFail, letting the caller tell which half of the
                            // round trip went wrong.
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CommonMsgCode.FirmwareRetFail.GetCurrentCodeDesc());

                        }


                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CommonMsgCode.FirmwareRetNull.GetCurrentCodeDesc());

                    }

                }
                else
                {
                    // The device answered the write but with Ret false, which is reported as a
                    // firmware failure rather than a missing reply.
                    string retMsgStr = CommonMsgCode.FirmwareRetFail.GetCurrentCodeDesc();
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, retMsgStr);
                    
                }


            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CommonMsgCode.FirmwareRetNull.GetCurrentCodeDesc());

            }

        }

        /// <summary>
        /// calrebex.mcs.token.cloud.check授权校验
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="auzkey"></param>
        /// <param name="mac"></param>
        /// <param name="authCheckReq"></param>
        /// <param name="validateRsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool TokenCloudCheck(string uuid, string auzkey, string mac,CloudAuthReqModel authCheckReq, out TokenAuthValidateRsp validateRsp, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The token id and software version come from the check request, while uuid, key and
            // MAC are the values just written to the device.
            TokenAuthValidateReq req = new TokenAuthValidateReq()
            {
                tokenId= authCheckReq.tokenId,
                uuid = uuid,
                accessKey = auzkey,
                sftVersion= authCheckReq.sftVersion,
                mac= mac
            };

            // Null means no usable response and is reported as a network problem; otherwise only
            // the success flag decides the outcome.
            validateRsp = CalrebexCloudIf.TokenAuthValidate(req, "1.0");
            if (validateRsp==null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CommonMsgCode.PleaseCheckNet.GetCurrentCodeDesc());
            }
            else if (validateRsp.success)
            {
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, validateRsp.errorMsg);
            }

        }


        /// <summary>
        /// Resolves the MAC to register. In multi-firmware mode no cloud call is made and tokenId
        /// and sn are not used; only the first entry of macs is taken, so for a list of three the
        /// other two are ignored, and a null or empty list fails.
        /// </summary>
        public bool GetMacFromPMS(string tokenId, string sn, ref string mac, out AuthResultModel retMsg, bool isMultiFirmware = false, string[] macs = null)
        {
            retMsg = null;
            string orderCode = string.Empty;
            if (isMultiFirmware)
            {
                if (macs == null || macs.Length == 0)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, AuthMsgCode.MultiFirmMacFail.GetCurrentCodeDesc());

                }
                else
                {
                    mac = macs[0];
                    return true;
                }
            }
            else
            {

                GetWorkOrderByTokenIdReqParas req1 = new GetWorkOrderByTokenIdReqParas()
                {
                    tokenId = tokenId,
                };
                // The work order lookup is not required: if it fails or returns nothing, orderCode
                // stays empty and the SN query still runs without it.
                GetWorkOrderByTokenIdRspParas rsp1 = CalrebexCloudIf.GetWorkOrderByTokenId(req1, "1.0");
                if (rsp1 != null && rsp1.success)
                {
                    orderCode = rsp1.result;
                }
                
                // Queries by SN with limit 1, so at most one record is expected back.
                QueryMacSNReqParas_2 req = new QueryMacSNReqParas_2()
                {
                    tokenId = tokenId,
                    orderCode = orderCode,
                    keyType = "sn",
                    key = sn,
                    limit = 1,
                    printed = ""
                };
                QueryMacSNRspParas_2 rsp = CalrebexCloudIf.QueryMacSN(req, "2.0");
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, CommonMsgCode.PleaseCheckNet.GetCurrentCodeDesc());
                }
                if (!rsp.success)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, "查询mac接口返回错误信息：" + rsp.errorCode + "，" + rsp.errorMsg);
                }
                else
                {
                    // A null result or a totalCount of zero is reported as empty MAC data instead
                    // of letting the indexing below fail.
                    if (rsp.result == null || rsp.result.totalCount == 0)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, "查询mac接口mac数据为空");
                    }
                    else
                    {
                        // The mac field may hold several comma-separated values and only the first
                        // is kept; for "X,Y" the result is "X". Only datas[0] is read.
                        mac = rsp.result.datas[0].mac.Split(',')[0];
                        return true;
                    }
                }
            }

        }

        /// <summary>
        /// 工单云端注册
        /// </summary>
        /// <param name="authInfo"></param>
        /// <param name="mac"></param>
        /// <param name="authRsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WorkOrderCloudAuth(AuthInfoModel authInfo, string mac, out AuthRsp authRsp, out AuthResultModel retMsg)
        {

            retMsg = null;
            // muid and chipId are sent empty, and the cloud's stationCode is filled from the
            // request's nodeCode.
            AuthReq req = new AuthReq()
            {
                requestId = authInfo.cloudAuthReq.requestId,
                stationCode = authInfo.cloudAuthReq.nodeCode,
                tokenId = authInfo.cloudAuthReq.tokenId,
                sn = authInfo.cloudAuthReq.sn,
                mac = mac,
                muid = "",
                chipId = "",
                sftVersion = authInfo.cloudAuthReq.sftVersion
            };
            authRsp = CalrebexCloudIf.Auth(req, "2.0");
            // One test covers both a null response and success false; in the null case the error
            // text passed on is null.
            if (authRsp?.success != true)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, authRsp?.errorMsg);
            }
            else
            {
                //拼装聚合日志295由生产测试工具调用此接口拼装
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, authRsp.result.uuid);
                return true;
            }
        }
        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="authInfo"></param>
        /// <param name="cloudUuid"></param>
        /// <param name="cloudMac"></param>
        /// <param name="cloudAccessKey"></param>
        /// <param name="validateRsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WorkOrderCloudAuthValidate(AuthInfoModel authInfo, string cloudUuid, string cloudMac, string cloudAccessKey, out AuthValidateRsp validateRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The validation request repeats the identifiers used for registration and adds the
            // credentials that were written to the device.
            AuthValidateReq req = new AuthValidateReq()
            {
                requestId = authInfo.cloudAuthReq.requestId,
                tokenId = authInfo.cloudAuthReq.tokenId,
                sn = authInfo.cloudAuthReq.sn,
                uuid = cloudUuid,
                muid="",
                mac = cloudMac,
                accessKey = cloudAccessKey,
                chipId = "",
                sftVersion = authInfo.cloudAuthReq.sftVersion,
                nodeCode = authInfo.cloudAuthReq.nodeCode
            };
            validateRsp = CalrebexCloudIf.AuthValidate(req, "1.0");
            // Validation needs both a successful call and a true inner result; short-circuiting
            // means result.result is read only when success is true.
            if (validateRsp?.success != true || !validateRsp.result.result)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, validateRsp?.errorMsg);

            }
            return true;
        }
    }

}
