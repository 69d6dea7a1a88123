/*
 * Wraps each device command in a single call to the inherited SendData. Each call pairs a Cmd code
 * with a request type, a response type and default send and receive retry settings. Commands
 * without a body pass null and name BaseReq and the response type explicitly, while commands with
 * a body let the compiler infer both types from the arguments. Most methods return SendData's bool
 * and an out response, but TestKey and one SubDevicePassthrough_ZigBee overload hand responses to
 * a caller-supplied callback instead. Several methods share one Cmd code and differ only in their
 * types, and every command method is virtual, so a subclass can replace any single command.
 */
using System;

namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// Adds no fields of its own. Beyond what ComServerBase holds, its only state is the
    /// ProtocolType value.
    /// </summary>
    public class LinuxComServer : ComServerBase
    {
        /// <summary>
        /// The body is empty, but the ProtocolType initializer still runs, because property
        /// initializers execute before the constructor body.
        /// </summary>
        public LinuxComServer()
        {
        }

        /// <summary>
        /// Overrides the base protocol type with a one-byte array. The initializer creates a new
        /// array for each instance, and the setter lets a caller replace it after construction.
        /// </summary>
        public override byte[] ProtocolType { get; set; } = new byte[] { 4 };

        /// <summary>
        /// 进入工厂测试模式
        /// </summary>
        public virtual bool SwitchTestMode(out EnterTestModeRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 200, int receiveRetryInterval = 50)
        {
            // A null literal carries no type, so BaseReq must be named as the request type
            // argument for this call to compile. The receive defaults here use many short steps:
            // 200 × 50 multiplies to 10 000, against 6 × 1000 = 6 000 for most reads in this
            // class.
            return SendData<BaseReq, EnterTestModeRsp>((byte)Cmd.SwitchTestMode, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 获取MCU固件指纹
        /// </summary>
        public virtual bool GetMasterFirmwareFinger(out GetMasterFirmwareFingerRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Defaults of one send and 6 receive retries at interval 1000 are shared by most
            // commands in this class.
            return SendData<BaseReq, GetMasterFirmwareFingerRsp>((byte)Cmd.GetMasterFirmWareFinger, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool GetSlaveFirmwareFinger(GetSlaveFirmwareFingerReq req, out GetSlaveFirmwareFingerRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Unlike the master variant, this command carries a request, so both type arguments
            // are inferred from req and rsp.
            return SendData((byte)Cmd.GetSlaveFirmWareFinger, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 机相写识别信息
        /// </summary>
        public virtual bool WriteConfigInfo_IPC(WriteConfigInfoReq_IPC req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 20, int receiveRetryInterval = 1000)
        {
            // Both WriteConfigInfo methods send Cmd.WriteConfigInfo and expect BaseRsp; the
            // request's JSON type is the only difference between them.
            return SendData((byte)Cmd.WriteConfigInfo, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool WriteConfigInfo_WiFi(WriteConfigInfoReq_WiFi req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 20, int receiveRetryInterval = 1000)
        {
            // Uses the same default of 20 receive retries at interval 1000 as the IPC variant.
            return SendData((byte)Cmd.WriteConfigInfo, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 机相读识别信息
        /// </summary>
        public virtual bool ReadConfigInfo_IPC(out ReadConfigInfoRsp_IPC rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Both ReadConfigInfo variants send the same command with no body and differ only in
            // the response type SendData is asked to fill.
            return SendData<BaseReq, ReadConfigInfoRsp_IPC>((byte)Cmd.ReadConfigInfo, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool ReadConfigInfo_WiFi(out ReadConfigInfoRsp_WiFi rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData<BaseReq, ReadConfigInfoRsp_WiFi>((byte)Cmd.ReadConfigInfo, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 写mac
        /// </summary>
        public virtual bool WriteMasterMAC(WriteMasterMACReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 1000)
        {
            // MAC writes default to 10 receive retries against 6 for the matching reads, so the
            // defaults multiply to 10 000 against 6 000.
            return SendData((byte)Cmd.WriteMasterMAC, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读mac
        /// </summary>
        public virtual bool ReadMasterMAC(out ReadMasterMACRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // No-body read, so the type arguments are written out because the request is null.
            return SendData<BaseReq, ReadMasterMACRsp>((byte)Cmd.ReadMasterMAC, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool WriteSlaveMAC(WriteSlaveMACReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.WriteSlaveMAC, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// Unlike ReadMasterMAC, the slave read takes a request object, and its request type is
        /// inferred from req.
        /// </summary>
        public virtual bool ReadSlaveMAC(ReadSlaveMACReq req, out ReadSlaveMACRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.ReadSlaveMAC, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestSelf(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Sends no body and expects only the base response carrying "ret".
            return SendData<BaseReq, BaseRsp>((byte)Cmd.TestSelf, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 按键测试
        /// </summary>
        public virtual bool TestKey(Func<TestKeyRsp, ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 1000)
        {
            // Passes handler to SendData in place of an out parameter, so TestKeyRsp values reach
            // the caller through the callback, which returns a ReceiveControl value to SendData.
            // Its default of 30 × 1000 ties with TestBandwidth for the largest receive product in
            // this class.
            return SendData<BaseReq, TestKeyRsp>((byte)Cmd.TestKey, null, handler, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 灯光测试
        /// </summary>
        public virtual bool TestLED(TestLEDReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // C# names are case-sensitive, so TestLEDReq here is a different type from TestLedReq
            // and its nested LedStateType.
            return SendData((byte)Cmd.TestLED, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool WriteBSN(WriteBSNReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.WriteBSN, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取BSN
        /// </summary>
        public virtual bool ReadBSN(out ReadBSNRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // BSN writing and reading use separate codes, WriteBSN and ReadBSN; the read sends no
            // body.
            return SendData<BaseReq, ReadBSNRsp>((byte)Cmd.ReadBSN, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool WriteSN(WriteSNReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // SN and BSN commands have identical default settings of one send and 6 receive
            // retries at interval 1000.
            return SendData((byte)Cmd.WriteSN, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取SN
        /// </summary>
        public virtual bool ReadSN(out ReadSNRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData<BaseReq, ReadSNRsp>((byte)Cmd.ReadSN, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestMasterRF_Wifi(TestMasterRFReq_Wifi req, out TestMasterRFRsp_Wifi rsp, int sendRetryTimes = 1, int receiveRetryTimes = 15, int receiveRetryInterval = 1000)
        {
            // Both master RF tests send Cmd.TestMasterRF with a default of 15 × 1000. The Wifi and
            // ZigBee variants differ only in their request and response types.
            return SendData((byte)Cmd.TestMasterRF, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestMasterRF_ZigBee(TestMasterRFReq_ZigBee req, out TestMasterRFRsp_ZigBee rsp, int sendRetryTimes = 1, int receiveRetryTimes = 15, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.TestMasterRF, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestSlaveRF_Wifi(TestSlaveRFReq_Wifi req, out TestSlaveRFRsp_Wifi rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // The slave RF tests likewise share Cmd.TestSlaveRF, with the shorter 6 × 1000
            // default.
            return SendData((byte)Cmd.TestSlaveRF, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestSlaveRF_ZigBee(TestSlaveRFReq_ZigBee req, out TestSlaveRFRsp_ZigBee rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.TestSlaveRF, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestBandwidth(TestBandwidthReq req, out TestBandwidthRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 1000)
        {
            // The default of 30 receive retries at 1000 gives 30 000, the largest product in this
            // class, equal only to TestKey's.
            return SendData((byte)Cmd.TestBandwidth, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 预览视频
        /// </summary>
        public virtual bool PreviewVideo(PreviewVideoReq req, out PreviewVideoRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 20, int receiveRetryInterval = 300)
        {
            // Uses an interval of 300 instead of 1000. 20 × 300 multiplies to 6 000, the same as
            // the common 6 × 1000 but in finer steps.
            return SendData((byte)Cmd.PreviewVideo, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestIRCut(TestIRCutReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.TestIRCut, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 扬声器测试
        /// </summary>
        public virtual bool TestSpeaker(TestSpeakerReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.TestSpeaker, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 麦克风测试
        /// </summary>
        public virtual bool TestMic(TestMicReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 1000)
        {
            // The microphone test defaults to 10 receive retries, more than the 6 used by the
            // speaker test.
            return SendData((byte)Cmd.TestMic, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestIRLED(TestIRLEDReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.TestIRLED, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// This overload returns a single response through out. The overload below instead takes a
        /// handler that receives responses through a callback.
        /// </summary>
        public virtual bool SubDevicePassthrough_ZigBee(SubDevicePassthroughReq_ZigBee req, out SubDevicePassthroughRsp_ZigBee rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.SubDevicePassthrough, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool SubDevicePassthrough_ZigBee(SubDevicePassthroughReq_ZigBee req, Func<SubDevicePassthroughRsp_ZigBee, ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Same command and request type as the out overload. C# chooses between the two
            // overloads by the type of the third argument, so they can share one name.
            return SendData((byte)Cmd.SubDevicePassthrough, req, handler  , sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool DeviceSelfTestReq(DeviceSelfTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // The method and its request type share the name DeviceSelfTestReq, and in the
            // parameter list that name resolves to the class. Cmd.DeviceSelfTestReq is a separate
            // code from the Cmd.TestSelf used by TestSelf.
            return SendData((byte)Cmd.DeviceSelfTestReq, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool CameraTest(out CameraTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // The camera test sends no body and reads a CameraTestRsp.
            return SendData<BaseReq, CameraTestRsp>((byte)Cmd.CameraTest, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestMotor(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // The motor test sends no body and expects only the base response.
            return SendData<BaseReq, BaseRsp>((byte)Cmd.TestMotor, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool WriteCountryCode(WriteCountryCodeReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Writing the country code takes a request, while reading it sends none; both use the
            // 6 × 1000 defaults.
            return SendData((byte)Cmd.WriteCountryCode, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool ReadCountryCode(out ReadCountryCodeRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData<BaseReq, ReadCountryCodeRsp>((byte)Cmd.ReadCountryCode, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// ConfigUpgradeParas, StartUpgradeGateway, OnUpgradeGateway and EndUpgradeGateway each
        /// send their own Cmd code. Nothing in this class links these calls or checks the order in
        /// which they are made.
        /// </summary>
        public virtual bool ConfigUpgradeParas(ConfigUpgradeParasReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData((byte)Cmd.ConfigUpgradeParas, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool StartUpgradeGateway(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData<BaseReq, BaseRsp>((byte)Cmd.StartUpgradeGateway, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool OnUpgradeGateway(byte[] req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // The request is a raw byte array rather than a JSON class, so SendData is called with
            // byte[] inferred as its request type.
            return SendData((byte)Cmd.OnUpgradeGateway, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool EndUpgradeGateway(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData<BaseReq, BaseRsp>((byte)Cmd.EndUpgradeGateway, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool RebootDevice(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Sends the reboot command with no body and expects only "ret".
            return SendData<BaseReq, BaseRsp>((byte)Cmd.RebootDevice, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool WakeUpSpeaker(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            return SendData<BaseReq, BaseRsp>((byte)Cmd.WakeUpSpeaker, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 获取临时蓝牙mac
        /// </summary>
        public virtual bool GetTempBluetoothMAC(out GetTempBluetoothMACRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Sends no body; the temporary Bluetooth MAC comes back in GetTempBluetoothMACRsp.
            return SendData<BaseReq, GetTempBluetoothMACRsp>((byte)Cmd.GetTempBluetoothMAC, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool TestPIR(out TestPIRRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // Sends no body and expects TestPIRRsp, using the same one-send, 6 × 1000 defaults as
            // most commands here.
            return SendData<BaseReq, TestPIRRsp>((byte)Cmd.TestPIR, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

    }
}
