/*
 * Opens a serial port or TCP connection and exchanges protocol frames over it.
 * CommunicationServerBuilder picks the transport, Build creates the server and attaches the
 * connection and a FrameHandler, and Start and Stop open and close the connection. QueuedConnect
 * runs a background thread that copies incoming bytes into a locked queue. FrameHandler writes a
 * frame, drains that queue into its own buffer and uses CommunicationHelper.ExtractFrame to pull
 * out matching frames, passing each one to a handler whose ReceiveControl decides whether to keep
 * waiting. Every frame sent or received, and every run of skipped bytes, is reported through
 * ServerLogEvent.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Calrebex.Model;
using Calrebex.Util;

namespace Calrebex.Module
{
    /// <summary>
    /// Event handler whose argument needs no EventArgs base, so ServerLogEvent can carry ComLogInfo
    /// directly.
    /// </summary>
    public delegate void TyEventHandler<T>(object sender, T e);

    /// <summary>
    /// 串口信号线; DTR/FW_Prog 与 RTS/Luat_Close 是同一根线的别名
    /// </summary>
    public enum SignalType
    {
        Cd,
        Cts,
        Dsr,
        Dtr,
        Rts,
        /// <summary>
        /// Aliases share the numeric value of Dtr or Rts, so a switch case for Dtr also catches DTR
        /// and FW_Prog; SetSignal accepts only these two lines and throws for Cd, Cts and Dsr.
        /// </summary>
        DTR = Dtr,
        RTS = Rts,
        FW_Prog = Dtr,
        Luat_Close = Rts
    }

    public enum SerialSignalChange
    {
        CtsChanged,
        DsrChanged
    }

    public class SerialSignalChangedEventArgs : EventArgs
    {
        public SerialSignalChange EventType { get; set; }
    }

    public delegate void SerialSignalChangedEventHandler(object sender, SerialSignalChangedEventArgs e);

    /// <summary>
    /// 连接 (串口/TCP)
    /// </summary>
    public interface IConnect
    {
        bool IsOpen { get; }
        bool Open();
        bool Close();
        /// <summary>
        /// A cnt of -1 means everything from offset to the end of data.
        /// </summary>
        int Write(byte[] data, int offset = 0, int cnt = -1);
        /// <summary>
        /// 读已收到的字节, 不等待; 返回读到的个数
        /// </summary>
        int Read(byte[] data, int offset = 0, int cnt = -1);
        /// <summary>
        /// 丢弃已收到未读的字节
        /// </summary>
        void ClearBuffer();
        /// <summary>
        /// SerialPortConnect returns a new copy with defaults filled in, while TcpClientConnect
        /// returns the caller's own object.
        /// </summary>
        object GetParas();
    }

    /// <summary>
    /// 串口信号线控制 (硬件复位用)
    /// </summary>
    public interface IComPortSignal
    {
        void SetSignal(SignalType type, bool value);
    }

    public interface ICommunicationServer
    {
        IConnect ConnectEntity { get; }
        T GetConnectExtensions<T>() where T : class;
    }

    /// <summary>
    /// 通讯服务: 由 CommunicationServerBuilder 创建并挂上连接, Start 打开连接, Stop 关闭
    /// </summary>
    public class CommunicationServer : ICommunicationServer
    {
        /// <summary>
        /// 多帧接收时回调的返回值: Continue/Ignore 继续接收, Stop/Break 结束并返回 true, Cancel/Err 结束并返回 false
        /// </summary>
        public enum ReceiveControl
        {
            Continue,
            Ignore,
            Stop,
            Break,
            Cancel,
            Err
        }

        public IConnect ConnectEntity { get; private set; }

        protected FrameHandler FrameHandler { get; private set; }

        /// <summary>
        /// 是否输出收发日志
        /// </summary>
        public bool logoutput { get; set; }

        /// <summary>
        /// 每发送/收到一帧 (或一段无法解析的字节) 触发一次
        /// </summary>
        public event TyEventHandler<ComLogInfo> ServerLogEvent;

        /// <summary>
        /// Called by Build before the server is handed out. The log lambda reads ServerLogEvent
        /// when it fires, so handlers subscribed after Build still receive entries.
        /// </summary>
        internal void SetConnect(IConnect connect)
        {
            ConnectEntity = connect;
            FrameHandler = new FrameHandler(connect, (type, data) => ServerLogEvent?.Invoke(this, new ComLogInfo { OpType = type, Data = data }));
        }

        /// <summary>
        /// 打开连接, 失败时抛出异常
        /// </summary>
        public bool Start()
        {
            // Open returns true both on success and when the connection is already open;
            // exceptions from opening the port or connecting propagate to the caller.
            return ConnectEntity.Open();
        }

        /// <summary>
        /// 关闭连接; 未打开时什么也不做
        /// </summary>
        public bool Stop()
        {
            // Close waits up to one second for the reader thread to end.
            return ConnectEntity.Close();
        }

        /// <summary>
        /// Uses an as-cast, so asking for IComPortSignal on a TCP connection yields null rather
        /// than throwing.
        /// </summary>
        public T GetConnectExtensions<T>() where T : class
        {
            return ConnectEntity as T;
        }
    }

    public class CommunicationServerBuilder
    {
        /// <summary>
        /// Only the last Use* call counts. Calling Build before any Use* call invokes a null
        /// delegate and throws.
        /// </summary>
        private Func<IConnect> m_createConnect;

        public CommunicationServerBuilder UseSerialPort(ComPortParas paras)
        {
            // The paras object is captured by reference, so every Build creates a new connection
            // from whatever values it holds at that moment.
            m_createConnect = () => new SerialPortConnect(paras);
            return this;
        }

        public CommunicationServerBuilder UseTCPClient(TCPClientParas paras)
        {
            m_createConnect = () => new TcpClientConnect(paras);
            return this;
        }

        /// <summary>
        /// 实例化服务并挂上连接 (不打开)
        /// </summary>
        public T Build<T>() where T : CommunicationServer, new()
        {
            // The server type needs a parameterless constructor; the connection is attached but
            // not opened.
            var server = new T();
            server.SetConnect(m_createConnect());
            return server;
        }
    }

    /// <summary>
    /// 发送一帧并在连接上等待应答帧
    /// </summary>
    public class FrameHandler
    {
        private readonly IConnect m_connect;
        private readonly Action<OperateType, byte[]> m_log;

        public FrameHandler(IConnect connect, Action<OperateType, byte[]> log)
        {
            m_connect = connect;
            m_log = log;
        }

        /// <summary>
        /// 发送 send, 等待第一个与 pattern 相符的帧. 最多发送 sendRetryTimes 次, 每次之后最多查询 receiveRetryTimes 次, 间隔 receiveRetryInterval 毫秒
        /// </summary>
        public bool SendWaitFrame<TSend, TRecv>(TSend send, TRecv pattern, out TRecv recv, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval) where TRecv : new()
        {
            TRecv received = default(TRecv);
            // The handler stops at the first matching frame, so the multi-frame loop returns true
            // at once; on false, recv stays default.
            bool result = SendWaitMultiFrame(send, pattern, frame =>
            {
                received = frame;
                return CommunicationServer.ReceiveControl.Stop;
            }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            recv = received;
            return result;
        }

        /// <summary>
        /// 发送 send, 每个与 pattern 相符的帧交给 handler, 由其返回值决定是否继续接收; 次数与间隔同 SendWaitFrame
        /// </summary>
        public bool SendWaitMultiFrame<TSend, TRecv>(TSend send, TRecv pattern, Func<TRecv, CommunicationServer.ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval) where TRecv : new()
        {
            // When the connection is closed nothing is written, and the caller gets the same false
            // as a timeout.
            if (!m_connect.IsOpen) return false;
            // Serialized once and reused for every retry; the Check byte is computed here.
            var sendBytes = send.ConvertFrameToBytes().ToArray();
            // The buffer survives resends, so a late reply to an earlier send is still parsed
            // after the next write.
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            // Sends at least once even when sendRetryTimes is 0 or negative. With 3 sends, 2
            // queries and 500 ms, the worst case is 3 writes and about 3 s of waiting.
            for (int s = 0; s < Math.Max(1, sendRetryTimes); s++)
            {
                m_connect.Write(sendBytes);
                m_log(OperateType.Send, sendBytes);
                // With receiveRetryTimes of 0 the frame is written but nothing is read, and the
                // method returns false.
                for (int r = 0; r < receiveRetryTimes; r++)
                {
                    // 一次查询最多等 receiveRetryInterval 毫秒, 缓冲区中已有完整的帧时提前结束
                    var deadline = DateTime.Now.AddMilliseconds(receiveRetryInterval);
                    do
                    {
                        // Sleeps at most 5 ms per pass. With an interval of 0 the deadline has
                        // already passed, so the do-while body runs exactly once.
                        Thread.Sleep(Math.Min(5, receiveRetryInterval));
                        // Read never blocks, so this drains whatever the reader thread has queued
                        // so far.
                        for (int n; (n = m_connect.Read(chunk, 0, chunk.Length)) > 0;)
                        {
                            buffer.AddRange(chunk.Take(n));
                        }
                    }
                    while (DateTime.Now < deadline && (CommunicationHelper.ExtractFrame(buffer.ToArray(), pattern, out TRecv _, out byte[] _) & ExtractResult.Over) == 0);
                    // Pulls every complete frame already in the buffer before the next query.
                    while (buffer.Count > 0)
                    {
                        var result = CommunicationHelper.ExtractFrame(buffer.ToArray(), pattern, out TRecv frame, out byte[] skipped);
                        // Leading garbage, or the whole buffer when no frame is found, is logged
                        // and removed, so a matching frame then starts at index 0.
                        if ((result & ExtractResult.Error) > 0)
                        {
                            m_log(OperateType.Receive, skipped);
                            buffer.RemoveRange(0, skipped.Length);
                        }
                        // No complete matching frame yet; the bytes are kept and the next query
                        // appends to them.
                        if ((result & ExtractResult.Over) == 0) break;

                        // Re-serializing the parsed frame gives its byte count, because every
                        // field was copied from the buffer and Check recomputes to the verified
                        // byte.
                        var frameBytes = frame.ConvertFrameToBytes().ToArray();
                        buffer.RemoveRange(0, frameBytes.Length);
                        m_log(OperateType.Receive, frameBytes);
                        // Continue and Ignore fall through the switch, and the loop tries the next
                        // frame in the buffer.
                        switch (handler(frame))
                        {
                            case CommunicationServer.ReceiveControl.Stop:
                            case CommunicationServer.ReceiveControl.Break:
                                return true;
                            case CommunicationServer.ReceiveControl.Cancel:
                            case CommunicationServer.ReceiveControl.Err:
                                return false;
                        }
                    }
                }
            }
            // Reached only after every send and query is used up without the handler ending the
            // exchange.
            return false;
        }
    }

    /// <summary>
    /// 连接基类: 后台线程把收到的字节放入队列, Read 从队列取
    /// </summary>
    public abstract class QueuedConnect : IConnect
    {
        /// <summary>
        /// Shared by the reader thread, Read and ClearBuffer; every access is under lock(m_buffer).
        /// </summary>
        private readonly Queue<byte> m_buffer = new Queue<byte>();
        private Thread m_reader;

        /// <summary>
        /// Set before the reader starts, because ReadLoop exits as soon as it sees false.
        /// </summary>
        public bool IsOpen { get; private set; }

        protected abstract void OpenPort();
        protected abstract void ClosePort();
        /// <summary>
        /// 后台线程调用: 读到的字节数, 0 = 暂无数据
        /// </summary>
        protected abstract int ReadPort(byte[] data);
        protected abstract void WritePort(byte[] data, int offset, int cnt);
        protected virtual void DiscardPort() { }
        public abstract object GetParas();

        public bool Open()
        {
            // Opening twice does nothing more.
            if (IsOpen) return true;
            // If OpenPort throws, IsOpen stays false and no reader thread is started.
            OpenPort();
            IsOpen = true;
            m_reader = new Thread(ReadLoop) { IsBackground = true };
            m_reader.Start();
            return true;
        }

        public bool Close()
        {
            if (!IsOpen) return true;
            // Cleared before ClosePort so the read loop ends; closing the port makes a pending
            // read throw, which ReadLoop catches.
            IsOpen = false;
            ClosePort();
            // The wait is bounded, and the thread is a background thread, so a stuck reader cannot
            // keep the process alive.
            m_reader.Join(1000);
            return true;
        }

        private void ReadLoop()
        {
            var data = new byte[4096];
            try
            {
                while (IsOpen)
                {
                    int n = ReadPort(data);
                    // A negative count from the TCP reader, meaning the peer closed, ends the
                    // thread, but IsOpen stays true, so later Reads simply return 0.
                    if (n < 0) break;
                    lock (m_buffer)
                    {
                        for (int i = 0; i < n; i++) m_buffer.Enqueue(data[i]);
                    }
                }
            }
            catch (Exception)
            {
                // 连接关闭时读取中断
            }
        }

        public int Write(byte[] data, int offset = 0, int cnt = -1)
        {
            cnt = cnt == -1 ? data.Length - offset : cnt;
            WritePort(data, offset, cnt);
            return cnt;
        }

        public int Read(byte[] data, int offset = 0, int cnt = -1)
        {
            lock (m_buffer)
            {
                // Clamps to the queued byte count, so the call returns 0 immediately when nothing
                // has arrived.
                cnt = Math.Min(cnt == -1 ? data.Length - offset : cnt, m_buffer.Count);
                for (int i = 0; i < cnt; i++) data[offset + i] = m_buffer.Dequeue();
                return cnt;
            }
        }

        public void ClearBuffer()
        {
            lock (m_buffer)
            {
                // Holding the lock keeps the reader thread from enqueuing between discarding the
                // driver buffer and clearing the queue.
                DiscardPort();
                m_buffer.Clear();
            }
        }
    }

    /// <summary>
    /// 串口连接. Mono 不触发 DataReceived, 故后台线程轮询 BytesToRead
    /// </summary>
    public class SerialPortConnect : QueuedConnect, IComPortSignal
    {
        private readonly ComPortParas m_paras;
        private SerialPort m_port;

        public SerialPortConnect(ComPortParas paras)
        {
            m_paras = paras;
        }

        protected override void OpenPort()
        {
            // Goes through GetParas so unset values take defaults; PortName has no default.
            var paras = (ComPortParas)GetParas();
            m_port = new SerialPort(paras.PortName, paras.BaudRate.Value, paras.Parity.Value, paras.DataBits.Value, paras.StopBits.Value)
            {
                ReadBufferSize = paras.ReadBufferSize.Value,
                WriteBufferSize = paras.WriteBufferSize.Value,
                ReadTimeout = paras.ReadTimeout.Value
            };
            m_port.Open();
        }

        protected override void ClosePort()
        {
            m_port.Close();
        }

        protected override int ReadPort(byte[] data)
        {
            // BytesToRead is polled, and the 5 ms sleep when it is 0 keeps the reader thread from
            // spinning.
            int count = m_port.BytesToRead;
            if (count == 0)
            {
                Thread.Sleep(5);
                return 0;
            }
            // Caps the read at the 4096-byte buffer the read loop supplies.
            return m_port.Read(data, 0, Math.Min(count, data.Length));
        }

        protected override void WritePort(byte[] data, int offset, int cnt)
        {
            m_port.Write(data, offset, cnt);
        }

        protected override void DiscardPort()
        {
            // Skipped after Close, when the port is no longer open.
            if (IsOpen) m_port.DiscardInBuffer();
        }

        public override object GetParas()
        {
            // Returns a fresh object, so changing it does not affect the connection; for example,
            // a null BaudRate becomes 38400.
            return new ComPortParas
            {
                PortName = m_paras.PortName,
                BaudRate = m_paras.BaudRate ?? 38400,
                DataBits = m_paras.DataBits ?? 8,
                Parity = m_paras.Parity ?? Parity.None,
                StopBits = m_paras.StopBits ?? StopBits.One,
                ReadBufferSize = m_paras.ReadBufferSize ?? 4096,
                WriteBufferSize = m_paras.WriteBufferSize ?? 2048,
                ReadTimeout = m_paras.ReadTimeout ?? 1000
            };
        }

        /// <summary>
        /// Requires an earlier Open, since the SerialPort object is created in OpenPort.
        /// </summary>
        public void SetSignal(SignalType type, bool value)
        {
            switch (type)
            {
                case SignalType.Dtr:
                    m_port.DtrEnable = value;
                    break;
                case SignalType.Rts:
                    m_port.RtsEnable = value;
                    break;
                default:
                    throw new Exception("cannot set this type of signal");
            }
        }
    }

    /// <summary>
    /// TCP客户端连接, 可先绑定本地地址
    /// </summary>
    public class TcpClientConnect : QueuedConnect
    {
        private readonly TCPClientParas m_paras;
        private TcpClient m_client;
        private NetworkStream m_stream;

        public TcpClientConnect(TCPClientParas paras)
        {
            m_paras = paras;
        }

        protected override void OpenPort()
        {
            // LocalHostName must be an IP literal because it goes through IPAddress.Parse; a
            // LocalPort of 0 lets the system choose.
            m_client = m_paras.IsSpecifiedLocal
                ? new TcpClient(new IPEndPoint(IPAddress.Parse(m_paras.LocalHostName), m_paras.LocalPort))
                : new TcpClient();
            // Blocks until connected or throws; HostName may be a name or an address.
            m_client.Connect(m_paras.HostName, m_paras.Port);
            m_stream = m_client.GetStream();
        }

        protected override void ClosePort()
        {
            // Closing the client makes a Read pending in the reader thread fail, and ReadLoop
            // catches that.
            m_client.Close();
        }

        protected override int ReadPort(byte[] data)
        {
            int n = m_stream.Read(data, 0, data.Length);
            // Read returns 0 only when the peer has closed; -1 tells ReadLoop to stop.
            return n == 0 ? -1 : n;
        }

        protected override void WritePort(byte[] data, int offset, int cnt)
        {
            m_stream.Write(data, offset, cnt);
        }

        public override object GetParas()
        {
            return m_paras;
        }
    }
}
