/*
 * Tunnels command frames to a Bluetooth device through an outer frame link. SendData builds an
 * inner frame, turns its bytes into a hex string and wraps that string in a JSON passthrough
 * request. BaseSendData sends that JSON as the payload of an extended outer frame through the
 * inherited FrameHandler. The reply callbacks keep only JSON responses whose device id and hex
 * length match. They decode the hex, extract the inner frame for the sent command and convert its
 * data to the caller's type.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

using Calrebex.Module;
using Calrebex.Module.ProtocolServer;
using Calrebex.Model;
using Calrebex.Util;
using Calrebex.Module.ProtocolServer.BleCom;

namespace Calrebex.AuthCollection.Server
{
    /// <summary>
    /// Each instance talks to the one device named by DeviceId. It builds both frame layers with
    /// the inherited Version.
    /// </summary>
    public class BluetoothPassthroughComServer:BleComServer
    {
        /// <summary>
        /// Starts as an empty string rather than null. Each request is built with it lower-cased,
        /// and each reply's devid is compared against it case-insensitively.
        /// </summary>
        public String DeviceId { get; set; } = "";

        public BluetoothPassthroughComServer() { }
        /// <summary>
        /// JSON body of the outer frame. devid names the target device, payload is the inner frame
        /// as hex text, and data_len is the character count of that text.
        /// </summary>
        public class BluetoothPassthroughReq
        {
            [JsonProperty(PropertyName = "devid")]
            public String DeviceId { get; set; }
            [JsonProperty(PropertyName = "data_len")]
            public UInt32 DataLength { get; set; }
            [JsonProperty(PropertyName = "payload")]
            public String PayLoad { get; set; }
        }
        /// <summary>
        /// Same shape as the request on the way back. A reply is decoded only when devid matches
        /// DeviceId and the length of payload equals data_len.
        /// </summary>
        public class BluetoothPassthroughRsp
        {
            [JsonProperty(PropertyName = "devid")]
            public String DeviceId { get; set; }
            [JsonProperty(PropertyName = "data_len")]
            public UInt32 DataLength { get; set; }
            [JsonProperty(PropertyName = "payload")]
            public String PayLoad { get; set; }
        }

        /// <summary>
        /// Waits for the first reply that passes every check and returns true with rsp taken from
        /// it. Returns false when BaseSendData gives up after its retries, leaving rsp at its
        /// default. If the accepted inner frame carried no data, true is still returned with a null
        /// value, unlike the out overload of BaseSendData.
        /// </summary>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int retryInterval)
        {
            rsp = default(TRsp);
            dynamic objReq = null;
            // Payload encoding shared by every send path: a single byte becomes a one-byte array,
            // a byte array is used as is, and any other type is JSON in UTF-8. A null request of
            // either reference kind leaves no data.
            if (typeof(TReq) == typeof(byte))
            {
                objReq = new byte[1] { (byte)(object)req };
            }
            else if (typeof(TReq) == typeof(byte[]))
            {
                objReq = (req as byte[]);
            }
            else
            {
                objReq = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
            }

            // DataLength here counts only the data bytes. With no data it is two zero bytes.
            BasicFrame senFrame = new BasicFrame
            {
                Header = new byte[] { 0x66, 0xAA },
                Version = Version,
                CMD = new byte[] { cmd },
                DataLength = objReq == null ? new byte[2] : CommunicationHelper.CalculateLength(objReq.Length, 2),
                Data = objReq
            };


            // Has no length or data, so extraction accepts any inner frame with the same header,
            // version and command as the one sent.
            BasicFrame rcvFrame_pattern = new BasicFrame
            {
                Header = new byte[] { 0x66, 0xAA },
                Version = Version,
                CMD = new byte[] { cmd },
            };
            try
            {
                // Set inside the reply callback and read after BaseSendData returns. This is how
                // the decoded value leaves the lambda.
                object rspValue = null;

                //Transform senFrame from byteArray to string
                string str;
                // The whole serialized inner frame becomes the hex text placed in the JSON
                // payload. Its character count, not its byte count, goes into data_len.
                str = CommunicationHelper.ConvertByteToHexString(CommunicationHelper.ConvertFrameToBytes(senFrame, FrameFieldType.Ihc).ToArray(), -1);

                //Packing data into BluetoothPassthroughReq
                BluetoothPassthroughComServer.BluetoothPassthroughReq BPTReq = new BluetoothPassthroughComServer.BluetoothPassthroughReq()
                {
                    DeviceId = DeviceId.ToLower(),
                    DataLength = Convert.ToUInt32(str.Length),
                    PayLoad = str
                };

                //Send Bluetooth Passthrogh frame, cmd 0xF0, subCmd 0xFF0A
                //If several attempts have failed, false will be returned.
                Byte[] BPTCmd = new byte[] { 0xFF, 0x0A } ;
                // The outer frame always uses command 0xF0 and subcommand 0xFF 0x0A. The callback
                // returns Continue for any reply it rejects, so replies from other devices or with
                // a mismatched length are passed over rather than failing the call.
                if (!BaseSendData<BluetoothPassthroughComServer.BluetoothPassthroughReq, BluetoothPassthroughComServer.BluetoothPassthroughRsp>((Byte)0xF0, BPTCmd, BPTReq, (sendRsp) =>
                {
                    //The receiving data is on the same device
                    if (sendRsp.DeviceId.ToLower() != this.DeviceId.ToLower())
                        return ReceiveControl.Continue;

                    //The length check
                    if (sendRsp.PayLoad.Length != sendRsp.DataLength)
                        return ReceiveControl.Continue;

                    //Transform BluetoothPassthroughRsp.PayLoad(string) to byteArray
                    byte[] frame_contain;
                    // Undoes the hex encoding applied to the outgoing payload.
                    frame_contain = CommunicationHelper.ConvertHexStringToByte(sendRsp.PayLoad);

                    //Extract data from byteArray
                    ExtractResult extrRet;
                    // The extracted data output is not used; only the parsed frame is read.
                    extrRet = CommunicationHelper.ExtractFrame(frame_contain, rcvFrame_pattern, out BasicFrame frame_extr, out byte[] data);
                    // A result other than Runout skips this reply and keeps waiting, so a payload
                    // that does not hold a matching inner frame is not accepted.
                    if (extrRet != ExtractResult.Runout)
                        return ReceiveControl.Continue;

                    //Transform frame data to TRsp
                    if (frame_extr.Data == null)
                    {
                        rspValue = null;
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        // Clone gives the caller its own copy of the array instead of the frame's
                        // buffer.
                        rspValue = (TRsp)frame_extr.Data.Clone();
                    }
                    else
                    {
                        // Any non-array type is read as JSON text from the inner data.
                        rspValue = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frame_extr.Data));
                    }
                    // Break ends the wait after the first accepted reply.
                    return ReceiveControl.Break;

                }, sendRetryTimes, receiveRetryTimes, retryInterval))
                    return false;

                // Reached only when BaseSendData returned true. Nothing here checks that the
                // callback ran, so rsp is whatever rspValue holds at this point.
                rsp = (TRsp)rspValue;
                return true;

            }
            catch (Exception ex)
            {
                // Rethrows unchanged, so serialization and conversion errors reach the caller
                // instead of becoming a false return.
                throw;
            }

        }
        

        /// <summary>
        /// Same framing and reply checks as the out overload, but each accepted reply is handed to
        /// handler. Handler's ReceiveControl result then decides whether to keep waiting. Returns
        /// false only when BaseSendData fails.
        /// </summary>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int retryInterval)
        {
            dynamic objReq = null;
            if (typeof(TReq) == typeof(byte))
            {
                objReq = new byte[1] { (byte)(object)req };
            }
            else if (typeof(TReq) == typeof(byte[]))
            {
                objReq = (req as byte[]);
            }
            else
            {
                objReq = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
            }
            var senFrame = new BasicFrame
            {
                Header = new byte[] { 0x66, 0xAA },
                Version = Version,
                CMD = new byte[] { cmd },
                DataLength = objReq == null ? new byte[2] : CommunicationHelper.CalculateLength(objReq.Length, 2),
                Data = objReq
            };


            // Same pattern as the out overload: the header, version and command of the sent frame,
            // with no length or data.
            var frame_pattern = new BasicFrame
            {
                Header = new byte[] { 0x66, 0xAA },
                Version = Version,
                CMD = new byte[] { cmd },
            };
            string str;

            // As in the out overload, data_len is the character count of this hex text.
            str = CommunicationHelper.ConvertByteToHexString(CommunicationHelper.ConvertFrameToBytes(senFrame, FrameFieldType.Ihc).ToArray(), -1);
            BluetoothPassthroughComServer.BluetoothPassthroughReq BPTReq = new BluetoothPassthroughComServer.BluetoothPassthroughReq()
            {
                DeviceId = DeviceId.ToLower(),
                DataLength = Convert.ToUInt32(str.Length),
                PayLoad = str
            };
            //Send Bluetooth Passthrogh frame, cmd 0xF0, subCmd 0xFF0A, as the out overload does
            byte[] BPTCmd = new byte[] { 0xFF, 0x0A };
            if (!BaseSendData<BluetoothPassthroughComServer.BluetoothPassthroughReq, BluetoothPassthroughComServer.BluetoothPassthroughRsp>((Byte)0xF0, BPTCmd, BPTReq, (sendRsp) =>
            {
                //The receiving data is on the same device
                if (sendRsp.DeviceId.ToLower() != DeviceId.ToLower())
                {
                    return ReceiveControl.Continue;
                }
                //The length check
                if (sendRsp.PayLoad.Length != sendRsp.DataLength)
                    return ReceiveControl.Continue;
                //The handler is now free
                if (handler == null)
                    return ReceiveControl.Break;
                
                //Transform BluetoothPassthroughRsp.PayLoad(string) to byteArray
                byte[] frame_contain;
                frame_contain = CommunicationHelper.ConvertHexStringToByte(sendRsp.PayLoad);

                //Extract data from byteArray
                ExtractResult extrRet;
                extrRet = CommunicationHelper.ExtractFrame(frame_contain, frame_pattern, out BasicFrame frame_extr, out byte[] data);
                // A reply whose payload does not yield a complete matching inner frame is skipped.
                if (extrRet != ExtractResult.Runout)
                    return ReceiveControl.Continue;

                //Transform frame data to TRsp
                Object rspValue = null;
                if (frame_extr.Data == null)
                {
                    rspValue = null;
                }
                else if (typeof(TRsp) == typeof(byte[]))
                {
                    // Byte arrays are copied; every other non-null type is parsed as JSON below.
                    rspValue = (TRsp)frame_extr.Data.Clone();
                }
                else
                {
                    rspValue = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frame_extr.Data));
                }

                // Unlike the out overload, the loop continues or stops as the handler decides.
                return handler((TRsp)rspValue);
            }, sendRetryTimes, receiveRetryTimes, retryInterval))
                return false;
            return true;
        }
        /// <summary>
        /// Sends one outer frame and passes each received frame to handler until it returns Break,
        /// through FrameHandler.SendWaitMultiFrame. The retry counts and interval go straight to
        /// that call. Here TReq and TRsp are the JSON passthrough types, but any type follows the
        /// same encoding rules.
        /// </summary>
        public bool BaseSendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                Byte[] reqData = null;

                if (typeof(TReq) == typeof(byte))
                {
                    reqData = new Byte[1] { (byte)(Object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    reqData = (req as Byte[]);
                }
                else
                {
                    reqData = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }

                // DataLength is the payload length plus 3. With the one-byte protocol type and the
                // two-byte subcommand used by this class, that equals their combined size. With no
                // payload it is the two bytes 0x00 0x03. For example, a 100-byte JSON payload
                // gives a length of 103.
                var senFrame = new BasicFrameEx
                {
                    Header = new byte[] { 0x66, 0xAA },
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = reqData == null ? new byte[] { 0x00, 0x03 } : CommunicationHelper.CalculateLength(reqData.Length + 3),
                    ProtocolType = new byte[] { 0x03 },
                    SubCMD = subCmd,
                    Data = reqData,
                };

                // Replies must match the command, protocol type 0x03 and subcommand of the frame
                // sent.
                var frameReceivePattern = new BasicFrameEx
                {
                    Header = new byte[] { 0x66, 0xAA },
                    Version = Version,
                    CMD = new byte[] { cmd },
                    ProtocolType = new byte[] { (byte)0x03 },
                    SubCMD = subCmd,
                };

                if (false == base.FrameHandler.SendWaitMultiFrame(senFrame, frameReceivePattern,
                    (frameReceive) =>
                    {
                        // A null frame does not end the wait.
                        if (frameReceive == null)
                            return ReceiveControl.Continue;

                        // Without a handler, the first non-null frame ends the wait.
                        if (handler == null)
                            return ReceiveControl.Break;

                        Object rspValue = null;
                        // With no data, the handler receives a null value.
                        if (frameReceive.Data == null)
                        {
                            rspValue = null;
                        }
                        else if (typeof(TRsp) == typeof(Byte[]))
                        {
                            //if response data type is Byte[], return directory.
                            rspValue = (TRsp)frameReceive.Data.Clone();
                        }
                        else if (typeof(TRsp) == typeof(String))
                        {
                            //if response data type is String, return converted charBit Byte[].
                            rspValue = CommunicationHelper.ConvertByteToString(frameReceive.Data);
                        }
                        else
                        {
                            rspValue = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frameReceive.Data));
                        }
                        // The handler's result is passed back, so it controls whether more frames
                        // are awaited.
                        return handler((TRsp)rspValue);
                    },
                    sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                // Rethrows unchanged, as in SendData.
                throw;
            }
        }

        /// <summary>
        /// Sends one outer frame and waits for a single matching reply through
        /// FrameHandler.SendWaitFrame. The reply data is converted into rsp. Returns true only when
        /// a frame arrived and the converted value is not null.
        /// </summary>
        public bool BaseSendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {

            try
            {
                rsp = default(TRsp);

                Byte[] reqData;

                if (typeof(TReq) == typeof(byte))
                {
                    reqData = new Byte[1] { (byte)(Object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    reqData = (req as byte[]);
                }
                else
                {
                    reqData = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }

                var senFrame = new BasicFrameEx
                {
                    Header = new byte[] { 0x66, 0xAA },
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = reqData == null ? new byte[] { 0x00, 0x03 } : CommunicationHelper.CalculateLength(reqData.Length + 3),
                    ProtocolType = new byte[] { 0x03 },
                    SubCMD = subCmd,
                    Data = reqData,
                };

                var frameReceivePattern = new BasicFrameEx
                {
                    Header = new byte[] { 0x66, 0xAA },
                    Version = Version,
                    CMD = new byte[] { cmd },
                    ProtocolType = new byte[] { (byte)0x03 },
                    SubCMD = subCmd,
                };

                // Both a failed wait and a successful wait that yields no frame count as failure.
                if (false == base.FrameHandler.SendWaitFrame(senFrame, frameReceivePattern, out BasicFrameEx frameReceive, sendRetryTimes, receiveRetryTimes, receiveRetryInterval) || null == frameReceive)
                    return false;

                // Frames without data leave rsp at its default. For reference types, that makes
                // the null check below return false.
                if (frameReceive.Data == null)
                {
                    rsp = default(TRsp);
                }
                else if (typeof(TRsp) == typeof(Byte[]))
                {
                    //if response data type is Byte[], return directory.
                    rsp = (TRsp)frameReceive.Data.Clone();
                }
                else
                {
                    // JSON text that parses to null also leads to a false return.
                    rsp = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frameReceive.Data));
                }

                // A value-type TRsp is never null here, so any successful conversion returns true.
                if (null == rsp)
                    return false;
                else
                    return true;
            }
            catch
            {
                // Rethrows unchanged, so conversion errors propagate instead of returning false.
                throw;
            }
        }
    }
}
