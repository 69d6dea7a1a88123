/*
 * Builds request frames in three layouts (a basic frame, an extended frame with protocol type and
 * sub-command, and a Modbus-style frame with unit id and start address), sends them through
 * FrameHandler and turns the reply payloads back into typed values. Each SendData overload first
 * turns the request into a payload: a byte becomes a one-byte array, a byte[] is passed on as is,
 * and anything else is serialized to UTF-8 JSON with null properties dropped. It then builds the
 * request frame and a data-less companion frame with the same identifying fields. It calls
 * SendWaitFrame to wait for one reply, or SendWaitMultiFrame with a callback that runs once per
 * received frame. Reply bytes are copied when TRsp is byte[] and read as JSON otherwise, while the
 * overridable Header, Version and ProtocolType properties supply the fixed bytes of every frame.
 */
using System;
using System.Net.Sockets;
using Calrebex.Model;
using Newtonsoft.Json;
using Calrebex.Util;
using System.Text;
namespace Calrebex.Module.ProtocolServer
{
    /// <summary>
    /// Abstract base that adds typed request and reply helpers on top of CommunicationServer; the
    /// overloads differ in frame layout and in whether a single reply or a sequence of replies is
    /// awaited, while payload encoding and reply decoding follow the same pattern in each.
    /// </summary>
    public abstract class ComServerBase : CommunicationServer
    {
        /// <summary>
        /// 入参为对象的发送2RTU类型
        /// </summary>
        /// <typeparam name="TReq">入参类型</typeparam>
        /// <typeparam name="TRsp">出参类型</typeparam>
        /// <param name="cmd">指令</param>
        /// <param name="req">入参</param>
        /// <param name="rsp">出参</param>
        /// <param name="sendRetryTimes">发送失败重试次数</param>
        /// <param name="receiveRetryTimes">接收失败重试次数</param>
        /// <param name="receiveRetryInterval">接收间隔</param>
        /// <returns></returns>
        public virtual bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes,
                                    int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                // Assigned first because an out parameter must be set before any return; when the
                // exchange fails, rsp stays at default(TRsp).
                rsp = default(TRsp);

                // dynamic lets one variable hold either a byte[] built here or the generic req,
                // whose static type is only TReq; data.Length and the assignment to the frame's
                // Data are then resolved at run time.
                dynamic data = null;
                if (typeof(TReq) == typeof(byte))
                {
#pragma warning disable RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                    // Generic code cannot cast TReq straight to byte, so req is boxed to object
                    // and unboxed; a request of 0x07 becomes the one-byte payload {0x07}.
                    data = new byte[1] { (byte)(object)req };
#pragma warning restore RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    // On this branch TReq is byte[], so the request array itself becomes the
                    // payload.
                    data = req;
                }
                else
                {
                    dynamic dyReq = req;
                    // A null request means no payload. Otherwise an object with A = 1 and B = null
                    // serializes to {"A":1}, which is seven UTF-8 bytes, because
                    // NullValueHandling.Ignore drops B.
                    data = dyReq == null ? null : System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dyReq, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }

                // DataLength is always two bytes. With no payload it is two zero bytes; otherwise
                // it is the payload length written by CommunicationHelper.CalculateLength at width
                // 2, so the seven-byte example gives a length of 7.
                var frame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    DataLength = data == null?new byte[2]: CommunicationHelper.CalculateLength(data.Length, 2),
                    Data = data
                };

