using System.IO.Ports;
using System.Linq;
using Calrebex.Util;

namespace Calrebex.Model
{
    /// <summary>
    /// 公共协议帧: Header 2 | Version 1 | CMD 1 | DataLength 2 (大端, = Data 长度) | Data N | Check 1
    /// </summary>
    public class BasicFrame
    {
        /// <summary>
        /// 帧头
        /// </summary>
        [FrameFormat(FieldIndex = 0, Length = 2)]
        public byte[] Header { get; set; }

        /// <summary>
        /// 协议版本
        /// </summary>
        [FrameFormat(FieldIndex = 1, Length = 1)]
        public byte[] Version { get; set; }

        /// <summary>
        /// 指令
        /// </summary>
        [FrameFormat(FieldIndex = 2, Length = 1)]
        public byte[] CMD { get; set; }

        /// <summary>
        /// 数据长度,大端; 计入 DataLength 与 Data 之间的定长字段
        /// </summary>
        [FrameFormat(FieldIndex = 3, Length = 2)]
        public byte[] DataLength { get; set; }

        /// <summary>
        /// 数据,长度由 DataLength 决定
        /// </summary>
        [FrameFormat(FieldIndex = 10)]
        public byte[] Data { get; set; }

        /// <summary>
        /// 校验,由 CalculCheck 计算
        /// </summary>
        [FrameFormat(FieldIndex = 11, Length = 1)]
        public byte[] Check => CalculCheck();

        /// <summary>
        /// 校验和: 校验字段之前所有字节之和 mod 256
        /// </summary>
        protected virtual byte[] CalculCheck()
        {
            int sum = 0;
            foreach (var prop in CommunicationHelper.SortFrameProp(GetType()).TakeWhile(p => p.Name != nameof(Check)))
            {
                if (prop.GetValue(this, null) is byte[] value)
                {
                    foreach (byte b in value) sum += b;
                }
            }
            return new byte[] { (byte)(sum % 256) };
        }
    }

    /// <summary>
    /// 扩展帧: Header | Version | CMD | DataLength (= 3 + N) | ProtocolType 1 | SubCMD 2 | Data N | Check
    /// </summary>
    public class BasicFrameEx : BasicFrame
    {
        /// <summary>
        /// 协议数据类型
        /// </summary>
        [FrameFormat(FieldIndex = 4, Length = 1)]
        public byte[] ProtocolType { get; set; }

        /// <summary>
        /// 子指令
        /// </summary>
        [FrameFormat(FieldIndex = 5, Length = 2)]
        public byte[] SubCMD { get; set; }
    }

    /// <summary>
    /// 双Dongle透传的内层帧: BasicFrame 之后再跟 Enter (0D 0A)
    /// </summary>
    public class ZigbeeDoubleDongleFrame : BasicFrame
    {
        [FrameFormat(FieldIndex = 12, Length = 2)]
        public byte[] Enter { get; set; }
    }

    /// <summary>
    /// Modbus-TCP 请求帧 (无校验): TransactionID 2 | ProtocolIdentifier 2 | DataLength 2 (= 4 + N) | UnitID 1 | CMD 1 | StartAddress 2 | Data N
    /// </summary>
    public class ModbusFrameSend
    {
        [FrameFormat(FieldIndex = 0, Length = 2)]
        public byte[] TransactionID { get; set; }
        [FrameFormat(FieldIndex = 1, Length = 2)]
        public byte[] ProtocolIdentifier { get; set; }
        [FrameFormat(FieldIndex = 2, Length = 2)]
        public byte[] DataLength { get; set; }
        [FrameFormat(FieldIndex = 3, Length = 1)]
        public byte[] UnitID { get; set; }
        [FrameFormat(FieldIndex = 4, Length = 1)]
        public byte[] CMD { get; set; }
        [FrameFormat(FieldIndex = 5, Length = 2)]
        public byte[] StartAddress { get; set; }
        [FrameFormat(FieldIndex = 10)]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Modbus-TCP 应答帧: TransactionID 2 | ProtocolIdentifier 2 | DataLength 2 (= 2 + N) | UnitID 1 | CMD 1 | Data N
    /// </summary>
    public class ModbusFrameRecv
    {
        [FrameFormat(FieldIndex = 0, Length = 2)]
        public byte[] TransactionID { get; set; }
        [FrameFormat(FieldIndex = 1, Length = 2)]
        public byte[] ProtocolIdentifier { get; set; }
        [FrameFormat(FieldIndex = 2, Length = 2)]
        public byte[] DataLength { get; set; }
        [FrameFormat(FieldIndex = 3, Length = 1)]
        public byte[] UnitID { get; set; }
        [FrameFormat(FieldIndex = 4, Length = 1)]
        public byte[] CMD { get; set; }
        [FrameFormat(FieldIndex = 10)]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// 收发方向
    /// </summary>
    public enum OperateType
    {
        Send,
        Receive
    }

    /// <summary>
    /// 一次收发的报文记录
    /// </summary>
    public class ComLogInfo
    {
        public OperateType OpType { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// 串口参数,未赋值的项取默认值 (38400, 8, None, One, 4096, 2048, 1000)
    /// </summary>
    public class ComPortParas
    {
        public string PortName { get; set; }
        public int? BaudRate { get; set; }
        public int? DataBits { get; set; }
        public Parity? Parity { get; set; }
        public StopBits? StopBits { get; set; }
        public int? ReadBufferSize { get; set; }
        public int? WriteBufferSize { get; set; }
        public int? ReadTimeout { get; set; }
    }

    /// <summary>
    /// TCP客户端参数; IsSpecifiedLocal 时先绑定 LocalHostName:LocalPort (0 由系统分配)
    /// </summary>
    public class TCPClientParas
    {
        public string HostName { get; set; }
        public int Port { get; set; }
        public bool IsSpecifiedLocal { get; set; }
        public string LocalHostName { get; set; }
        public int LocalPort { get; set; }
    }
}
