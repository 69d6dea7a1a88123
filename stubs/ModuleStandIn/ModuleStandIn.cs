// Stand-in: the module (device) at the other end of the program's serial port or TCP connection. It sits on
// one end of a socat pty pair (or listens on 127.0.0.1), cuts the received bytes into frames with the
// project's frame classes, lets the chosen ModuleProtocol answer them from the DeviceState and writes the
// answers back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Calrebex.Model;
using Calrebex.Util;

namespace Calrebex.Stubs
{
    public sealed class ModuleStandIn : IDisposable
    {
        private readonly List<Thread> threads = new List<Thread>();
        private readonly List<IDisposable> opened = new List<IDisposable>();
        private readonly string statePath;
        private volatile bool stopping;
        private TcpListener listener;

        public ModuleStandIn(ModuleProtocol protocol, DeviceState state, string statePath = null)
        {
            Protocol = protocol;
            State = state;
            this.statePath = statePath;
        }

        public ModuleProtocol Protocol { get; }
        public DeviceState State { get; }
        /// <summary>收发记录 (null 时不记)</summary>
        public TextWriter Log { get; set; }

        /// <summary>
        /// 打开 pty 的一端 (或任何字符设备) 并在后台线程上应答; 对端关闭时线程结束
        /// </summary>
        public void StartSerial(string path)
        {
            var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Run(stream, "serial " + path);
        }

        /// <summary>
        /// 在 127.0.0.1:port 上监听 (0 = 任选), 返回端口; 每个连接一个应答线程
        /// </summary>
        public int StartTcp(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var accept = new Thread(() =>
            {
                try
                {
                    while (!stopping)
                    {
                        var client = listener.AcceptTcpClient();
                        Run(client.GetStream(), "tcp " + client.Client.RemoteEndPoint);
                    }
                }
                catch (Exception) when (stopping) { }
                catch (SocketException) { }
            }) { IsBackground = true, Name = "standin-accept" };
            lock (threads) threads.Add(accept);
            accept.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// 所有应答线程结束 (串口: 对端关闭后)
        /// </summary>
        public bool Wait(int milliseconds = Timeout.Infinite)
        {
            Thread[] all;
            lock (threads) all = threads.ToArray();
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            foreach (var t in all)
            {
                if (milliseconds == Timeout.Infinite) t.Join();
                else if (!t.Join(TimeSpan.FromMilliseconds(Math.Max(0, (until - DateTime.UtcNow).TotalMilliseconds)))) return false;
            }
            return true;
        }

        public void Stop()
        {
            stopping = true;
            listener?.Stop();
            lock (threads) opened.ForEach(o => { try { o.Dispose(); } catch (Exception) { } });
            Wait(2000);
        }

        public void Dispose() => Stop();

        private void Run(Stream stream, string name)
        {
            var thread = new Thread(() => Serve(stream, name)) { IsBackground = true, Name = "standin " + name };
            lock (threads)
            {
                opened.Add(stream);
                threads.Add(thread);
            }
            thread.Start();
        }

        private void Serve(Stream stream, string name)
        {
            Log?.WriteLine($"[{name}] open");
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                int n;
                while (!stopping && (n = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.AddRange(chunk.Take(n));
                    foreach (var reply in Take(buffer))
                    {
                        stream.Write(reply, 0, reply.Length);
                        stream.Flush();
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
                // 对端关闭 (socat 结束, 连接断开) 或 Stop
            }
            Log?.WriteLine($"[{name}] closed");
        }

        /// <summary>
        /// 从缓冲区取出完整的帧并答复; 不完整的帧留在缓冲区, 帧前的杂字节丢掉
        /// </summary>
        private IEnumerable<byte[]> Take(List<byte> buffer)
        {
            var replies = new List<byte[]>();
            var pattern = new BasicFrame { Header = Protocol.Header };
            while (buffer.Count > 0)
            {
                var result = CommunicationHelper.ExtractFrame(buffer.ToArray(), pattern, out BasicFrame frame, out byte[] skipped);
                if (skipped != null && skipped.Length > 0)
                {
                    Log?.WriteLine("skip " + skipped.ConvertByteToHexString(-1, " "));
                    buffer.RemoveRange(0, Math.Min(skipped.Length, buffer.Count));
                }
                if (frame == null || (result & ExtractResult.Over) == 0)
                {
                    // 帧未收完: 等后面的字节; 过长的残帧丢掉
                    if (buffer.Count > 65536) buffer.Clear();
                    break;
                }
                var bytes = frame.ConvertFrameToBytes().ToArray();
                buffer.RemoveRange(0, Math.Min(bytes.Length, buffer.Count));
                Log?.WriteLine("recv " + bytes.ConvertByteToHexString(-1, " "));
                List<BasicFrame> answers;
                lock (State)
                {
                    answers = Protocol.Answer(frame, State)?.ToList() ?? new List<BasicFrame>();
                    State.Save(statePath);
                }
                foreach (var answer in answers)
                {
                    var data = answer.ConvertFrameToBytes().ToArray();
                    Log?.WriteLine("send " + data.ConvertByteToHexString(-1, " "));
                    replies.Add(data);
                }
            }
            return replies;
        }
    }
}
