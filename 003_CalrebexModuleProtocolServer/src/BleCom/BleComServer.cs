/*
 * Wraps each command of a byte-framed module protocol in a typed, virtual method built on
 * ComServerBase. Every method except SwitchTestMode forwards to an inherited SendData overload and
 * returns its result directly. Each call passes a one-byte command code and, for commands using
 * 0xF0, also a two-byte sub-command. It also passes an optional request, either an out reply or a
 * per-reply handler, and the caller's retry counts and interval. Only SwitchTestMode decodes its
 * reply here, reading raw bytes as bit flags. The methods share no state apart from the Header,
 * ProtocolType and reserve values.
 */
using System;
using System.Collections.Generic;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.Util;

namespace Calrebex.Module.ProtocolServer.BleCom
{
    /// <summary>
    /// 标准的串口协议格式协议
    /// </summary>
    public class BleComServer : ComServerBase
    {
        #region 不要修改或者调整的和协议相关代码
        /// <summary>
        /// Command byte used by the dongle sync calls at the end of the class; it equals the 0xF0
        /// written literally in the other dongle sub-command methods, so all of them go out under
        /// the same command code.
        /// </summary>
        const byte reserve = 0xF0;//保留字节
        /// <summary>
        /// Frame start bytes that override the base class member; they sit in the region marked as
        /// protocol-related and not to be changed.
        /// </summary>
        public override byte[] Header { get; set; } = new byte[] { 0x66, 0xAA };
        /// <summary>
        /// Protocol type byte that overrides the base member; it is a settable property, so it can
        /// be reassigned after construction.
        /// </summary>
        public override byte[] ProtocolType { get; set; } = new byte[] { 0x03 };

        #endregion


