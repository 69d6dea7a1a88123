/*
 * Wraps each production-test command for a module in one method. All but PlcSwitchTestMode turn
 * their arguments into a command byte and a payload, then hand them to the inherited SendData
 * along with send and receive retry counts and an interval. A payload is one of four things: a
 * single byte, a request object, a raw byte array, or null with the request and response types
 * written out. Replies come back as a typed response object, a raw byte array, or through a
 * handler callback. SwitchTestMode and PlcSwitchTestMode decode a raw test-mode reply bit by bit.
 * PlcSwitchTestMode goes through the private EnterTestPlc, which builds a version 0x0A BasicFrame
 * itself and sends it through FrameHandler.SendWaitFrame.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;

using Calrebex.Model;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.Util;



namespace Calrebex.Module.ProtocolServer.ZigbeeCom
{
    /// <summary>
    /// Every public method is virtual, so any single command can be overridden on its own. Several
    /// methods share a command byte and differ only in payload or response type: 0x01, 0x02, 0x07,
    /// 0x0B, 0x15, 0x23 and 0x25.
    /// </summary>
    public class ZigbeeComServer : ComServerBase
    {

        /// <summary>
        /// 进入测试模式
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool SwitchTestMode(EnterTestModeReq req, out EnterTestModeRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 100)
        {
            // rsp is created before the send, so the out parameter is assigned even when the
            // method returns false.
            rsp = new EnterTestModeRsp();
            bool result;
            byte[] receive;
            // The payload is the first byte from BitConverter.GetBytes. On a little-endian machine
            // this is the lowest-order byte of ChannelNumber, so a channel of 11 is sent as 0x0B.
            result = SendData((byte)0, BitConverter.GetBytes(req.ChannelNumber)[0], out receive, sendRetryTimes, receiveRetryTimes, retryInterval);
            if (result)
            {
                // A one-byte reply carries no flag byte. The method then only sets IsWriteSN to
                // false and IsWritePid to true, and counts the reply as a success.
                if (receive.Length == 1)
                {
                    rsp.IsWriteSN = false;
                    rsp.IsWritePid = true;
                    return true;
                }
                else if (receive.Length >= 2)
                {
                    // Reply layout: byte 0 is the channel, byte 1 is a flag byte, and an optional
                    // byte 2 holds more flags. For example, {0x0B, 0x05} gives channel 11, bit 0
                    // set (START), bit 1 clear (IsWritePid true), bit 2 set (IsWriteSN and
                    // IsWriteSign true), and every other flag false.
                    rsp.ChannelNumber = receive[0];

                    // Bit 0 picks the test type: set means START, clear means RESUME. A flag byte
                    // of 0x04 therefore gives RESUME.
                    rsp.TestType = (receive[1] & 0x01) == 1 ? EnterTestModeRsp.ProductionTestType.PRODUCTION_TEST_MODE_START
                       : EnterTestModeRsp.ProductionTestType.PRODUCTION_TEST_MODE_RESUME;

                    // The sense of this flag is inverted. When bit 1 (0x02) is set, IsWritePid is
                    // false, and when it is clear, IsWritePid is true.
                    rsp.IsWritePid = ((((receive[1] & 0x02) == 0x02) ? 0 : 1) == 1);
                    // Bit 2 (0x04) drives both IsWriteSN and IsWriteSign, so the two always hold
                    // the same value in this method.
                    rsp.IsWriteSN = ((((receive[1] & 0x04) == 0x04) ? 1 : 0) == 1);
                    rsp.IsWriteSign = ((((receive[1] & 0x04) == 0x04) ? 1 : 0) == 1);
                    // Bit 3 (0x08) likewise sets both IsNewGPIO and IsWriteAuthKey at once.
                    rsp.IsNewGPIO = ((((receive[1] & 0x08) == 0x08) ? 1 : 0) == 1);
                    rsp.IsWriteAuthKey = ((((receive[1] & 0x08) == 0x08) ? 1 : 0) == 1);
                    // Bits 4 to 7 each map to one flag: 0x10 is GPIO config, 0x20 is country code
                    // V2, 0x40 is a BLE sub-device and 0x80 is a Wi-Fi sub-device.
                    rsp.IsConfigGPIO = ((((receive[1] & 0x10) == 0x10) ? 1 : 0) == 1);
                    rsp.IsSupportCountryCodeV2 = ((((receive[1] & 0x20) == 0x20) ? 1 : 0) == 1);
                    rsp.SubDeviceIsBle = ((((receive[1] & 0x40) == 0x40) ? 1 : 0) == 1);
                    rsp.SubDeviceIsWifi = ((((receive[1] & 0x80) == 0x80) ? 1 : 0) == 1);

                    // The third byte is optional. Bit 0 is RF power ext, bit 1 is chip lock and
                    // bit 2 is install-code read support.
                    if (receive.Length >= 3)
                    {
                        rsp.IsZigbeeRFPowerExt = ((((receive[2] & 0x01) == 0x01) ? 1 : 0) == 1);
                        rsp.NeedLockChip = ((((receive[2] & 0x02) == 0x02) ? 1 : 0) == 1);
                        rsp.IsSupportReadInstallcode = ((((receive[2] & 0x04) == 0x04) ? 1 : 0) == 1);
                    }
                    else
                    {
                        // For two-byte replies, the three byte-2 flags are set to false explicitly
                        // rather than left at their defaults.
                        rsp.IsZigbeeRFPowerExt = false;
                        rsp.NeedLockChip = false;
                        rsp.IsSupportReadInstallcode = false;
                    }

                    return true;
                }
                else
                {
                    // An empty reply array counts as a failure, even though SendData reported
                    // success.
                    return false;
                }
            }
            else return false;
        }

        /// <summary>
        /// 进入测试模式
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool PlcSwitchTestMode(PlcEnterTestModeReq req, out EnterTestModeRsp rsp, int sendRetryTimes = 1,int receiveRetryTimes = 50, int retryInterval = 100)
        {
            // The reply is decoded the same way as in SwitchTestMode, with a different bit
            // mapping. A flag that is not decoded keeps the value a new EnterTestModeRsp gives it.
            rsp = new EnterTestModeRsp();
            bool result = false;
            byte[] receive;
            // Sent with command 0xAA through EnterTestPlc. The request is serialized to JSON, and
            // the reply is taken as a raw byte array because the out argument is byte[].
            result = EnterTestPlc(0xAA, req, out receive, sendRetryTimes, receiveRetryTimes, retryInterval);
            // A failed send and a null reply both return false.
            if (!result || receive == null) return false;
            else
            {
                // A one-byte reply gives the same defaults as in SwitchTestMode. An empty array
                // skips both branches and still returns true, with rsp left as a new
                // EnterTestModeRsp.
                if (receive.Length == 1)
                {
                    rsp.IsWriteSN = false;
                    rsp.IsWritePid = true;
                }
                else if (receive.Length > 1)
                {
                    rsp.ChannelNumber = receive[0];
                    rsp.TestType = (receive[1] & 0x01) == 1 ? EnterTestModeRsp.ProductionTestType.PRODUCTION_TEST_MODE_START
                         : EnterTestModeRsp.ProductionTestType.PRODUCTION_TEST_MODE_RESUME;
                    // Bit 1 is inverted here as well: 0x02 set means no PID write.
                    rsp.IsWritePid = !((receive[1] & 0x02) == 0x02);
                    rsp.IsWriteSN = (receive[1] & 0x04) == 0x04;
                    // This mapping differs from SwitchTestMode. Here 0x08 sets only
                    // IsWriteAuthKey, and 0x10 sets IsNewGPIO instead of IsConfigGPIO.
                    // IsWriteSign, IsConfigGPIO and the sub-device flags are not set at all.
                    rsp.IsWriteAuthKey = (receive[1] & 0x08) == 0x08;
                    rsp.IsNewGPIO = (receive[1] & 0x10) == 0x10;
                    rsp.IsSupportCountryCodeV2 = (receive[1] & 0x20) == 0x20;
                    // From byte 2, only bit 0 (RF power ext) and bit 2 (install-code read) are
                    // read. NeedLockChip is never set from the reply.
                    if (receive.Length > 2)
                    {
                        rsp.IsZigbeeRFPowerExt = (receive[2] & 0x01) == 0x01;
                        rsp.IsSupportReadInstallcode = (receive[2] & 0x04) == 0x04;
                    }
                }
                // result is always true at this point, because a false result already returned
                // above.
                return result;
            }
        }


        /// <summary>
        /// 读取MAC
        /// </summary>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool ReadMAC(out MACRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // ReadMAC and ReadZigbeeDongleMAC both use command 0x01. They differ only in the
            // request object, whose single property is set to "read", and in the response type.
            var macreq = new MACReq() { MAC = "read" };

            return SendData((byte)1, macreq, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 读取ZigbeeDongle MAC
        /// </summary>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool ReadZigbeeDongleMAC(out DongleMACRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            var req = new DongleMACReq() { GetDonglePara = "read" };

            return SendData((byte)1, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 测试GPIO
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <returns></returns>
        public virtual bool TestGPIO(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Command 0x02 with a single zero byte as payload. NewTestGpio sends the same command
            // with a SequenceInfoReq object instead.
            return SendData((byte)2, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 新GPIO测试协议
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool NewTestGpio(SequenceInfoReq req, out SequenceInfoRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Uses shorter receive defaults than the older GPIO test: 3 receive retries at an
            // interval of 300.
            return SendData(0x02, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        /// <summary>
        /// 写入PID
        /// </summary>
        /// <param name="req"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <returns></returns>
        public virtual bool WritePID(PIDReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x03, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);

        }

        /// <summary>
        /// 复位模组
        /// </summary>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <returns></returns>
        public virtual bool ResetModel(int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            byte[] result;
            // Success needs both a successful send and a first reply byte equal to 0x00. Any other
            // first byte returns false.
            if (SendData(0x04, (byte)0, out result, sendRetryTimes, receiveRetryTimes, retryInterval)
                && (result[0] == 0x00))
                return true;
            else
                return false;
        }



        /// <summary>
        /// 读取PID
        /// </summary>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool ReadPID(out PIDRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            PIDReq req = new PIDReq() { PID = "read" };

            // Sends command 0x05 with a PIDReq whose PID is "read". The generic arguments are
            // spelled out, so the reply is deserialized as PIDRsp.
            return SendData<PIDReq, PIDRsp>((byte)0x05, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 获取主固件指纹
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool GetMasterFirmwareFinger(out GetFirmwareFingerRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Like most single-byte commands here, this one sends a zero byte as a placeholder
            // payload.
            return SendData((byte)0x06, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 写入固件密钥
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool WriteFirmwareKey(WriteFirmwareKeyReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Firmware key writing uses command 0xE0, outside the low command range the other test
            // commands use.
            return SendData((byte)0xE0, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 设备脱网
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool DeviceOffNet(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x10, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// RF射频校验
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestRF(RFTestReq req, out RFTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x07, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// RF射频校验
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestDongleRF(RFDongleTestReq req, out RFDongleTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // TestRF, TestDongleRF and TestRFPlc all use command 0x07. Only the request and
            // response types differ.
            return SendData((byte)0x07, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// RF射频校验
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestRFPlc(out RFTestRspPLC rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {

            // No request body is sent. The explicit BaseReq type argument lets null be passed, and
            // the reply is read as RFTestRspPLC.
            return SendData<BaseReq, RFTestRspPLC>((byte)0x07, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 测试LED灯
        /// </summary>
        /// <param name="req"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestLED(LEDTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {

            // LightAction becomes the single payload byte. Convert.ToByte throws OverflowException
            // for a numeric value outside 0..255.
            return SendData((byte)0x08, Convert.ToByte(req.LightAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 测试继电器
        /// </summary>
        /// <param name="req"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestRelay(RelayTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // RelayAction is converted to one payload byte in the same way as LightAction.
            return SendData((byte)0x09, Convert.ToByte(req.RelayAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 测试按钮
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestKey(Func<KeyRsp, ComServerBase.ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // There is no out parameter. The handler receives each KeyRsp and returns a
            // ComServerBase.ReceiveControl value to the inherited SendData.
            return SendData((byte)0x0A, (byte)0, handler, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 测试开关量传感器
        /// </summary>
        /// <param name="req"></param>
        /// <param name="handler"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestOnOffSensor(OnOffSensorTestReq req, Func<OnOffSensorTestRsp, ComServerBase.ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The request type becomes a single byte. Each raw reply is turned into a string by
            // CommunicationHelper and parsed as a JSON object.
            return SendData<byte, byte[]>((byte)0x0B, (byte)req.Type, receive =>
            {
                //GangStates 测试结果 MF1TT HT1TT

                var objs = (JObject)JsonConvert.DeserializeObject(CommunicationHelper.ConvertByteToString(receive));
                // A reply that parses to null is passed back as Ignore, and the handler is not
                // called.
                if (objs == null)
                    return ComServerBase.ReceiveControl.Ignore;

                // Only the first property is used, because the loop returns on its first pass.
                // Each key needs at least three characters, with digits at positions 1 and 2.
                foreach (var item in objs)
                {
                    // Subtracting 48, the code of '0', turns each digit character into its value.
                    // For a key "X21", Type becomes (OnOffSensorType)2 and Index becomes 1. The
                    // property value must cast to bool.
                    var testRsp = new OnOffSensorTestRsp()
                    {
                        //索引，HT(1,2)/两位地址，1,2分割
                        Type = (OnOffSensorType)(Convert.ToInt32(item.Key[1]) - 48),
                        Index =Convert.ToInt32(item.Key[2])-48,
                        Result = (bool)item.Value//对象Result属性
                    };

                    // The caller's handler decides the ReceiveControl for this reply.
                    return handler(testRsp);
                }

                // An empty JSON object reaches this line and returns Continue.
                return ComServerBase.ReceiveControl.Continue;
            }, sendRetryTimes, receiveRetryTimes, retryInterval);

        }
        public virtual bool TestOnOffSensor_Old(OnOffSensorTestReq req, Func<BaseRsp, ComServerBase.ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Same command 0x0B as TestOnOffSensor, but the handler gets a BaseRsp directly and
            // none of the key parsing is done.
            return SendData((byte)0x0B, (byte)req.Type, handler, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 测试电量
        /// </summary>
        /// <param name="req"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestAnalogSensor(AnalogSensorTestReq req, out AnalogSensorTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // AnalogSensorType becomes the single payload byte and must fit in 0..255.
            return SendData((byte)0x0C, Convert.ToByte(req.AnalogSensorType), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 测试颜色灯
        /// </summary>
        /// <param name="req"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestColorLight(ColorLightTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The request object itself, not one of its members, is converted to the single
            // payload byte.
            return SendData((byte)0x0D, Convert.ToByte(req), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 测试马达
        /// </summary>
        /// <param name="req"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestMotor(MotorTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // MotorAction is converted to the single payload byte.
            return SendData((byte)0x0E, Convert.ToByte(req.MotorAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 获取信号强度
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool GetRSSI(out RSSIRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // A zero placeholder byte is sent, and the reply is typed as RSSIRsp.
            return SendData((byte)0x0F, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 获取电量值
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool GetPowerValue(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x11, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 量子参数校准
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool CalibrateQuantityValue(CalibrateQuantityReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Sends the whole CalibrateQuantityReq as the payload on command 0x12.
            return SendData((byte)0x12, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        ///  模拟量传感器测试
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool AnalogSensorTest(AnalogSensorReq req, out AnalogSensorRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x13, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 布尔值测试命令 Add in 20160512
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool BoolTest(BoolTestReq req, out BoolTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Both BoolTest overloads use command 0x15. The compiler picks one by the request
            // type, BoolTestReq or BoolTestHasParasReq.
            return SendData((byte)0x15, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 布尔值测试命令 Add in 20180105
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool BoolTest(BoolTestHasParasReq req, out BoolTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x15, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 发送测试结果
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool SendTestResult(SendTestResult req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x17, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 写MAC
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool WriteMac(MACWriteReq req, out MACWriteRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // WriteMac and WriteMacPlc send the same MACWriteReq. WriteMacPlc uses command 0x29
            // instead of 0x1D and expects a MACWriteRspPlc reply.
            return SendData((byte)0x1D, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 写MAC
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool WriteMacPlc(MACWriteReq req, out MACWriteRspPlc rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x29, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 配置升级参数
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool UpgradeConfigParameter(UpgradeConfigParameterReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // UpgradeConfigParameter, StartupUpgrade, Upgrade and EndUpgrade use consecutive
            // commands 0x1E to 0x21. Each has 3 receive retries at an interval of 300.
            return SendData(0x1E, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 启动升级
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool StartupUpgrade(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Null is passed with explicit generic types, so no request body goes out.
            return SendData<BaseReq, BaseRsp>(0x1F, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool Upgrade(byte[] req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The upgrade data is passed through as a raw byte array payload.
            return SendData(0x20, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 结束升级
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool EndUpgrade(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, BaseRsp>(0x21, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        /// <summary>
        /// 写入国家码
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool WriteCountryCode(byte[] req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            // The country code is sent as raw bytes on 0x22. Reading it back uses 0x23.
            return SendData(0x22, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取国家码
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool ReadCountryCode(out CountryCodeRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, CountryCodeRsp>(0x23, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取国家码新协议
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool ReadCountryCode(out CountryCodeV2Rsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            // Both ReadCountryCode overloads send 0x23 with no body. The compiler picks one by the
            // type of the out variable, CountryCodeRsp or CountryCodeV2Rsp.
            return SendData<BaseReq, CountryCodeV2Rsp>(0x23, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        /// <summary>
        /// 通用fla配置写入
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GeneralConfigWriteOnce(GeneralConfigWriteOnceReq req, out GeneralConfigWriteOnceRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // All six general-config methods use command 0x25. Only their request and response
            // types differ.
            return SendData(0x25, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }



        /// <summary>
        /// 通用配置写入-开始
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GeneralConfigWritePartitionStart(GeneralConfigPartitionStartReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // Start, data and finish are separate methods on the same command. The finish step
            // waits for 10 receive retries instead of 5.
            return SendData(0x25, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        /// <summary>
        /// 通用配置写入-包
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GeneralConfigWritePartitionData(GeneralConfigPartitionDataReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(0x25, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 通用配置写入-完成
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GeneralConfigWritePartitionFinish(GeneralConfigPartitionFinishReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            return SendData(0x25, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        /// <summary>
        /// 通用fla配置读取
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GeneralConfigReadOnce(GeneralConfigReadOnceReq req, out GeneralConfigReadOnceRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // The read uses command 0x25 like the writes and gets back a GeneralConfigReadOnceRsp.
            return SendData(0x25, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        /// <summary>
        /// 通用fla配置crc读取
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GeneralConfigReadCRC32(GeneralConfigReadCRC32Req req, out GeneralConfigReadCRC32Rsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // GeneralConfigReadCRC32 also uses 0x25. Its reply is typed as
            // GeneralConfigReadCRC32Rsp.
            return SendData(0x25, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 下载系统配置
        /// </summary>
        /// <param name="byties"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool DownloadConfig(byte[] byties, out ConfigRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // DownloadConfig sends raw bytes on 0x80, and QueryConfig reads with 0x81. Both
            // replies are deserialized as ConfigRsp.
            return SendData(0x80, byties, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 查询系统配置
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool QueryConfig(out ConfigRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData((byte)0x81, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 读取授权信息
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool ReadAuthorizationInfo(out AuthorizationInfoRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Authorization info is read with command 0x87 and a zero placeholder byte.
            return SendData((byte)0x87, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 测试电池电源状态 Add in 20180720
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestBatteryStatus(out TestBatteryStatusRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // This command sends a payload byte of 1, unlike the zero placeholder used by the
            // other single-byte commands.
            return SendData((byte)0x90, (byte)1, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// PLC进入测试模式
        /// </summary>
        /// <typeparam name="TReq"></typeparam>
        /// <typeparam name="TRsp"></typeparam>
        /// <param name="cmd"></param>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        private bool EnterTestPlc<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                // rsp is assigned first so that the early false return below satisfies the out
                // rule.
                rsp = default(TRsp);

                dynamic req_data = null;

                // The payload is built by type. A byte becomes a one-element array, a byte array
                // is used as is, and anything else is UTF-8 JSON with null properties left out.
                if (typeof(TReq) == typeof(byte))
                {
                    req_data = new byte[] { (byte)(object)req };

                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    req_data = req;


                }
                else
                {
                    req_data = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req,
                        new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }

                // The frame uses the inherited Header, version 0x0A and the given command byte.
                var sender = new BasicFrame()
                {
                    Header = Header,
                    Version = new byte[] { 0x0A },
                    CMD = new byte[] { cmd },
                };
                // The length field is two bytes from CommunicationHelper.CalculateLength. A null
                // payload gets two zero bytes.
                sender.DataLength = (req_data == null) ? new byte[2] : CommunicationHelper.CalculateLength(req_data.Length, 2);
                sender.Data = req_data;


                // send refers to the same frame object as sender, so the 0xAA rewrite below
                // changes the frame that is sent.
                var send = sender;



                // For command 0xAA, the two-byte length is replaced by 0xAA followed by a one-byte
                // length of the payload. This step reads req_data.Length, so it needs a non-null
                // payload.
                if (cmd.Equals(0xAA))
                {

                    send.DataLength = new byte[] { 0xaa, 0 };
                    send.DataLength[1] = CommunicationHelper.CalculateLength(req_data.Length, 1)[0];

                }
                // sender is rebuilt with the same header, version and command but no length or
                // data. It is passed as the second frame to SendWaitFrame, while send still holds
                // the full frame.
                sender = new BasicFrame()
                {
                    Header = Header,
                    Version = new byte[] { 0x0A },
                    CMD = new byte[] { cmd },
                };

                // The reply frame comes back through receive. The retry counts and interval are
                // passed through unchanged.
                var result = FrameHandler.SendWaitFrame(send, sender
                   , out BasicFrame receive, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);

                // A failed exchange or a missing reply frame returns false, and rsp stays at its
                // default.
                if (!result || receive == null) return false;

                // A reply frame with no data succeeds with a default response.
                if (receive.Data == null)
                {
                    rsp = default(TRsp);
                }
                else if (typeof(TRsp) == typeof(byte[]))
                {
                    // A byte[] response gets a cloned copy of the frame data.
                    rsp = (TRsp)receive.Data.Clone();
                }
                else
                {
                    // Any other response type is deserialized from the data as UTF-8 JSON.
                    rsp = JsonConvert.DeserializeObject<TRsp>(Encoding.UTF8.GetString(receive.Data));
                }

                return true;
            }
            catch (Exception)
            {

                // Exceptions are rethrown unchanged to the caller.
                throw;
            }
        }

        /// <summary>
        /// Overrides the base ProtocolType with the single byte 0x02.
        /// </summary>
        public override byte[] ProtocolType { get; set; } = new byte[] { 0x02 };

    }
}
