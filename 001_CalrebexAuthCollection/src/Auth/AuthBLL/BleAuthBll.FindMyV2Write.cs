/*
 * Sends the findmyV2 configuration string to the connected device with command 18 on bleComServer,
 * and returns true when the device accepts it. Strings of up to 150 characters go in one type-0
 * message marked utf8. Longer strings take three steps: a type-1 start message with the total
 * length, type-2 chunks each tagged with its offset, then a type-3 end message with a CRC32 of the
 * whole string. A failed send, or a reply that is null or has Ret false, stops the sequence at
 * once with a message for that step.
 */
using System;
using System.Dynamic;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class BleAuthBll
    {
        public bool FindMytDataWriteSecond(string extConfig, out AuthResultModel retMsg)
        {
            // Stays null on success; each failure path fills it through ReturnMessage and returns
            // that call's result.
            retMsg = null;
            // Chunk size in characters. For example, a 320-character string goes out as chunks at
            // offsets 0, 150 and 300, of lengths 150, 150 and 20. A string of exactly 150
            // characters still takes the single-message path, because the test below is strictly
            // greater than.
            int packetLength = 150;
            // 清空之前的数据  
            UniversalDataReadAndWriteRsp model = new UniversalDataReadAndWriteRsp();
            // The checksum covers the full string and is computed before anything is sent, but it
            // is only sent in the type-3 end message.
            int crc = extConfig.GetCRC32();
            bleComServer.ConnectEntity.ClearBuffer();
            if (extConfig.Length > packetLength)
            {
                // 开始  
                dynamic start = new ExpandoObject();
                start.type = 1;
                start.key = "findmyV2";
                start.value = extConfig.Length;
                if (bleComServer.SendData(18, start, out model, 1, 60, 50))
                {
                    if (model == null || model?.Ret == false)
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMySecondFail, out retMsg, CommonMsgCode.StartWriteDataFail.GetCurrentCodeDesc());
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMySecondFail, out retMsg, CommonMsgCode.FirmwareRetNull.GetCurrentCodeDesc());
                }

                // 数据
                for (int i = 0; i < extConfig.Length; i += packetLength)
                {
                    // Min trims the last chunk to the characters that are left, so Substring never
                    // reads past the end.
                    int len = Math.Min(extConfig.Length - i, packetLength);
                    dynamic trans = new ExpandoObject();
                    trans.type = 2;
                    trans.key = "findmyV2";
                    trans.value = extConfig.Substring(i, len);
                    trans.offset = i;
                    // Chunk sends pass different trailing arguments to SendData than the start and
                    // end messages do.
                    if (bleComServer.SendData(18, trans, out model, 1, 10, 500))
                    {
                        if (model == null || model?.Ret == false)
                            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMySecondFail, out retMsg, CommonMsgCode.TranslateDataFail.GetCurrentCodeDesc());
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMySecondFail, out retMsg, CommonMsgCode.FirmwareRetNull.GetCurrentCodeDesc());
                    }
                }

                // 结束  
                dynamic end = new ExpandoObject();
                end.type = 3;
                end.key = "findmyV2";
                end.crc32 = crc;

                if (bleComServer.SendData(18, end, out model, 1, 60, 50))
                {
                    if (model == null || model?.Ret == false)
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMySecondFail, out retMsg, CommonMsgCode.EndingDataFail.GetCurrentCodeDesc());
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMySecondFail, out retMsg, CommonMsgCode.FirmwareRetNull.GetCurrentCodeDesc());
                }
            }
            else
            {
                // 开始  
                dynamic start = new ExpandoObject();
                start.type = 0;
                start.key = "findmyV2";
                start.value = extConfig;
                start.encode = "utf8";
                if (bleComServer.SendData(18, start, out model, 1, 60, 50))
                {
                    if (model != null && model.Ret)
                    { return true; }
                    else return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMySecondFail, out retMsg, CommonMsgCode.FirmwareRetFail.GetCurrentCodeDesc());
                }
                else return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMySecondFail, out retMsg, CommonMsgCode.FirmwareRetNull.GetCurrentCodeDesc());
            }
            // Reached only after the chunked path has had its start message, every chunk and its
            // end message accepted.
            return true;
        }

    }
}