        /// <summary>
        /// 当前是不是工装模式
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool SwitchTestMode(out EnterTestModeRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 200 , int receiveRetryInterval = 50)
        {
            // Assigned first so the out parameter holds a fresh object with default values on
            // every return path, including both early false returns below.
            rsp = new EnterTestModeRsp();
            // Command 0x00 with no request body; the reply is requested as raw bytes because it is
            // decoded bit by bit below instead of through a response type.
            bool succe =  SendData<BaseReq, byte[]>(0x00, null, out byte[] rspData, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            if (!succe)
                return false;
            // An empty reply counts as failure even when the send succeeded, which also keeps the
            // rspData[0] reads from going out of range.
            if (rspData == null || rspData.Length == 0)
                return false;

            // 解析数据
            rsp.ProtocolVersion = rspData[0];
            // The first byte is stored whole as ProtocolVersion and is also read as eight
            // independent flags from bit 0 upward; for example 0x05 gives ProtocolVersion 5,
            // IsNeedCheckFirmware and NeedOemConfig true, and the six other flags false.
            rsp.IsNeedCheckFirmware = ((rspData[0] & 0x01) == 0x01);
            rsp.IsWritePid = ((rspData[0] & 0x02) == 0x02);
            rsp.NeedOemConfig = ((rspData[0] & 0x04) == 0x04);
            rsp.IsCountry = ((rspData[0] & 0x08) == 0x08);
            rsp.IsNewGPIO = ((rspData[0] & 0x10) == 0x10);
            rsp.NeedCertContent = ((rspData[0] & 0x20) == 0x20);
            rsp.NeedCountryV2 = ((rspData[0] & 0x40) == 0x40);
            rsp.NeedChipPrivateKey = ((rspData[0] & 0x80) == 0x80);

            // The second byte is optional: with a one-byte reply, NeedWriteBtMac and
            // NeedWriteCertificationSign keep their defaults. Only bits 0 and 1 of a second byte
            // are read, and any later bytes are ignored.
            if(rspData.Length >= 2)
            {
                rsp.NeedWriteBtMac = ((rspData[1] & 0x01) == 0x01);
                rsp.NeedWriteCertificationSign = ((rspData[1] & 0x02) == 0x02);
            }

            // Success here only means a non-empty reply arrived; no combination of flag values is
            // rejected.
            return true;
        }

        /// <summary>
        /// 获取设备ID
        /// </summary>
        /// <param name="rsp"></param>
        public virtual bool GetDeviceId(out GetEquipmentIdRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 30, int retryInterval = 30)
        {
            // Command 0x01 with no request body; the reply is returned typed as GetEquipmentIdRsp.
            return SendData<BaseReq, GetEquipmentIdRsp>(0x01, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 设置设备ID
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        public virtual bool SetDeviceID(GetEquipmentIdReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 30, int retryInterval = 30)
        {
            // Command 0x07; the request is a GetEquipmentIdReq, and only a BaseRsp comes back.
            return SendData<GetEquipmentIdReq, BaseRsp>(0x07, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestGpio(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Command 0x02 with no body, by default 3 receive attempts at interval 300.
            return SendData<BaseReq, BaseRsp>(0x02, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// Shares command 0x02 with TestGpio but sends a SequenceInfoReq and expects a
        /// SequenceInfoRsp. Choosing between the two methods decides the body and reply type for
        /// the same code. Its defaults are 30 attempts at interval 30.
        /// </summary>
        public virtual bool NewTestGpio(SequenceInfoReq req, out SequenceInfoRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 30, int retryInterval = 30)
        {
            return SendData<SequenceInfoReq, SequenceInfoRsp>(0x02, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool BleFunctionTest(BleFunctionTestReq req, out BleFunctionTestRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Command 0x08 with a typed request and a typed reply.
            return SendData<BleFunctionTestReq, BleFunctionTestRsp>(0x08, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool GetMasterFirmwareFinger(out GetMasterFirmwareFingerRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Command 0x06 with no request body.
            return SendData<BaseReq, GetMasterFirmwareFingerRsp>(0x06, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        #region 扩展

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool SetConfigInfo(SetConfigInfoReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Command 0x03 with a typed SetConfigInfoReq.
            return SendData<SetConfigInfoReq, BaseRsp>(0x03, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool SetConfigInfo(object req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            // Casting req to dynamic moves overload and type-argument resolution to run time, so
            // SendData is bound for req's actual type. The literal 3 is the same command as 0x03
            // above. If no overload accepts the runtime type, the binder throws instead of
            // returning false.
            return SendData(3, (dynamic)req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool GetConfigInfo(out GetConfigInfoRsp req
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Command 0x04; the out parameter is named req but carries the GetConfigInfoRsp reply.
            return SendData<BaseReq, GetConfigInfoRsp>(0x04, null, out req, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        /// <summary>
        /// 模组复位命令
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool ModuleReset(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {            
            // Command 0x05 with no request body.
            return SendData<BaseReq, BaseRsp>(0x05, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool ParametricFileTransfer(byte[] req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 500, int retryInterval = 20)
        {
            // Command 0x09, sending the caller's bytes unchanged. The defaults of 500 attempts at
            // interval 20 come to 10000 in the same units where most commands here use 3 × 300 =
            // 900.
            return SendData<byte[], BaseRsp>(0x09, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool SendHomekitDatas(byte[] req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 500, int retryInterval = 20)
        {
            // Command 0x10, again a raw byte payload with the 500 × 20 receive defaults.
            return SendData<byte[], BaseRsp>(0x10, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool ReadHomekitDatas(out ReadHomekitRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 200, int retryInterval = 20)
        {
            // Command 0x11 with no body; 200 attempts at interval 20 by default.
            return SendData<BaseReq, ReadHomekitRsp>(0x11, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool StartSubcontract(StartSubcontractReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            // Command 0x0C; EndSubcontract sends the neighbouring code 0x0D, and both default to
            // 50 attempts at interval 50.
            return SendData<StartSubcontractReq, BaseRsp>(0x0C, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool EndSubcontract(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            return SendData<BaseReq, BaseRsp>(0x0D, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool SetCountry(SetCountryCodeReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            // Command 0x0E; GetCountry reads with the next code, 0x0F.
            return SendData<SetCountryCodeReq, BaseRsp>(0x0E, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool GetCountry(out GetCountryCodeRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            return SendData<BaseReq, GetCountryCodeRsp>(0x0F, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool SetFirmwareAuthorizationCode(SetFirmwareAuthorizationCodeReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Command 0xE0, the only direct command code here above 0x17 apart from 0xF0.
            return SendData<SetFirmwareAuthorizationCodeReq, BaseRsp>(0xE0, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool DongleConnect(DongleConnectReq req, out DongleConnectRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // From here on most commands use code 0xF0 followed by a two-byte sub-command; 0xFF
            // 0x00 is used for connect and 0xFF 0x01 for close below.
            return SendData<DongleConnectReq, DongleConnectRsp>(0xF0, new byte[] { 0xFF, 0x00 }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool DongleClose(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, BaseRsp>(0xF0, new byte[] { 0xFF, 0x01 }, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestLed(TestLedReq.LedStateType req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The enum value is narrowed to a one-byte payload; any value above 255 would lose its
            // high bits in this cast.
            byte[] reqBytes = new byte[] { (byte)req };
            // Sub-command 0x00 0x01 with the single state byte as body.
            return SendData<byte[], BaseRsp>(0xF0, new byte[] { 0x00, 0x01 }, reqBytes, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestRelay(TestRelayReq.RelayActionType req, out BaseRsp rsp
            ,int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Same one-byte encoding as TestLed, under sub-command 0x00 0x02.
            byte[] reqBytes = new byte[] { (byte)req };
            return SendData<byte[], BaseRsp>(0xF0, new byte[] { 0x00, 0x02 }, reqBytes, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        public virtual bool TestKey(Func<TestKeyRsp, ReceiveControl> handler
            , int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 300)
        {
            // Like the other dongle sub-commands this one is sent with command byte 0xF0; the
            // handler is called for each reply and its ReceiveControl result governs further
            // receiving.
            return SendData<BaseReq, TestKeyRsp>(0xF0, new byte[] { 0x00, 0x03 }, null, handler, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestAnalogSensor(AnalogSensorReq req, out AnalogSensorRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sub-command 0x00 0x06 with a typed request and a typed reply.
            return SendData<AnalogSensorReq, AnalogSensorRsp>(0xF0, new byte[] { 0x00, 0x06 }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestElectricMachinery(TestElectricMachineryReq.RelayActionType req, out BaseRsp rsp
            ,int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // One-byte payload taken from the enum value, as in TestRelay.
            byte[] reqBytes = new byte[] { (byte)req };
            // Sub-command 0x00 0x07.
            return SendData<byte[], BaseRsp>(0xF0, new byte[] { 0x00, 0x07 }, reqBytes, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool SetElectricQuantityCalibration(SetElectricQuantityCalibrationReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Only req.Ref is sent, as raw bytes under sub-command 0x00 0x08, so no other member
            // of req reaches SendData. A null req throws here before anything is sent.
            return SendData<byte[], BaseRsp>(0xF0, new byte[] { 0x00, 0x08 }, req.Ref, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool ElectricQuantityCalibration(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sub-command 0x00 0x09 with no body, the code after SetElectricQuantityCalibration's
            // 0x00 0x08.
            return SendData<BaseReq, BaseRsp>(0xF0, new byte[] { 0x00, 0x09 }, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestColorMixingLamp(TestColorMixingLampReq req, out BaseRsp rsp
            ,int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            /*
R	0-255	1B
G	0-255	1B
B	0-255	1B
亮度	0-100	1B
色温	0-100	1B
*/
            byte[] reqBytes = new byte[] { req.R, req.G, req.B, req.Brightness, req.ColorTemperature };
            // The five bytes go in the fixed order R, G, B, brightness, colour temperature, with
            // no range check here. For R 255, G 0, B 0, brightness 50, temperature 0, the body is
            // FF 00 00 32 00 under sub-command 0x00 0x0A.
            return SendData<byte[], BaseRsp>(0xF0, new byte[] { 0x00, 0x0A }, reqBytes, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestAgeing(byte[] req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Caller-built bytes are sent unchanged under sub-command 0x00 0x0B.
            return SendData<byte[], BaseRsp>(0xF0, new byte[] { 0x00, 0x0B }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool InfraredEmission(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sub-command 0x00 0x0C with no body.
            return SendData<BaseReq, BaseRsp>(0xF0, new byte[] { 0x00, 0x0C }, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool EnterInfraredReceivingMode(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sub-command 0x00 0x0D; ExitInfraredReceivingMode below sends 0x00 0x0E.
            return SendData<BaseReq, BaseRsp>(0xF0, new byte[] { 0x00, 0x0D }, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool ExitInfraredReceivingMode(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, BaseRsp>(0xF0, new byte[] { 0x00, 0x0E }, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool SetSnValueMode(SetSnValueReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sub-command 0x00 0x0F with a typed SetSnValueReq; GetSnValueMode reads with 0x00
            // 0x10.
            return SendData<SetSnValueReq, BaseRsp>(0xF0, new byte[] { 0x00, 0x0F }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool GetSnValueMode(out GetSnValueRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, GetSnValueRsp>(0xF0, new byte[] { 0x00, 0x10 }, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 蓝牙RSSI测试 模式
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool BleRssiDongleTest(BleRssiDongleFunctionTestReq req, out BleFunctionTestRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sub-command 0x00 0x11 with a BleRssiDongleFunctionTestReq, while the reply uses the
            // same BleFunctionTestRsp type as BleFunctionTest.
            return SendData<BleRssiDongleFunctionTestReq, BleFunctionTestRsp>(0xF0, new byte[] { 0x00, 0x11 }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 蓝牙Dongle功能OTA模式
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool BleDongleFuncOTA(byte[] req, out byte[] rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sub-command 0xFF 0xF0, with bytes in and bytes out and no typed request or reply on
            // either side.
            return SendData<byte[], byte[]>(0xF0, new byte[] { 0xFF, 0xF0 }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 开关设置
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool BoolTest(BoolTestReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sub-command 0x00 0x1A with a BoolTestReq body.
            return SendData<BoolTestReq, BaseRsp>(0xF0, new byte[] { 0x00, 0x1A }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// Same sub-command 0x00 0x1A as the overload above; overload resolution on the request's
        /// static type picks which request type is handed to SendData.
        /// </summary>
        public virtual bool BoolTest(BoolTestHasParasReq req, out BaseRsp rsp
    , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BoolTestHasParasReq, BaseRsp>(0xF0, new byte[] { 0x00, 0x1A }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 获取Dongle设备当前的信息
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GetDongleMessage(DongleDateReq req, out DongleMessageRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The request type argument is BaseReq although req is a DongleDateReq. The
            // sub-command 0x00 0x1C is also used by GetGeneralData.
            return SendData<BaseReq, DongleMessageRsp>(0xF0, new byte[] { 0x00, 0x1C }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 获取Dongle设备当前的信息
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GetGeneralData(GeneralDataReq req, out GeneralDataRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Same 0x00 0x1C sub-command and BaseReq type argument as GetDongleMessage; only the
            // request object and the GeneralDataRsp reply type differ.
            return SendData<BaseReq, GeneralDataRsp>(0xF0, new byte[] { 0x00, 0x1C }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool SetCertifiedSign(SetCertifiedSignReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The body for command 0x17, which takes no sub-command, is built by concatenating
            // four hex-string fields.
            List<byte> sendDatas = new List<byte>();
            // R, S, X and Y are appended in this order with no separators or length prefixes, so
            // each part's decoded length alone decides where the next begins. Reordering these
            // lines changes the bytes sent.
            sendDatas.AddRange(StringHelper.HexStringToBytes(req.R));
            sendDatas.AddRange(StringHelper.HexStringToBytes(req.S));
            sendDatas.AddRange(StringHelper.HexStringToBytes(req.X));
            sendDatas.AddRange(StringHelper.HexStringToBytes(req.Y));

            // Sent through the byte[] type argument, so the concatenated bytes are the whole
            // request body.
            return SendData<byte[], BaseRsp>(0x17, sendDatas.ToArray(), out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool DongleSyncDevicesMessage(SyncDevicesMessageReq req, out SyncDevicesMessageRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Uses the reserve constant, 0xF0, as the command with sub-command 0x00 0x1F. The
            // base. prefix sends the call to ComServerBase's SendData, bypassing any override a
            // class derived from BleComServer might declare.
            return base.SendData<SyncDevicesMessageReq, SyncDevicesMessageRsp>(reserve, new byte[] { 0x00, 0x1F }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="req"></param>
        /// <param name="handler"></param>
        /// <returns></returns>
        public virtual bool DongleSyncDevicesMessage(SyncDevicesMessageReq req, Func<SyncDevicesMessageRsp,ReceiveControl> handler
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Same command and sub-command as the overload above, but it takes a handler in place
            // of the single out reply, as TestKey does.
            return base.SendData<SyncDevicesMessageReq, SyncDevicesMessageRsp>(reserve, new byte[] { 0x00, 0x1F }, req, handler, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        #endregion
    }


}
