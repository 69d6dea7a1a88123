using System;

namespace Calrebex.AuthCollection.Code
{
    /// <summary>
    /// Status codes reported through progress and result messages;
    /// CodeDescription.GetCurrentCodeDesc maps each code to its display text. Values are static
    /// readonly fields, not const, so callers read them at run time rather than baking them in.
    /// </summary>
    public class CommonMsgCode
    {
        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public CommonMsgCode()
        { 
        }

        /// <summary>
        /// 中断异常退出
        /// </summary>
        public static readonly int Exception = -1;
        /// <summary>
        /// 串口初始化成功
        /// </summary>
        public static readonly int SerialPortInitOK = 10001;
        /// <summary>
        /// TCP连接成功
        /// </summary>
        public static readonly int TCPInitOK = 10002;
        /// <summary>
        /// ADB连接初始化成功
        /// </summary>
        public static readonly int ADBInitOK = 10003;
        /// <summary>
        /// 发送授权开始指令
        /// </summary>
        public static readonly int AuthStart = 10004;
        /// <summary>
        /// 授权成功
        /// </summary>
        public static readonly int AuthOK = 10005;
        /// <summary>
        /// 授权失败
        /// </summary>
        public static readonly int AuthFail = 10006;
        /// <summary>
        /// 授权验证开始
        /// </summary>
        public static readonly int AuthCheckStart = 10007;
        /// <summary>
        /// 授权验证通过
        /// </summary>
        public static readonly int AuthCheckOK = 10008;
        /// <summary>
        /// Reported by ReadConfig in AuthBase when the local settings file cannot be read, created
        /// or parsed.
        /// </summary>
        public static readonly int AuthConfigFail = 10009;
        /// <summary>
        /// 请检查授权设备是否连接正确！
        /// </summary>
        public static readonly int NoSerialPort = 10010;
        /// <summary>
        /// 请选择授权端口授权文件正确性！
        /// </summary>
        public static readonly int PortOccupied = 10011;
        /// <summary>
        /// 请检查授权网络！
        /// </summary>
        public static readonly int PleaseCheckNet = 10012;
        /// <summary>
        /// 请先读取授权信息！
        /// </summary>
        public static readonly int NoAuthInfoModel = 10013;
        /// <summary>
        /// 工单号为空！
        /// </summary>
        public static readonly int NoOrderCode = 10014;
        /// <summary>
        /// 无云端授权请求信息！
        /// </summary>
        public static readonly int NocloudAuthReq = 10015;
        /// <summary>
        /// 无授权ID信息！请重试授权！
        /// </summary>
        public static readonly int NoRequestId = 10016;
        /// <summary>
        /// 当前固件无法授权，请联系技术处理！
        /// </summary>
        public static readonly int NoSoftVersion = 10017;
        /// <summary>
        /// 无法获取授权文件！
        /// </summary>
        public static readonly int CerfOrKeyNull = 10018;
        /// <summary>
        /// 返回的数据为空
        /// </summary>
        public static readonly int FirmwareRetNull = 10019;
        /// <summary>
        /// 芯片返回Faill
        /// </summary>
        public static readonly int FirmwareRetFail = 10020;
        /// <summary>
        /// 返回的值为空
        /// </summary>
        public static readonly int FirmwareRetValueNull = 10021;
        /// <summary>
        /// 重置出现异常！请检查APK是否有权限复位芯片
        /// </summary>
        public static readonly int ResetFail = 10022;
        /// <summary>
        /// 固件重置芯片完成
        /// </summary>
        public static readonly int ResetOK = 10023;
        /// <summary>
        /// 授权sn为空！请重试授权！
        /// </summary>
        public static readonly int NoSnCode = 10024;
        /// <summary>
        /// 升级包crc校验失败
        /// </summary>
        public static readonly int CrcCheckFail = 10025;
        /// <summary>
        /// UUID校验失败
        /// </summary>
        public static readonly int UuidCheckFail = 10026;
        /// <summary>
        /// 指令不匹配！
        /// </summary>
        public static readonly int DismatchInstruction = 10027;
        /// <summary>
        /// 写入芯片开始升级失败
        /// </summary>
        public static readonly int StartWriteDataFail = 10028;
        /// <summary>
        /// 写入芯片数据传输失败
        /// </summary>
        public static readonly int TranslateDataFail = 10029;
        /// <summary>
        /// 写入芯片数据结束包异常
        /// </summary>
        public static readonly int EndingDataFail = 10030;
        /// <summary>
        /// 与芯片交互超时
        /// </summary>
        public static readonly int FirmwareRetTimeOut = 10031;
        /// <summary>
        /// 授权结果校验失败
        /// </summary>
        public static readonly int CheckFail = 10032;
        /// <summary>
        /// 读取芯片授权信息
        /// </summary>
        public static readonly int FirmwareReadValue = 10033;
        /// <summary>
        /// 从云端获取授权信息
        /// </summary>
        public static readonly int CloudGetValue = 10034;
        /// <summary>
        /// 请检查TCP、IP和端口！
        /// </summary>
        public static readonly int NoTcpHostOrPort = 10035;
        /// <summary>
        /// 请检查芯片Matter的SN是否正常！
        /// </summary>
        public static readonly int MatterSnNull = 10036;
        /// <summary>
        /// 没有工站信息！
        /// </summary>
        public static readonly int NoStationCode = 10037;
        /// <summary>
        /// 二次校验失败
        /// </summary>
        public static readonly int SecondCheckFail = 10038;
        /// <summary>
        /// 开始二次校验
        /// </summary>
        public static readonly int StartSecondCheck = 10039;
        /// <summary>
        /// 二次校验完毕
        /// </summary>
        public static readonly int SecondCheckOK = 10040;
        /// <summary>
        /// 串口MAC配置获取失败
        /// </summary>
        public static readonly int GetMacConfigFail = 10041;
        /// <summary>
        /// Code 10044 is not defined here, so a switch or lookup over these values must not assume
        /// the range is contiguous.
        /// </summary>
        public static readonly int NotSupportStructMac = 10042;
        /// <summary>
        /// 关键参数授权限制使用
        /// </summary>
        public static readonly int AuthLimit = 10043;

        /// <summary>
        /// This value skips 10044; keep new codes unique against every field above.
        /// </summary>
        public static readonly int WriteRegisterCenterError = 10045;
    }
}
