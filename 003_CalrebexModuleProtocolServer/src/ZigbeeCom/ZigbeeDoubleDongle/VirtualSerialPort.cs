/*
 * Lets several devices reached through one physical serial port each appear as a separate port.
 * SerialPortRef owns the shared SerialPort and collects its bytes. It extracts frames, parses each
 * frame's data as JSON and routes the hex payload by lowercased device ID to a registered handler;
 * for one fixed payload it hands the device ID to the first waiting distributor instead.
 * VirtualSerialPort feeds routed bytes into its own queue, a polling task raises
 * DataAvailableNotifyEvent while bytes wait, and Read drains the queue; Write wraps bytes in a
 * framed JSON request. Open and Close count references, so the physical port opens once and closes
 * with its last user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using Calrebex.Util;
using Newtonsoft.Json;
using System.Diagnostics;
using Calrebex.Model;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Calrebex.Module.ProtocolServer.ZigbeeCom.ZigbeeDoubleDongle
{
    /// <summary>
    /// Owns one SerialPort shared by every VirtualSerialPort on the same port name.
    /// VirtualSerialPort.Open and Close change RefCount under a lock on this object.
    /// </summary>
    public class SerialPortRef
    {
        /// <summary>
        /// Accumulates raw bytes across DataReceived events, so a frame split over several reads
        /// can be completed later; consumed bytes are removed from the front.
        /// </summary>
        private readonly List<byte> m_buffer;
        /// <summary>
        /// Maps lowercased device IDs to the handler that receives that device's decoded payload
        /// bytes.
        /// </summary>
        private readonly Dictionary<string, Action<byte[]>> m_dispatcher;
        /// <summary>
        /// Handlers waiting for the fixed payload checked in DataReceived, keyed by owner object;
        /// only the entry enumerated first is called.
        /// </summary>
        private readonly Dictionary<object, Action<string>> m_distributor;

        public SerialPort SerialPort { get; set; }
        public int RefCount { get; set; }

        public SerialPortRef()
        {
            m_buffer = new List<byte>();
            m_dispatcher = new Dictionary<string, Action<byte[]>>();
            m_distributor = new Dictionary<object, Action<string>>();

            SerialPort = new SerialPort();
            RefCount = 0;

            //注册信号
            SerialPort.DataReceived += (s, e) =>
            {
                // Reads just the bytes available at this moment; later arrivals raise another
                // event and join the buffer.
                var len = SerialPort.BytesToRead;
                var data = new byte[len];
                SerialPort.Read(data, 0, len);

                Console.WriteLine($@"###################   [{GetHashCode()}] [DataReceived Start] [Length {len}]{DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");

                m_buffer.AddRange(data);

                // Template handed to ExtractFrame, with header 0x55 0xAA, a zero version byte and
                // command byte 0x18.
                var filter = new BasicFrame
                {
                    Header = new byte[] { 0x55, 0xAA },
                    Version = new byte[1],
                    CMD = new byte[1] { 0x18 }
                };

                ExtractResult op;
                BasicFrame of;
                byte[] af;
                // Loops so that several complete frames sitting in the buffer are all handled
                // within one event.
                while (true)
                {
                    op = CommunicationHelper.ExtractFrame(m_buffer.ToArray(), filter, out of, out af);

                    // On an error result, the rejected bytes returned in af are dropped from the
                    // front of the buffer, and the same result is then checked for its completion
                    // flags.
                    if ((op & ExtractResult.Error) > 0)
                    {
                        Console.WriteLine($@"###################   [{GetHashCode()}] [Error Data] [{af.ConvertByteToHexString()}]{DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");

                        m_buffer.RemoveRange(0, af.Count());
                    }

                    // A result with ExceptOver set, or without Over set, ends the loop and keeps
                    // the remaining bytes for the next event.
                    if ((op & ExtractResult.ExceptOver) > 0) break;
                    if ((op & ExtractResult.Over) <= 0) break;

                    // Removes the extracted frame by converting it back to bytes to learn its
                    // length, then parses its data as JSON into a DeviceId and a hex PayLoad.
                    m_buffer.RemoveRange(0, of.ConvertFrameToBytes().Count());
                    var devicePassThroughMsg = JsonConvert.DeserializeObject<SubDevicePassthroughRsp_ZigBee>(of.Data.ConvertByteToString());

                    Console.WriteLine($@"###################   [{GetHashCode()}] [Dispatcher Data] [DeviceId {devicePassThroughMsg.DeviceId}] [PayLoad {devicePassThroughMsg.PayLoad}]{DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");


                    //派发配对成功消息
                    lock (m_distributor)
                    {
                        // When the payload equals this fixed string and a distributor waits, the
                        // device ID goes to that distributor instead of any dispatcher, and
                        // continue moves on to the next frame.
                        if (devicePassThroughMsg.PayLoad == "55aa001a000019" && m_distributor.Count > 0)
                        {
                            m_distributor.First().Value(devicePassThroughMsg.DeviceId);
                            continue;
                        }
                    }

                    lock (m_dispatcher)
                    {
                        // A frame from an unregistered device ID ends the loop, so any further
                        // complete frames stay in the buffer until the next DataReceived event.
                        if (!m_dispatcher.ContainsKey(devicePassThroughMsg.DeviceId.ToLower())) break;

                        // The lookup uses the lowercased ID, matching how VirtualSerialPort
                        // registers, and the hex payload is turned back into bytes before the
                        // handler sees it.
                        m_dispatcher[devicePassThroughMsg.DeviceId.ToLower()]?.Invoke(devicePassThroughMsg.PayLoad.ConvertHexStringToByte());
                    }
                }
            };
        }
        //注册
        public void RegisterDistributor(object obj, Action<string> dataHandler)
        {
            lock (m_distributor)
            {
                // A second registration for the same owner is ignored, and the first handler is
                // kept.
                if (!m_distributor.ContainsKey(obj))
                {
                    m_distributor.Add(obj, dataHandler);
                }
            }
        }

        public void UnregisterDistributor(object obj)
        {
            lock (m_distributor)
            {
                if (m_distributor.ContainsKey(obj))
                {
                    m_distributor.Remove(obj);
                }
            }
        }

        public void RegisterDispatcher(string credential, Action<byte[]> dataHandler)
        {
            lock (m_dispatcher)
            {
                // A duplicate credential keeps the existing handler, so a second virtual port with
                // the same device ID gets no data until the first one unregisters.
                if (!m_dispatcher.ContainsKey(credential))
                {
                    m_dispatcher.Add(credential, dataHandler);
                }
            }
        }

        public void UnregisterDispatcher(string credential)
        {
            lock (m_dispatcher)
            {
                if (m_dispatcher.ContainsKey(credential))
                {
                    m_dispatcher.Remove(credential);
                }
            }
        }
    }

    /// <summary>
    /// Presents one device on the shared port as its own port: routed payload bytes queue in
    /// m_buffer, a background task reports how many are waiting, Read drains them, and Write frames
    /// outgoing bytes addressed to m_deviceID.
    /// </summary>
    public class VirtualSerialPort : IConnect, IComPortSignal
    {
        /// <summary>
        /// Lowercased device ID, used both as the dispatcher key and as the destination in Write.
        /// It is set by the two-argument constructor or by WaitDevice, and cleared by RemoveDevice.
        /// </summary>
        private string m_deviceID;
        private readonly ComPortParas m_paras;
        private readonly SerialPortRef m_serialPortRef;
        private Task m_consumer;

        public Action<int> DataAvailableNotifyEvent { get; set; }

        bool m_listening = false;//是否没有执行完invoke相关操作
        bool m_closing = false;//是否正在closing串口，执行Application.DoEvents，并阻止再次invoke

        private readonly Queue<byte> m_buffer = new Queue<byte>();
        private readonly Mutex m_bufferMutex = new Mutex();
        /// <summary>
        /// Mirrors m_buffer's length and is updated under m_bufferMutex, so the polling task can
        /// check for data by reading a single int.
        /// </summary>
        private int m_bufferCount = 0;
        /// <summary>
        /// Open replaces this each time, since a cancelled source cannot be reused; Close cancels
        /// it to stop the polling task.
        /// </summary>
        private CancellationTokenSource m_tokenSource = new CancellationTokenSource();
        public bool IsOpen { get; set; } = false;
        public string PortName { get; set; }

        /// <summary>
        /// Registry keyed by port name and guarded by a lock on itself; an entry is removed when
        /// its last virtual port closes.
        /// </summary>
        private static readonly Dictionary<string, SerialPortRef> SERIALPORTREFS = new Dictionary<string, SerialPortRef>();

        /// <summary>
        /// Reuses the SerialPortRef registered for this port name or creates one; no device is
        /// bound, so data reaches this instance only after WaitDevice supplies an ID.
        /// </summary>
        public VirtualSerialPort(ComPortParas paras)
        {
            m_paras = paras;
            PortName = paras.PortName;

            lock (SERIALPORTREFS)
            {
                if (SERIALPORTREFS.ContainsKey(PortName))
                {
                    m_serialPortRef = SERIALPORTREFS[PortName];
                }
                else
                {
                    m_serialPortRef = new SerialPortRef();
                    SERIALPORTREFS.Add(PortName, m_serialPortRef);
                }
            }
        }

        public VirtualSerialPort(string deviceID, ComPortParas paras)
        {
            m_paras = paras;
            PortName = paras.PortName;

            lock (SERIALPORTREFS)
            {
                if (SERIALPORTREFS.ContainsKey(PortName))
                {
                    m_serialPortRef = SERIALPORTREFS[PortName];
                }
                else
                {
                    m_serialPortRef = new SerialPortRef();
                    SERIALPORTREFS.Add(PortName, m_serialPortRef);
                }
                // The ID is lowercased to match the lookup in SerialPortRef, then DataReceived is
                // registered as its handler.
                m_deviceID = deviceID.ToLower();
                m_serialPortRef.RegisterDispatcher(m_deviceID, DataReceived);
            }
        }

        /// <summary>
        /// Registers a one-shot distributor. When the fixed payload arrives, it binds the reported
        /// device ID and registers for that device's data. It then replies with a frame carrying
        /// {"isSuccess":true}, unregisters itself and starts callBack.
        /// </summary>
        public void WaitDevice(Action callBack)
        {
            m_serialPortRef.RegisterDistributor(this, (deviceID =>
            {
                m_deviceID = deviceID.ToLower();
                m_serialPortRef.RegisterDispatcher(m_deviceID, DataReceived);

                var isSuccess = true;
                var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { isSuccess }));
                var frame = new BasicFrame
                {
                    Header = new byte[] { 0x55, 0xAA },
                    Version = new byte[1],
                    CMD = new byte[1] { 0x1A },
                    DataLength = data == null ? new byte[2] : CommunicationHelper.CalculateLength(data.Length),
                    Data = data
                };

                // The reply goes through Write, which sends nothing unless this instance is open.
                Write(frame.ConvertFrameToBytes().ToArray());
                m_serialPortRef.UnregisterDistributor(this);
                // BeginInvoke runs the callback asynchronously, so the receive loop that called
                // this handler does not wait on it.
                callBack?.BeginInvoke(null, null);
            }));
        }

        /// <summary>
        /// After this, Write sends frames with an empty device ID until WaitDevice binds a new one.
        /// </summary>
        public void RemoveDevice()
        {
            m_serialPortRef.UnregisterDispatcher(m_deviceID ?? "");
            m_deviceID = "";
        }

        /// <summary>
        /// Runs on the serial event thread through the dispatcher; the bytes and the count change
        /// together under the mutex, so Read never sees them out of step.
        /// </summary>
        public void DataReceived(byte[] data)
        {
            m_bufferMutex.WaitOne();

            foreach (var item in data)
            {
                m_buffer.Enqueue(item);
            }

            m_bufferCount += data.Length;

            Console.WriteLine($@"###################   [{GetHashCode()}] [Add {data.ConvertByteToHexString()} {DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");
            m_bufferMutex.ReleaseMutex();
        }

        /// <summary>
        /// Until cancellation, the task calls DataAvailableNotifyEvent with the current count
        /// whenever bytes are queued, and sleeps 5 ms otherwise; if the handler does not call Read,
        /// it fires again with the same count.
        /// </summary>
        private void ListenData()
        {
            // The token is also passed to the Task constructor, so a token cancelled before Start
            // leaves the task cancelled without running.
            m_consumer = new Task(() =>
            {
                if (m_closing) return;
                m_listening = true;  //设置标记，说明已经开始处理数据，一会儿要使用系统UI的。

                try
                {
                    while (!m_tokenSource.Token.IsCancellationRequested)
                    {
                        if(m_bufferCount > 0)
                        {
                            Console.WriteLine($@"###################   [{GetHashCode()}] [DataAvailable Start {m_bufferCount} {DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");
                            DataAvailableNotifyEvent?.Invoke(m_bufferCount);
                            Console.WriteLine($@"###################   [{GetHashCode()}] [DataAvailable End {m_bufferCount} {DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");
                        }
                        else
                        {
                            Thread.Sleep(5);
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("PTP [DataReceived]引发异常" + ex.Message + "/r/n" + ex.StackTrace + "/r/n" + ex);
                    throw ex;
                }
                finally
                {
                    m_listening = false;//我用完了，ui可以关闭串口了。 
                    Console.WriteLine($@"###################   [{GetHashCode()}] [DataReceived End] {DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");
                }
            }, m_tokenSource.Token);

            m_consumer.Start();
        }

        public bool Open()
        {
            // Missing parameters throw; an instance that is already open returns true without
            // taking a second reference.
            if (m_paras == null) throw new Exception("null serialport paras"); if (IsOpen) return true;
            try
            {
                lock (m_serialPortRef)
                {
                    var port = m_serialPortRef.SerialPort;

                    // Only the first virtual port to open configures and opens the physical port,
                    // and later ones share those settings whatever their own ComPortParas say.
                    // Defaults are 38400 baud, 8 data bits, no parity and one stop bit.
                    if (m_serialPortRef.RefCount == 0)
                    {
                        port.PortName = m_paras.PortName;
                        port.BaudRate = m_paras.BaudRate ?? 38400;
                        port.DataBits = m_paras.DataBits ?? 8;
                        port.Parity = m_paras.Parity ?? Parity.None;
                        port.StopBits = m_paras.StopBits ?? StopBits.One;
                        // A threshold of 1 raises DataReceived whenever at least one byte arrives.
                        port.ReceivedBytesThreshold = 1;
                        port.ReadBufferSize = m_paras.ReadBufferSize ?? 4096;
                        port.WriteBufferSize = m_paras.WriteBufferSize ?? 2048;
                        port.ReadTimeout = m_paras.ReadTimeout ?? 1000;

                        port.Open();
                    }

                    //注册信号
                    port.PinChanged += OnPinChanged;

                    IsOpen = true;
                    m_serialPortRef.RefCount++;
                }


                m_closing = false;
                // A fresh token source lets the port be reopened after Close has cancelled the
                // previous one.
                m_tokenSource = new CancellationTokenSource();
                ListenData();
            }
            catch
            {
                // Any failure undoes the open through Close and rethrows; Close releases resources
                // only once IsOpen has been set.
                Close();
                throw;
            }

            return true;
        }

        public bool Close()
        {
            try
            {
                if (IsOpen)
                {
                    IsOpen = false;

                    // Cancelling and then waiting blocks until the polling task has left its loop,
                    // before any handler is unregistered.
                    m_tokenSource.Cancel();
                    m_consumer.Wait();
                    // 检测是否正在接收数据
                    m_closing = true; //串口，不能再invoke了
                    while (m_listening)
                    {
                        Application.DoEvents();
                    }

                    // 注销
                    if (!string.IsNullOrEmpty(m_deviceID))
                    {
                        m_serialPortRef.UnregisterDispatcher(m_deviceID);
                    }
                    // Removing both registrations stops the shared port from routing to this
                    // instance; an absent entry is ignored.
                    m_serialPortRef.UnregisterDistributor(this);

                    lock (m_serialPortRef)
                    {
                        m_serialPortRef.RefCount--;
                        m_serialPortRef.SerialPort.PinChanged -= OnPinChanged;

                        // The last virtual port to close also closes the physical port and drops
                        // the registry entry, so a later constructor builds a new SerialPortRef.
                        if (m_serialPortRef.RefCount == 0)
                        {
                            // 关闭端口
                            m_serialPortRef.SerialPort.Close();

                            lock (SERIALPORTREFS)
                            {
                                SERIALPORTREFS.Remove(m_paras.PortName);
                            }
                        }
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // m_closing stays true after Close; Open resets it before starting a new polling
                // task.
                m_closing = true;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 when closed or on any exception; otherwise it returns cnt, the payload byte
        /// count, not the larger framed length.
        /// </summary>
        public int Write(byte[] data, int offset = 0, int cnt = -1)
        {
            if (!IsOpen) return 0;

            // A cnt of -1 means everything after offset: for a 10-byte array with offset 4, six
            // bytes are sent.
            cnt = cnt == -1 ? data.Length - offset : cnt;

            try
            {
                Console.WriteLine($@"###################   [{GetHashCode()}] [Wite {data.ConvertByteToHexString()}] {DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");

                // The selected bytes become a hex string, and DataLength holds that string's
                // character count rather than the byte count.
                var rawString = data.Skip(offset).Take(cnt).ToArray().ConvertByteToHexString(cnt, "");
                var request = new SubDevicePassthroughReq_ZigBee
                {
                    DeviceId = m_deviceID,
                    DataLength = Convert.ToUInt32(rawString.Length),
                    PayLoad = rawString
                };
                // NullValueHandling.Ignore drops null properties, so a null m_deviceID leaves
                // DeviceId out of the JSON entirely.
                var rd = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                }));

                var frame = new BasicFrame
                {
                    Header = new byte[] { 0x55, 0xAA },
                    Version = new byte[1],
                    CMD = new byte[1] { 0x18 },
                    DataLength = rd == null ? new byte[2] : CommunicationHelper.CalculateLength(rd.Length),
                    Data = rd
                };

                var _data = frame.ConvertFrameToBytes().ToArray();

                Console.WriteLine($@"###################   [{GetHashCode()}] [0x18Wite {_data.ConvertByteToHexString()}] {DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");

                // The whole frame is sent from its start with its full length; the offset only
                // selects the payload bytes taken from the caller's array.
                m_serialPortRef.SerialPort.Write(_data, 0, _data.Length);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[Write Exception] " + ex.Message + "/r/n" + ex.StackTrace);
                return 0;
            }

            return cnt;
        }

        public int Read(byte[] data, int offset = 0, int cnt = -1)
        {
            // The mutex is held for the whole read, so DataReceived cannot enqueue between the
            // dequeues and the count update.
            m_bufferMutex.WaitOne();
            try
            {
                Console.WriteLine($@"###################   [{GetHashCode()}] [Read Start {cnt} {DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");

                if (!IsOpen) return 0;

                // With cnt -1 this reads the smaller of the caller's space after the offset and the
                // queued byte count; an explicit cnt above the queued count makes Dequeue throw.
                if (cnt == -1) cnt = data.Length - offset < m_buffer.Count ? data.Length - offset : m_bufferCount;
                for (var i = 0; i < cnt; i++)
                {
                    data[offset + i] = m_buffer.Dequeue();
                }
                // Keeps m_bufferCount equal to the queue length after cnt bytes are taken.
                m_bufferCount -= cnt;

                Console.WriteLine($@"###################   [{GetHashCode()}] [Read End {cnt} {DateTime.Now:yyyy-MM-dd hh:mm:ss fff}");
                // The mutex is released on every path, including the closed check.
                return cnt;
            }
            catch (Exception ex)
            {
                // Any exception during the copy is logged and reported as zero bytes read.
                Debug.WriteLine("PTP [Read]引发异常" + ex.Message + "/r/n" + ex.StackTrace);
                return 0;
            }
            finally
            {
                m_bufferMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reports the shared port's current settings, which can differ from this instance's own
        /// parameters if another virtual port opened the port first.
        /// </summary>
        public object GetParas()
        {
            var port = m_serialPortRef.SerialPort;
            return new ComPortParas
            {
                PortName = port.PortName,
                BaudRate = port.BaudRate,
                DataBits = port.DataBits,
                Parity = port.Parity,
                StopBits = port.StopBits,
                ReadBufferSize = port.ReadBufferSize,
                WriteBufferSize = port.WriteBufferSize,
                ReadTimeout = port.ReadTimeout
            };
        }

        public void SetParas(object paras)
        {
            if (paras is ComPortParas pa)
            {
                var port = m_serialPortRef.SerialPort;
                // Only non-null fields change the port, and the read buffer size only while it is
                // closed; these settings apply to the shared physical port, so they affect every
                // virtual port on the same port name.
                if (pa.BaudRate != null) port.BaudRate = pa.BaudRate ?? 38400;
                if (pa.DataBits != null) port.DataBits = pa.DataBits ?? 8;
                if (pa.Parity != null) port.Parity = pa.Parity ?? Parity.None;
                if (pa.StopBits != null) port.StopBits = pa.StopBits ?? StopBits.One;
                if (pa.ReadBufferSize != null && !port.IsOpen) port.ReadBufferSize = pa.ReadBufferSize ?? 4096;
                if (pa.WriteBufferSize != null) port.WriteBufferSize = pa.WriteBufferSize ?? 2048;
                if (pa.ReadTimeout != null) port.ReadTimeout = pa.ReadTimeout ?? 1000;
            }
            else
            {
                // Any argument that is not a ComPortParas is rejected.
                throw new Exception("参数设置失败");
            }
        }

        public void ClearBuffer()
        {
            // Clears only the driver's receive buffer of the shared port; bytes already held in
            // SerialPortRef's buffer or this instance's queue remain.
            m_serialPortRef.SerialPort.DiscardInBuffer();
        }

        /// <summary>
        /// Cd, Cts and Dsr report input line states, while Dtr and Rts return the port's own output
        /// settings; any other value throws.
        /// </summary>
        public bool GetSignal(SignalType type)
        {
            var port = m_serialPortRef.SerialPort;
            switch (type)
            {
                case SignalType.Cd:
                    return port.CDHolding;
                case SignalType.Cts:
                    return port.CtsHolding;
                case SignalType.Dsr:
                    return port.DsrHolding;
                case SignalType.Dtr:
                    return port.DtrEnable;
                case SignalType.Rts:
                    return port.RtsEnable;
                default:
                    throw new Exception("cannot find this type of signal");
            }
        }

        /// <summary>
        /// Only the Dtr and Rts output lines can be set, and the change applies to the shared port,
        /// so it affects every virtual port on it.
        /// </summary>
        public void SetSignal(SignalType type, bool value)
        {
            var port = m_serialPortRef.SerialPort;
            switch (type)
            {
                case SignalType.Dtr:
                    port.DtrEnable = value;
                    break;
                case SignalType.Rts:
                    port.RtsEnable = value;
                    break;
                default:
                    throw new Exception("cannot set this type of signal");
            }
        }

        /// <summary>
        /// Translates CTS and DSR changes into SerialSignalChangedEventArgs raised with this
        /// instance as sender; other pin changes are ignored.
        /// </summary>
        private void OnPinChanged(object sender, SerialPinChangedEventArgs args)
        {
            switch (args.EventType)
            {
                case SerialPinChange.CtsChanged:
                    m_pinChanged?.Invoke(this, new SerialSignalChangedEventArgs { EventType = SerialSignalChange.CtsChanged });
                    break;
                case SerialPinChange.DsrChanged:
                    m_pinChanged?.Invoke(this, new SerialSignalChangedEventArgs { EventType = SerialSignalChange.DsrChanged });
                    break;
            }
        }
        /// <summary>
        /// Handlers added here stay attached across Close and Open; Close removes only the
        /// port-level PinChanged hookup.
        /// </summary>
        private event SerialSignalChangedEventHandler m_pinChanged;
        public void RegisterSerialPinChangedEventHandler(SerialSignalChangedEventHandler handler)
        {
            m_pinChanged += handler;
        }

        public void RemoveSerialPinChangedEventHandler(SerialSignalChangedEventHandler handler)
        {
            m_pinChanged -= handler;
        }

        public bool ReConnect()
        {
            // Reconnecting is not supported, and every call throws.
            throw new NotSupportedException();
        }
    }
}
