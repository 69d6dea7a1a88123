/*
 * Sends a serialized model to the connected BLE device under the key "appleFMN" using command 18.
 * The model is turned into a JSON string and a CRC32 of that string is computed. Payloads longer
 * than pageSize go in three phases: a start packet (type 1) with the total length, data chunks
 * (type 2) with their offsets, and an end packet (type 3) carrying the CRC32. Shorter payloads go
 * as one type 0 packet. Any failed step stops the transfer at once.
 */
using System;
using System.Dynamic;
using System.IO.Ports;
using System.Linq;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.BleCom;
using Newtonsoft.Json;
namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class BleAuthBll
    {
        /// <summary>
        /// Returns true with retMsg left null on success. On any failure it returns the result of
        /// FunctionHelper.ReturnMessage with WriteFindMyFail and a description naming the step that
        /// failed.
        /// </summary>
        public bool FindMyNetDataWrite(SendFindMyDataModel sendFindMyData, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The threshold and chunk size count string characters, not encoded bytes.
            int pageSize = 150;


            var responseModel = new UniversalDataReadAndWriteRsp();
            var station = JsonConvert.SerializeObject(sendFindMyData);
            // The CRC32 covers the whole JSON string and is computed before sending. It is only
            // transmitted in the end packet of the chunked path.
            int code = Helper.FileToCRC32.GetCRC32(station);

            //清空serialport上尚未發送的左右資料及緩衝區的左右資料。
            bleComServer.ConnectEntity.ClearBuffer();
            //是否需要分包發送
            if (station.Length > pageSize)
            {
                dynamic writeMsg = new ExpandoObject();
                writeMsg.type = 1;
                writeMsg.key = "appleFMN";
                writeMsg.value = station.Length;

                // The start packet must succeed before any chunk is sent. A true return with a
                // null response or Ret false still counts as failure.
                if (bleComServer.SendData(18, writeMsg, out responseModel, 1, 60, 50))
                {
                    if (responseModel == null || responseModel?.Ret == false) return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.StartWriteDataFail), false);
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
                }

                var offset = 0;
                while (offset < station.Length)
                {
                    // For a 400-character payload, the chunks are 150, 150 and 100 characters at
                    // offsets 0, 150 and 300.
                    var currrent = Math.Min(station.Length - offset, pageSize);
                    dynamic writeMsgFile = new ExpandoObject();
                    writeMsgFile.type = 2;
                    writeMsgFile.key = "appleFMN";
                    writeMsgFile.value = station.Substring(offset, currrent);
                    // The offset is sent with each chunk so every piece is tied to its position in
                    // the full string.
                    writeMsgFile.offset = offset;
                    if (bleComServer.SendData(18, writeMsgFile, out responseModel, 1, 10, 500))
                    {
                        if (responseModel == null || responseModel?.Ret == false) return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.TranslateDataFail), false);
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
                    }
                    // The offset only advances after the device accepts the chunk, because any
                    // rejection has already returned.
                    offset += currrent;
                }


                dynamic writeMsgEnd = new ExpandoObject();
                writeMsgEnd.type = 3;   //結束
                writeMsgEnd.key = "appleFMN";
                writeMsgEnd.crc32 = code;
                if (bleComServer.SendData(18, writeMsgEnd, out responseModel, 1, 60, 50))
                {
                    if (responseModel == null || responseModel?.Ret == false) return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.EndingDataFail), false);
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
                }
            }
            else
            {
                dynamic writeMsg = new ExpandoObject();
                writeMsg.type = 0;  //單次包
                writeMsg.key = "appleFMN";
                writeMsg.value = station; //透傳数据
                writeMsg.encode = "utf8";
                if (bleComServer.SendData(18, writeMsg, out responseModel, 1, 60, 50))
                {
                    // Only an explicit Ret of true counts as success; a null response falls to the
                    // failure branch.
                    if (responseModel?.Ret == true)
                        return true;
                    else
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);

            }
            // Reached only by the chunked path, after the end packet is accepted.
            return true;
        }



    }
}