                BasicFrame frameResp;
                // The companion frame repeats header, version and command but has no length or
                // data; it goes to FrameHandler with the request, so any change to the request's
                // identifying fields must be made here as well.
                var auxFrame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd }
                };

                // Success needs both a true result and a non-null reply frame; otherwise false is
                // returned and rsp keeps its default.
                if (FrameHandler.SendWaitFrame(frame, auxFrame, out frameResp, sendRetryTimes,
                                         receiveRetryTimes, receiveRetryInterval)&&frameResp!=null)
                {

                    // A reply that has no data still counts as success here: rsp stays
                    // default(TRsp) and true is returned.
                    if (frameResp.Data == null)
                    {
                        rsp = default(TRsp);
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        // Clone gives the caller its own copy of the reply bytes; it returns
                        // object, which casts to TRsp because TRsp is byte[] on this branch.
                        rsp = (TRsp)frameResp.Data.Clone();
                    }
                    else
                    {
                        // Any other TRsp is read from the reply as UTF-8 JSON; text that cannot be
                        // parsed makes JsonConvert throw, and the catch block rethrows it
                        // unchanged.
                        rsp = JsonConvert.DeserializeObject<TRsp>(System.Text.Encoding.UTF8.GetString(frameResp.Data));
                    }
                    // Unlike the subCmd and Modbus overloads, this one reports success without
                    // checking rsp for null.
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 入参,出参为对象的发送2RTU类型
        /// </summary>
        /// <typeparam name="TReq">入参类型</typeparam>
        /// <typeparam name="TRsp">出参类型</typeparam>
        /// <param name="cmd">指令</param>
        /// <param name="req">入参</param>
        /// <param name="handler">出参</param>
        /// <param name="sendRetryTimes">发送失败重试次数</param>
        /// <param name="receiveRetryTimes">接收失败重试次数</param>
        /// <param name="receiveRetryInterval">接收间隔</param>
        /// <returns></returns>
        public virtual bool SendData<TReq, TRsp>(byte cmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes,
                                int receiveRetryTimes, int receiveRetryInterval) 
        {
            try
            {
                // Payload encoding is the same three-way rule as in the single-reply overload
                // above.
                dynamic data = null;
                if (typeof(TReq) == typeof(byte))
                {
#pragma warning disable RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                    data = new byte[1] { (byte)(object)req };
#pragma warning restore RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    data = req;
                }
                else
                {
                    dynamic dyReq = req;
                    data = dyReq == null ? null : System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dyReq, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }
                // Same frame layout and length rule as the single-reply basic overload: two zero
                // length bytes when there is no payload.
                var frame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    DataLength =  data == null?new byte[2]: CommunicationHelper.CalculateLength(data.Length, 2),
                    Data = data
                };
                var auxFrame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd }
                };

                // SendWaitMultiFrame invokes the lambda for each frame it receives and gets back a
                // ReceiveControl; its bool result becomes this method's result.
                return FrameHandler.SendWaitMultiFrame(frame, auxFrame, frame_receive =>
                {
                    // A null frame yields Err without calling the handler.
                    if (frame_receive == null) return ReceiveControl.Err;

                    // With no handler there is nothing to pass replies to, so the first received
                    // frame yields Stop.
                    if (handler == null) return ReceiveControl.Stop;
                    // dyRsp is dynamic so that one variable can hold a copied byte[], a
                    // deserialized TRsp or null; the conversion to TRsp happens when handler is
                    // invoked.
                    dynamic dyRsp = null;
                    if (frame_receive.Data == null)
                    {
                        dyRsp = null;
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        dyRsp = frame_receive.Data.Clone();
                    }
                    else
                    {
                        dyRsp = JsonConvert.DeserializeObject<TRsp>(System.Text.Encoding.UTF8.GetString(frame_receive.Data));
                    }
                    // The handler's ReceiveControl is passed straight back to SendWaitMultiFrame.
                    return handler(dyRsp);
                }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 入参为对象的发送2RTU类型
        /// </summary>
        /// <typeparam name="TReq">入参类型</typeparam>
        /// <typeparam name="TRsp">出参类型</typeparam>
        /// <param name="cmd">指令</param>
        /// <param name="req">入参</param>
        /// <param name="rsp">出参</param>
        /// <param name="sendRetryTimes">发送失败重试次数</param>
        /// <param name="receiveRetryTimes">接收失败重试次数</param>
        /// <param name="receiveRetryInterval">接收间隔</param>
        /// <returns></returns>
        public bool SendData<TReq, TRsp>(byte cmd,byte[] subCmd,TReq req, out TRsp rsp, int sendRetryTimes,
                                    int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                rsp = default(TRsp);
                // data is typed byte[] in this overload, so the byte[] branch below uses 'as'
                // instead of a dynamic assignment.
                byte[] data=null;
                if (typeof(TReq) == typeof(byte))
                {
#pragma warning disable RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                    data = new byte[1] { (byte)(object)req };
#pragma warning restore RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    data = req as byte[];
                }
                else
                {
                    dynamic dyReq = req;
                    data = dyReq == null ? null : System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dyReq, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }

                // BasicFrameEx adds ProtocolType and SubCMD, and its length counts 3 bytes beyond
                // the payload. With no payload the literal {0, 3} gives that 3 with the high byte
                // first; a 10-byte payload gives CalculateLength(13, 2).
                var frame = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    DataLength = data == null ? new byte[2] { 0, 3 } : CommunicationHelper.CalculateLength(data.Length + 3, 2),
                    ProtocolType = ProtocolType,
                    SubCMD = subCmd,
                    Data = data
                };

                BasicFrameEx frameResp;
                // The companion frame repeats all four identifying fields of the request (header,
                // version, command, protocol type) plus the sub-command, and has no length or
                // data.
                var auxFrame = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    ProtocolType = ProtocolType,
                    SubCMD = subCmd
                };

                // As in the basic overload, both a true result and a non-null reply frame are
                // required before the reply is decoded.
                if (FrameHandler.SendWaitFrame(frame, auxFrame, out frameResp, sendRetryTimes,
                                         receiveRetryTimes, receiveRetryInterval) && frameResp != null)
                {
                    if (frameResp.Data == null)
                    {
                        rsp = default(TRsp);
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        // The reply array is cloned so that the caller does not share it with the
                        // received frame.
                        rsp = (TRsp)frameResp.Data.Clone();
                    }
                    else
                    {
                        rsp = JsonConvert.DeserializeObject<TRsp>(System.Text.Encoding.UTF8.GetString(frameResp.Data));
                    }
                    // Success also requires rsp to be non-null, so a reply without data, or JSON
                    // text that deserializes to null, returns false. For a non-nullable value type
                    // TRsp this comparison is always true.
                    return rsp != null;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 入参,出参为对象的发送2RTU类型
        /// </summary>
        /// <typeparam name="TReq">入参类型</typeparam>
        /// <typeparam name="TRsp">出参类型</typeparam>
        /// <param name="cmd">指令</param>
        /// <param name="req">入参</param>
        /// <param name="handler">出参</param>
        /// <param name="sendRetryTimes">发送失败重试次数</param>
        /// <param name="receiveRetryTimes">接收失败重试次数</param>
        /// <param name="receiveRetryInterval">接收间隔</param>
        /// <returns></returns>
        public bool SendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes,
                                int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                // There is no byte or byte[] branch here: every non-null req is serialized to
                // UTF-8 JSON with null properties dropped, whatever TReq is.
                byte[] data = req == null ? null : System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                // Same layout and length rule as the single-reply subCmd overload: 3 counted
                // beyond the payload, {0, 3} when it is empty.
                var frame = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    SubCMD = subCmd,
                    DataLength = data == null ? new byte[2] { 0, 3 } : CommunicationHelper.CalculateLength(data.Length + 3, 2),
                    ProtocolType = ProtocolType,
                    Data = data
                };
                var auxFrame = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    ProtocolType = ProtocolType,
                    SubCMD = subCmd
                };

                // Each received frame is decoded as in the basic handler overload and passed to
                // handler, whose ReceiveControl goes back to SendWaitMultiFrame.
                return FrameHandler.SendWaitMultiFrame(frame, auxFrame, frameReceive =>
                {
                    // A null frame yields Err and a missing handler yields Stop, both checked
                    // before any decoding.
                    if (frameReceive == null) return ReceiveControl.Err;

                    if (handler == null) return ReceiveControl.Stop;
                    dynamic dyRsp = null;
                    if (frameReceive.Data == null)
                    {
                        dyRsp = null;
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        // The cloned array is cast to TRsp before it is stored in the dynamic
                        // dyRsp; handler receives it unchanged.
                        dyRsp = (TRsp)frameReceive.Data.Clone();
                    }
                    else
                    {
                        dyRsp = JsonConvert.DeserializeObject<TRsp>(System.Text.Encoding.UTF8.GetString(frameReceive.Data));
                    }
                    return handler(dyRsp);
                }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            }
            catch (Exception ex)
            {
                throw;
            }
        }



        /// <summary>
        /// 入参为对象的发送2RTU类型
        /// </summary>
        /// <typeparam name="TReq">入参类型</typeparam>
        /// <typeparam name="TRsp">出参类型</typeparam>
        /// <param name="cmd">指令</param>
        /// <param name="req">入参</param>
        /// <param name="rsp">出参</param>
        /// <param name="sendRetryTimes">发送失败重试次数</param>
        /// <param name="receiveRetryTimes">接收失败重试次数</param>
        /// <param name="receiveRetryInterval">接收间隔</param>
        /// <returns></returns>
        public bool SendData<TReq, TRsp>(byte[] UnitId, byte cmd, int startAddress, TReq req, out TRsp rsp, int sendRetryTimes,
                            int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                rsp = default(TRsp);
                // data is typed byte[], so after the three-way encoding below it holds either a
                // one-byte array, the caller's array, JSON bytes or null.
                byte[] data = null;
                if (typeof(TReq) == typeof(byte))
                {
#pragma warning disable RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                    data = new byte[1] { (byte)(object)req };
#pragma warning restore RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    data = req as byte[];
                }
                else
                {
                    dynamic dyReq = req;
                    data = dyReq == null ? null : System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dyReq, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }

                // Modbus-style request: Header is reused as the TransactionID and
                // ProtocolIdentifier is two zero bytes. DataLength adds a fixed 4 to the payload
                // length and is set even without a payload, so no payload gives 4 and a 6-byte
                // payload gives 10. StartAddress is startAddress written in two bytes by
                // CalculateLength.
                var frame = new ModbusFrameSend()
                {
                    TransactionID = Header,
                    ProtocolIdentifier = new byte[2],
                    DataLength = CommunicationHelper.CalculateLength((data == null ? 0 : data.Length) + 4, 2),
                    UnitID = UnitId,
                    CMD = new byte[1] { cmd },
                    StartAddress = CommunicationHelper.CalculateLength(startAddress, 2),
                    Data = data
                };

                ModbusFrameRecv frameResp;
                // The companion frame is a ModbusFrameRecv, a different type from the request. It
                // carries transaction id, protocol identifier, unit id and command, but no start
                // address or length.
                var auxFrame = new ModbusFrameRecv()
                {
                    TransactionID = Header,
                    ProtocolIdentifier = new byte[2],
                    UnitID = UnitId,
                    CMD = new byte[1] { cmd }
                };

                // Both a true result and a non-null reply frame are needed before the reply is
                // decoded.
                if (FrameHandler.SendWaitFrame(frame, auxFrame, out frameResp, sendRetryTimes,
                                         receiveRetryTimes, receiveRetryInterval) && frameResp != null)
                {

                    if (frameResp.Data == null)
                    {
                        rsp = default(TRsp);
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        // The reply bytes are cloned so that the caller gets its own array.
                        rsp = (TRsp)frameResp.Data.Clone();
                    }
                    else
                    {
                        rsp = JsonConvert.DeserializeObject<TRsp>(System.Text.Encoding.UTF8.GetString(frameResp.Data));
                    }
                    // As in the subCmd overload, a reply with no data, or JSON that decodes to
                    // null, returns false.
                    return rsp != null;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 入参,出参为对象的发送2RTU类型
        /// </summary>
        /// <typeparam name="TReq">入参类型</typeparam>
        /// <typeparam name="TRsp">出参类型</typeparam>
        /// <param name="cmd">指令</param>
        /// <param name="req">入参</param>
        /// <param name="handler">出参</param>
        /// <param name="sendRetryTimes">发送失败重试次数</param>
        /// <param name="receiveRetryTimes">接收失败重试次数</param>
        /// <param name="receiveRetryInterval">接收间隔</param>
        /// <returns></returns>
        public bool SendData<TReq, TRsp>(byte[] UnitId, byte cmd, int startAddress, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes,
                                int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                // Payload encoding repeats the three-way rule, with data typed as byte[].
                byte[] data = null;
                if (typeof(TReq) == typeof(byte))
                {
#pragma warning disable RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                    data = new byte[1] { (byte)(object)req };
#pragma warning restore RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    data = req as byte[];
                }
                else
                {
                    dynamic dyReq = req;
                    data = dyReq == null ? null : System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dyReq, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }
                // Same Modbus layout as the single-reply overload: a length of payload plus 4, and
                // a two-byte start address.
                var frame = new ModbusFrameSend()
                {
                    TransactionID = Header,
                    ProtocolIdentifier = new byte[2],
                    DataLength = CommunicationHelper.CalculateLength((data == null ? 0 : data.Length) + 4, 2),
                    UnitID = UnitId,
                    CMD = new byte[1] { cmd },
                    StartAddress = CommunicationHelper.CalculateLength(startAddress, 2),
                    Data = data
                };
                // Same identifying fields as the single-reply Modbus companion frame: transaction
                // id, zero protocol identifier, command and unit id.
                var auxFrame = new ModbusFrameRecv()
                {
                    TransactionID = Header,
                    ProtocolIdentifier = new byte[2],
                    CMD = new byte[1] { cmd },
                    UnitID = UnitId
                };

                // Frames arrive as ModbusFrameRecv but are decoded the same way: Err on a null
                // frame, Stop without a handler, otherwise a clone or JSON is passed to handler.
                return FrameHandler.SendWaitMultiFrame(frame, auxFrame, frameReceive =>
                {
                    if (frameReceive == null) return ReceiveControl.Err;

                    if (handler == null) return ReceiveControl.Stop;
                    dynamic dyRsp = null;
                    if (frameReceive.Data == null)
                    {
                        dyRsp = null;
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        dyRsp = frameReceive.Data.Clone();
                    }
                    else
                    {
                        dyRsp = JsonConvert.DeserializeObject<TRsp>(System.Text.Encoding.UTF8.GetString(frameReceive.Data));
                    }
                    return handler(dyRsp);
                }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            }
            catch (Exception ex)
            {
                throw;
            }
        }



        /// <summary>
        /// 入参为对象的发送2RTU类型
        /// </summary>
        /// <typeparam name="TReq">入参类型</typeparam>
        /// <typeparam name="TRsp">出参类型</typeparam>
        /// <param name="cmd">指令</param>
        /// <param name="req">入参</param>
        /// <param name="handler">出参</param>
        /// <param name="sendRetryTimes">发送失败重试次数</param>
        /// <param name="receiveRetryTimes">接收失败重试次数</param>
        /// <param name="receiveRetryInterval">接收间隔</param>
        /// <returns></returns>
        public virtual bool SendData<TReq, TRsp>(string deviceId, byte cmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes,
                                    int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                // Payload encoding and frame construction follow the basic cmd-and-handler
                // overload. Because the method is virtual, a subclass can override this entry
                // point independently of that one.
                dynamic data = null;
                if (typeof(TReq) == typeof(byte))
                {
#pragma warning disable RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                    data = new byte[1] { (byte)(object)req };
#pragma warning restore RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                }
                else if(typeof(TReq)==typeof(byte[]))
                {
                    data = req;
                }
                else
                {
                    dynamic dyReq = req;
                    data = dyReq == null ? null : System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dyReq, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }
                // Basic frame with two zero length bytes when there is no payload, otherwise the
                // payload length at width 2.
                var frame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    DataLength = data == null?new byte[2]: CommunicationHelper.CalculateLength(data.Length, 2),
                    Data = data
                };
                var auxFrame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd }
                };

                // Replies are handled per frame as in the other handler overloads, and the
                // handler's ReceiveControl steers SendWaitMultiFrame.
                return FrameHandler.SendWaitMultiFrame(frame, auxFrame, frame_receive =>
                {
                    if (frame_receive == null) return ReceiveControl.Err;

                    if (handler == null) return ReceiveControl.Stop;
                    dynamic dyRsp = null;
                    if (frame_receive.Data == null)
                    {
                        dyRsp = null;
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        // The clone is cast to TRsp, which is byte[] on this branch, before being
                        // stored in the dynamic variable.
                        dyRsp = (TRsp)frame_receive.Data.Clone();
                    }
                    else
                    {
                        dyRsp = JsonConvert.DeserializeObject<TRsp>(System.Text.Encoding.UTF8.GetString(frame_receive.Data));
                    }
                    return handler(dyRsp);
                }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 入参为对象的发送2RTU类型
        /// </summary>
        /// <typeparam name="TReq">入参类型</typeparam>
        /// <typeparam name="TRsp">出参类型</typeparam>
        /// <param name="cmd">指令</param>
        /// <param name="req">入参</param>
        /// <param name="rsp">出参</param>
        /// <param name="sendRetryTimes">发送失败重试次数</param>
        /// <param name="receiveRetryTimes">接收失败重试次数</param>
        /// <param name="receiveRetryInterval">接收间隔</param>
        /// <returns></returns>
        public bool SendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, out TRsp rsp, int sendRetryTimes,
                                    int receiveRetryTimes, int receiveRetryInterval,byte protocoType=0x01)
        {
            try
            {
                // A call that gives seven arguments binds to the earlier subCmd overload, because
                // C# prefers the candidate that needs no default arguments. This body therefore
                // runs only when protocoType is passed explicitly.
                rsp = default(TRsp);
                byte[] data = null;
                if (typeof(TReq) == typeof(byte))
                {
#pragma warning disable RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                    data = new byte[1] { (byte)(object)req };
#pragma warning restore RECS0065 // Compares a reference typed variable to a reference type literal instead of using an overloaded object reference operator (e.g. "==" in C#)
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    data = req as byte[];
                }
                else
                {
                    dynamic dyReq = req;
                    data = dyReq == null ? null : System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dyReq, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }

                // protocoType replaces the ProtocolType property in both the request and the
                // companion frame as a single byte. The length rule is unchanged: payload plus 3,
                // or {0, 3} when there is no payload.
                var frame = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    DataLength = data == null ? new byte[2] { 0, 3 } : CommunicationHelper.CalculateLength(data.Length + 3, 2),
                    ProtocolType = new byte[1] { protocoType },
                    SubCMD = subCmd,
                    Data = data
                };

                BasicFrameEx frameResp;
                // The companion frame must carry the same protocoType byte as the request, not the
                // ProtocolType property.
                var auxFrame = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[1] { cmd },
                    ProtocolType = new byte[1] { protocoType },
                    SubCMD = subCmd
                };

                // Both a true result and a non-null reply frame are needed before the reply is
                // decoded.
                if (FrameHandler.SendWaitFrame(frame, auxFrame, out frameResp, sendRetryTimes,
                                         receiveRetryTimes, receiveRetryInterval)&&frameResp!=null)
                {
                    if (frameResp.Data == null)
                    {
                        rsp = default(TRsp);
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        rsp = (TRsp)frameResp.Data.Clone();
                    }
                    else
                    {
                        rsp = JsonConvert.DeserializeObject<TRsp>(System.Text.Encoding.UTF8.GetString(frameResp.Data));
                    }
                    // As in the other subCmd overload, success also requires a non-null rsp, so a
                    // reply without data returns false.
                    return rsp != null;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// 公共协议首地址头
        /// </summary>
        public virtual byte[] Header { get; set; } = new byte[] { 0x55, 0xaa };

        /// <summary>
        /// 公共协议版本
        /// </summary>
        public virtual byte[] Version { get; set; } = new byte[] { 0x00 };

        /// <summary>
        /// 协议数据类型
        /// </summary>
        public virtual byte[] ProtocolType { get; set; } = new byte[]{0x01};
    }
}
