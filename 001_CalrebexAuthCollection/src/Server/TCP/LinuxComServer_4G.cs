/*
 * Sends Linux protocol commands through a delegate rather than a direct link. SendData turns the
 * request into bytes and builds a BasicFrame from the inherited Header and Version. It then stores
 * the frame in the shared Linux4GArgs and calls Linux4GHandler synchronously, which must return
 * the reply frame. A timer sized from the retry settings sets timeOut. That flag is read only
 * after the handler returns, so a slow reply is reported as failure rather than cut short.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Calrebex.AuthCollection.Event;
using Calrebex.Model;
using Calrebex.Module.ProtocolServer.LinuxCom;
using Calrebex.Util;

namespace Calrebex.AuthCollection.Server.TCP
{
    /// <summary>
    /// Keeps the base SendData signature but replaces the transport with Linux4GHandler.
    /// </summary>
    public class LinuxComServer_4G : LinuxComServer
    {
        /// <summary>
        /// Must be set before SendData; while null, every call returns false.
        /// </summary>
        public Fun<Linux4GEventArgs, BasicFrame> Linux4GHandler;

        /// <summary>
        /// 队列协议栈,每一次的发包之后都会回复一个帧对象),通过队列先进先出的特点来作为反馈,可查询是否超时和回复的消息是否对应需要的帧对象
        /// </summary>
        public Queue<BasicFrame> FuncQueue = new Queue<BasicFrame>();

        /// <summary>
        /// 重试后的超时状态
        /// </summary>
        bool timeOut = false;

        /// <summary>
        /// 创建一个对象,可通过sendArges传递需要的参数和回传需要的对象
        /// </summary>
        protected Linux4GEventArgs Linux4GArgs = new Linux4GEventArgs();

        /// <summary>
        /// 重载发送信息
        /// </summary>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            // Declared outside the try so the catch can stop and dispose it when serialization or
            // the handler throws.
            System.Timers.Timer timer = null;
            try
            {
                // The out parameter must be assigned before any return path.
                rsp = default(TRsp);
                dynamic objReq = null;

                //类型转换byte
                if (typeof(TReq) == typeof(byte))
                {
                    // Boxing through object lets the generic req be cast to byte, then it is
                    // wrapped as a one-byte payload.
                    objReq = new byte[] { (byte)(object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    objReq = req;
                }
                else
                {
                    // A null request leaves Data null and sends a two-byte zero length.
                    objReq = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }

                //打包帧
                BasicFrame requestFrame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = objReq == null ? new byte[2] : CommunicationHelper.CalculateLength(objReq.Length, 2),
                    Data = objReq
                };

                //放回的对象没有数据
                BasicFrame responseFrame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                };

                //超时计数器
                timer = new System.Timers.Timer(1000 + sendRetryTimes * receiveRetryTimes * receiveRetryInterval);

                //超时计数完成回调
                timer.Elapsed += (sender, e) =>
                {
                    // Runs on a thread-pool thread; stopping prevents AutoReset from firing it
                    // again.
                    timeOut = true;
                    timer.Stop();
                    timer.Dispose();
                };

                // timeOut is a field, so a previous timed-out call would otherwise leave it true.
                timeOut = false;
                // The interval is 1000 ms plus the product of the three retry values; for example,
                // 300, 4 and 30 give 1000 + 36000 = 37000 ms.
                timer.Start();

                //是否存在事件(回复给总线)
                if (Linux4GHandler == null)
                {
                    timer.Stop();
                    timer.Dispose();
                    return false;
                }

                //存储发送帧
                Linux4GArgs.frame_send = requestFrame;

                // Calls must not overlap, because Linux4GArgs and timeOut are shared across every
                // call.
                responseFrame = Linux4GHandler(Linux4GArgs);

                // 是否已经超时(已经被重试,但是对应总线并未收到任何回复)
                if (timeOut)
                {
                    timer.Stop();
                    timer.Dispose();
                    return false;
                }

                // A reply without data still counts as success, with rsp left at its default.
                if (responseFrame.Data == null)
                {
                    rsp = default(TRsp);
                }
                else if (typeof(TRsp) == typeof(byte[]))
                {
                    // Clone hands the caller its own array instead of the frame's buffer.
                    rsp = (TRsp)responseFrame.Data.Clone();
                }
                else
                {
                    // Malformed JSON throws here and is rethrown by the catch after the timer is
                    // released.
                    rsp = JsonConvert.DeserializeObject<TRsp>(Encoding.UTF8.GetString(responseFrame.Data));
                }
                //关闭计数器
                timer.Stop();
                timer.Dispose();
                return true;
            }
            catch (Exception)
            {
                timer?.Stop();
                timer?.Dispose();
                throw;
            }
        }
        private ManualResetEvent ResetEvent = new ManualResetEvent(false);
    }
}
