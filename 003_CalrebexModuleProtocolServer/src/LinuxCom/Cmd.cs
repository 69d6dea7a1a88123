/*
 * Defines the one-byte command codes of the Linux protocol. Members without an explicit value
 * follow the previous one, so TestIRLED is 0x17, and the explicit 0x18 on SubDevicePassthrough
 * continues the same sequence without a gap.
 */
namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// Linux协议指令
    /// </summary>
    public enum Cmd : byte
    {
        SwitchTestMode = 0x00,
        GetMasterFirmWareFinger,
        GetSlaveFirmWareFinger,
        WriteConfigInfo,
        ReadConfigInfo,
        WriteMasterMAC,
        ReadMasterMAC,
        WriteSlaveMAC,
        ReadSlaveMAC,
        TestSelf,
        TestKey,
        TestLED,
        WriteBSN,
        ReadBSN,
        WriteSN,
        ReadSN,
        TestMasterRF,
        TestSlaveRF,
        TestBandwidth,
        PreviewVideo,
        TestIRCut,
        TestSpeaker,
        TestMic,
        TestIRLED,
        SubDevicePassthrough = 0x18,
        DeviceSelfTestReq,
        CameraTest,
        TestMotor,
        WriteCountryCode,
        ReadCountryCode,
        ConfigUpgradeParas,
        StartUpgradeGateway,
        OnUpgradeGateway,
        EndUpgradeGateway,
        RebootDevice,
        WakeUpSpeaker,
        GetTempBluetoothMAC,
        /// <summary>
        /// The last code, 0x25; inserting or reordering any member shifts every code after it.
        /// </summary>
        TestPIR
    }
}
