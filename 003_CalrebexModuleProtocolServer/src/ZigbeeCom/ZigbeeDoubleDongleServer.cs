/*
 * Sends factory-test commands to a Zigbee device by wrapping each one twice. The command byte and
 * its payload (one byte, raw bytes, or a JSON object) go into an inner frame ending in CR LF. That
 * frame is hex-encoded into a JSON passthrough request tagged with m_DeviceId and carried in an
 * outer frame with command 0x18. Each reply has its hex payload decoded and searched for an inner
 * frame with the same command, which is then turned into the typed response. Every public method
 * only picks a command byte and payload and calls one of two SendData overloads: one returns a
 * single response, the other streams replies to a handler; both read and overwrite the shared
 * m_DeviceId.
 */
using System;
using System.Linq;
using System.Text;
using Calrebex.Model;
using Calrebex.Util;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace Calrebex.Module.ProtocolServer.ZigbeeCom
{
    public class ZigbeeDoubleDongleServer : ComServerBase
    {
        /// <summary>
        /// Only the first byte of BitConverter's output is sent, which on little-endian hosts is
        /// the lowest byte of the channel number, so channel 11 goes out as 0x0B. The reply arrives
        /// as raw bytes and its length decides how it is read.
        /// </summary>
        public virtual bool SwitchTestMode(EnterTestModeReq req, out EnterTestModeRsp rsp,
                                           int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 100)
        {
            rsp = new EnterTestModeRsp();
            byte[] receive, send = BitConverter.GetBytes(req.ChannelNumber);
            bool ret = SendData((byte)0, send[0], out receive, sendRetryTimes, receiveRetryTimes, retryInterval);
            if (!ret || receive == null || receive.Length == 0)
            {
                return false;
            }
            // A one-byte reply counts as success without reading the byte: SN writing is off, PID
            // writing is on, and all other response fields keep their defaults.
            if (receive.Length == 1)
            {
                rsp.IsWriteSN = false;
                rsp.IsWritePid = true;
                return true;
            }
            else if (receive.Length == 2)
            {
                // A two-byte reply holds the channel, then a flag byte. Bit 0 selects the new test
                // type, a set bit 1 turns PID writing off, bit 2 turns SN writing on and bit 3
                // marks new GPIO. For example, flags 0x05 give New, IsWritePid true, IsWriteSN
                // true and IsNewGPIO false.
                rsp.ChannelNumber = receive[0];
                rsp.TestType = (receive[1] & 1) == 1 ? EnterTestModeRsp.ProductionTestType.New : EnterTestModeRsp.ProductionTestType.Old;
                rsp.IsWritePid = (receive[1] & 2) == 2 ? false : true;
                rsp.IsWriteSN = (receive[1] & 4) == 4 ? true : false;
                rsp.IsNewGPIO = (receive[1] & 8) == 8;

                return true;
            }
            else
            {
                // Replies of three or more bytes are rejected, and rsp is returned holding only
                // its constructor defaults.
                return false;
            }
        }
        /// <summary>
        /// Command 1. The request is serialized as JSON with its MAC field set to "read", and the
        /// reply is deserialized into MACRsp.
        /// </summary>
        public virtual bool ReadMAC(out MACRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            MACReq req = new MACReq { MAC = "read" };
            return SendData((byte)1, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestGPIO(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return this.SendData((byte)2, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool WritePID(PIDReq req,out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)3, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// Command 4 with a zero payload byte. Success needs a non-empty raw reply whose first byte
        /// is 0; any other first byte returns false even though the exchange itself worked.
        /// </summary>
        public virtual bool ResetModel(int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            byte[] receive;
            bool ret = SendData((byte)4, (byte)0, out receive, sendRetryTimes, receiveRetryTimes, retryInterval);
            if (ret == true && receive != null && receive.Length > 0 && receive[0] == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Command 5, sent the same way as ReadMAC but with PID set to "read".
        /// </summary>
        public virtual bool ReadPID(out PIDRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            PIDReq req = new PIDReq { PID = "read" };
            return SendData((byte)5, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool GetMasterFirmwareFinger(out GetFirmwareFingerRsp rsp,int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)6,(byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// Command 0xE0 sits outside the small numbered range used by the other test commands.
        /// </summary>
        public virtual bool WriteFirmwareKey(WriteFirmwareKeyReq req,out BaseRsp rsp,int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0xe0, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// Command 16 with a zero payload byte; the reply is read as BaseRsp.
        /// </summary>
        public virtual bool DeviceOffNet(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)16, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
    
        public virtual bool TestRF(RFTestReq req, out RFTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)7, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestLED(LEDTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The action is sent as a one-byte payload. Convert.ToByte throws OverflowException
            // for a value outside 0–255 instead of returning false.
            return SendData((byte)8, Convert.ToByte(req.LightAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestRelay(RelayTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)9, Convert.ToByte(req.RelayAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// Uses the streaming overload: each matching reply is decoded into KeyRsp and passed to
        /// the handler, whose ReceiveControl result decides whether waiting goes on.
        /// </summary>
        public virtual bool TestKey(Func<KeyRsp, ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)10, (byte)0, handler, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// The response type is byte[], so the lambda gets a copy of the inner reply data. It
        /// parses that data as a JSON object and turns a key into sensor type and index from its
        /// second and third characters. For example, a key "x12" gives type 1 and index 2 because
        /// each char code minus '0' leaves its digit.
        /// </summary>
        public virtual bool TestOnOffSensor(OnOffSensorTestReq req, Func<OnOffSensorTestRsp, ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)11, (byte)req.Type,
                (byte[] receive) =>
                {
                    var res = (JObject)JsonConvert.DeserializeObject(CommunicationHelper.ConvertByteToString(receive));     //强转为json对象
                    // A reply that deserializes to null stops the whole wait.
                    if (res == null) return ReceiveControl.Cancel;
                    foreach (var item in res)
                    {
                        OnOffSensorTestRsp one_rsp = new OnOffSensorTestRsp
                        {
                            Type = (OnOffSensorType)(Convert.ToInt32(item.Key[1]) - '0'),
                            Index = Convert.ToInt32(item.Key[2]) - '0',
                            Result = (bool)item.Value
                        };
                        // Only the first property of the object reaches the handler, because the
                        // loop returns on its first pass. An empty object falls through to
                        // Continue.
                        return handler(one_rsp);
                    }
                    return ReceiveControl.Continue;
                }
                , sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// Same command 11 and payload as TestOnOffSensor, but each reply goes to the handler as a
        /// BaseRsp without splitting it per sensor.
        /// </summary>
        public virtual bool TestOnOffSensor_Old(OnOffSensorTestReq req, Func<BaseRsp, ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)11, (byte)req.Type, handler, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestAnalogSensor(AnalogSensorTestReq req, out AnalogSensorTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)12, Convert.ToByte(req.AnalogSensorType), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestColorLight(ColorLightTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)13, Convert.ToByte(req), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestMotor(MotorTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)14, Convert.ToByte(req.MotorAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool GetRSSI(out RSSIRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return this.SendData((byte)15, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool GetPowerValue(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return this.SendData((byte)17, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool CalibrateQuantityValue(CalibrateQuantityReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)18, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// Both BoolTest overloads use command 0x15; only the serialized request type differs.
        /// </summary>
        public virtual bool BoolTest(BoolTestReq req,out BoolTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x15, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool BoolTest(BoolTestHasParasReq req, out BoolTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x15, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool SubDevicesEnterTestModelTest(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The cast fixes the request type to BaseReq, so SendData takes its JSON branch and
            // sends no data, with a two-byte zero length.
            return SendData((byte)0x1a, (BaseReq)null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// The byte array becomes the inner frame's data as is, without JSON encoding.
        /// </summary>
        public virtual bool DownloadConfig(byte[] byties, out ConfigRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x80, byties, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool QueryConfig(out ConfigRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x81, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestBatteryStatus(out TestBatteryStatusRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Command 0x90 is sent with payload byte 1 instead of the usual 0.
            return SendData((byte)0x90, (byte)1, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public override byte[] ProtocolType { get; set; } = new byte[] { 2 };

        /// <summary>
        /// Blocking request/response path. It builds the payload and the inner frame once, then
        /// makes up to sendRetryTimes passthrough attempts, each waiting for one outer reply.
        /// </summary>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                // Set first so that every false return leaves rsp at its default.
                rsp = default(TRsp);

                dynamic send_data;

                // Picks the payload by request type: a byte becomes a one-element array, and a
                // byte array is used directly. Anything else is JSON with null properties left
                // out, or no data at all when req is null.
                if (typeof(TReq) == typeof(byte))
                {
                    send_data = new byte[] { (byte)(object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    send_data = (byte[])(object)req;
                }
                else
                    send_data = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

                var send_frame = new ZigbeeDoubleDongleFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = send_data == null ? new byte[2] : CommunicationHelper.CalculateLength(send_data.Length, 2),
                    Data = send_data,
                    Enter = new byte[2] { 0x0D, 0x0A }  
                };
                // The whole inner frame is turned into hex text with no separator, unlike the
                // streaming overload, which uses a space.
                string tmp_data = CommunicationHelper.ConvertByteToHexString(CommunicationHelper.ConvertFrameToBytes(send_frame, FrameFieldType.All).ToArray(), -1, "");

                // Passed to SendWaitFrame as the second frame. It carries only header, version and
                // command 0x18, with no data.
                BasicFrame send_frame_doubleZigbee = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { 0x18 }
                };

                // No upper bound in the loop header: it exits through the returns. The request is
                // rebuilt on each pass so that it carries any DeviceId learned from an earlier
                // reply. With sendRetryTimes 1 (or 0 or less) there is exactly one attempt,
                // because the check i >= sendRetryTimes - 1 is already true at i = 0.
                for (int i = 0; ; i++)
                {
                    var sub_device_req = new SubDevicePassthroughReq_ZigBee()
                    {
                        DeviceId = m_DeviceId,
                        DataLength = Convert.ToUInt32(tmp_data.Length),
                        PayLoad = tmp_data
                    };
                    byte[] tmp_sub_req = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(sub_device_req, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

                    BasicFrame send_frame_sub = new BasicFrame
                    {
                        Header = Header,
                        Version = Version,
                        CMD = new byte[] { 0x18 },
                        DataLength = tmp_sub_req == null ? new byte[2] : CommunicationHelper.CalculateLength(tmp_sub_req.Length, 2),
                        Data = tmp_sub_req
                    };

                    BasicFrame receive_frame_doubleZigbee;
                    // SendWaitFrame gets a send count of 1, so resending is handled by this loop.
                    // A failed wait or a null reply uses up one attempt.
                    if (!FrameHandler.SendWaitFrame(send_frame_sub, send_frame_doubleZigbee, out receive_frame_doubleZigbee, 1, receiveRetryTimes, receiveRetryInterval) || receive_frame_doubleZigbee == null)
                    {
                        if (i >= sendRetryTimes - 1) return false;
                        continue;
                    }

                    var sub_rsp = JsonConvert.DeserializeObject<SubDevicePassthroughRsp_ZigBee>(CommunicationHelper.ConvertByteToString(receive_frame_doubleZigbee.Data));
                    // The device id from every decoded reply replaces m_DeviceId, so later
                    // commands carry it.
                    m_DeviceId = sub_rsp.DeviceId;
                    var tt = CommunicationHelper.ConvertHexStringToByte(sub_rsp.PayLoad);

                    BasicFrame tmp_send_doubleZigbee_frame = new BasicFrame
                    {
                        Header = Header,
                        Version = Version,
                        CMD = new byte[] { cmd }
                    };

                    BasicFrame temp_frame;
                    byte[] temp_data;
                    // The template carries the sent command, so only an inner frame for the same
                    // command can match. Only the ExactSucceed flag counts as success.
                    ExtractResult result = CommunicationHelper.ExtractFrame(tt, tmp_send_doubleZigbee_frame, out temp_frame, out temp_data);
                    if ((result & ExtractResult.ExactSucceed) > 0)
                    {
                        // Null inner data gives the default response. A byte[] response type gets
                        // a copy of the data; any other type is deserialized from the data as JSON
                        // text.
                        if (temp_frame.Data == null)
                            rsp = default(TRsp);
                        else if (typeof(TRsp) == typeof(byte[]))
                        {
                            rsp = (TRsp)temp_frame.Data.Clone();
                        }
                        else
                            rsp = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(temp_frame.Data));
                        return true;
                    }
                    // A reply without a matching inner frame also uses up an attempt before the
                    // request is sent again.
                    if (i >= sendRetryTimes - 1) return false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Streaming path: the passthrough request is built and sent once, and SendWaitMultiFrame
        /// feeds each outer reply to the callback below until the handler cancels or the waits run
        /// out.
        /// </summary>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                dynamic send_data;

                if (typeof(TReq) == typeof(byte))
                {
                    send_data = new byte[] { (byte)(object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    send_data = (byte[])(object)req;
                }
                else
                    send_data = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

                var send_frame = new ZigbeeDoubleDongleFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = send_data == null ? new byte[2] : CommunicationHelper.CalculateLength(send_data.Length, 2),
                    Data = send_data,
                    Enter = new byte[2] { 0x0D, 0x0A }
                };
                // Hex text here is space-separated, so the DataLength computed below also counts
                // the separators.
                string tmp_data = CommunicationHelper.ConvertByteToHexString(CommunicationHelper.ConvertFrameToBytes(send_frame, FrameFieldType.All).ToArray(), -1, " ");

                // Built once, before sending, so device-id updates made inside the callback apply
                // only to later commands.
                var sub_device_req = new SubDevicePassthroughReq_ZigBee()
                {
                    DeviceId = m_DeviceId,
                    DataLength = Convert.ToUInt32(tmp_data.Length),
                    PayLoad = tmp_data
                };
                byte[] tmp_sub_req;
                tmp_sub_req = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(sub_device_req, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

                BasicFrame send_frame_sub = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { 0x18 },
                    DataLength = tmp_sub_req == null ? new byte[2] : CommunicationHelper.CalculateLength(tmp_sub_req.Length, 2),
                    Data = tmp_sub_req
                };

                BasicFrame send_frame_doubleZigbee = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { 0x18 }
                };


                var result = FrameHandler.SendWaitMultiFrame<BasicFrame, BasicFrame>(send_frame_sub, send_frame_doubleZigbee, (frame_receive) =>
                  {
                      // A null frame keeps waiting. A missing handler cancels on the first real
                      // frame without decoding it.
                      if (frame_receive == null) return ReceiveControl.Continue;
                      if (handler == null) return ReceiveControl.Cancel;

                      TRsp handle_rsp = default(TRsp);
                      var sub_rsp = JsonConvert.DeserializeObject<SubDevicePassthroughRsp_ZigBee>(CommunicationHelper.ConvertByteToString(frame_receive.Data));
                      // Each reply in the stream refreshes the shared device id, as the blocking
                      // overload does.
                      m_DeviceId = sub_rsp.DeviceId;
                      var tt = CommunicationHelper.ConvertHexStringToByte(sub_rsp.PayLoad);

                      BasicFrame tmp_send_doubleZigbee_frame = new BasicFrame
                      {
                          Header = Header,
                          Version = Version,
                          CMD = new byte[] { cmd }
                      };

                      BasicFrame temp_frame;
                      byte[] temp_data;
                      ExtractResult extract_result = CommunicationHelper.ExtractFrame(tt, tmp_send_doubleZigbee_frame, out temp_frame, out temp_data);
                      if ((extract_result & ExtractResult.ExactSucceed) > 0)
                      {
                          if (temp_frame.Data == null)
                              handle_rsp = default(TRsp);
                          else if (typeof(TRsp) == typeof(byte[]))
                          {
                              handle_rsp = (TRsp)temp_frame.Data.Clone();
                          }
                          else
                              handle_rsp = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(temp_frame.Data));
                          // The handler's ReceiveControl result goes straight back to
                          // SendWaitMultiFrame and so controls whether more frames are awaited.
                          return handler(handle_rsp);
                      }
                      // Replies whose payload holds no inner frame for this command are skipped,
                      // and waiting continues.
                      return ReceiveControl.Continue;
                  }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
                if (!result)
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Shared by both SendData overloads: sent in every passthrough request and overwritten
        /// from each decoded reply. It starts as an empty string until the first reply sets it.
        /// </summary>
        public string m_DeviceId { get; set; } = "";
    }
}
