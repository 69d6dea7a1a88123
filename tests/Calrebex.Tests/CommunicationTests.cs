/*
 * Checks the frame layer and the LinuxComServer built on it. A frame is encoded as header,
 * version, command, a two-byte length, data and a one-byte checksum. ExtractFrame is tested on
 * buffers that are wrong, padded, foreign and partial. The server tests open a real TCP connection
 * to a loopback listener, where a peer thread reads the requests and writes scripted replies. They
 * check that a reply is taken, that retries without a reply end in false, and that a multi-frame
 * receive hands frames on until the callback says stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.LinuxCom;
using Calrebex.Util;
using Xunit;

namespace Calrebex.Tests
{
    public class CommunicationTests
    {
        static byte[] Hex(string hex) => hex.ConvertHexStringToByte();

        /// <summary>
        /// DataLength comes from the string length. That equals the UTF-8 byte count only for ASCII
        /// JSON, which all the replies here are.
        /// </summary>
        static byte[] Frame(byte cmd, string json) => new BasicFrame
        {
            Header = Hex("55aa"), Version = Hex("00"), CMD = new[] { cmd },
            DataLength = CommunicationHelper.CalculateLength(json.Length), Data = Encoding.UTF8.GetBytes(json)
        }.ConvertFrameToBytes().ToArray();

        [Fact]
        public void FramesEncodeToTheLayoutAndExtractBack()
        {
            var empty = new BasicFrame { Header = Hex("55aa"), Version = Hex("00"), CMD = Hex("1a"), DataLength = Hex("0000") };
            // The checksum is the low byte of the sum of all preceding bytes: 55+aa+00+1a+00+00 =
            // 0x119, giving 19.
            Assert.Equal("55aa001a000019", empty.ConvertFrameToBytes().ToArray().ConvertByteToHexString());

            var ex = new BasicFrameEx
            {
                Header = Hex("66aa"), Version = Hex("00"), CMD = Hex("f0"), DataLength = CommunicationHelper.CalculateLength(5),
                ProtocolType = Hex("03"), SubCMD = Hex("ff0a"), Data = Hex("0102")
            };
            var bytes = ex.ConvertFrameToBytes().ToArray();
            // Length 5 counts ProtocolType (1), SubCMD (2) and Data (2). The bytes before the
            // checksum sum to 0x314, giving 14.
            Assert.Equal("66aa00f0000503ff0a010214", bytes.ConvertByteToHexString());
            var pattern = new BasicFrameEx { Header = Hex("66aa"), Version = Hex("00"), CMD = Hex("f0"), ProtocolType = Hex("03"), SubCMD = Hex("ff0a") };
            // The pattern holds every field a match needs except length and data. Runout is what a
            // buffer holding exactly this one frame gives, and the data comes back intact.
            Assert.Equal(ExtractResult.Runout, CommunicationHelper.ExtractFrame(bytes, pattern, out var back, out _));
            Assert.Equal("0102", back.Data.ConvertByteToHexString());
        }

        /// <summary>
        /// The valid checksum for this frame is 00, since 55+aa+00+01+00+01+ff = 0x200. Leading
        /// garbage of 2 bytes and a whole 7-byte command-02 frame are returned as error data. A
        /// partial frame returns only its 1 leading byte and keeps the rest.
        /// </summary>
        [Theory]
        [InlineData("55aa00010001ff01", ExtractResult.Error, 8)]                                          // wrong checksum
        [InlineData("010255aa00010001ff00", ExtractResult.Over | ExtractResult.ExactSucceed | ExtractResult.Error, 2)] // leading garbage
        [InlineData("55aa000200000155aa00010001ff00", ExtractResult.Over | ExtractResult.ExactSucceed | ExtractResult.Error, 7)] // foreign frame first
        [InlineData("0155aa00010001ff", ExtractResult.ExceptOver | ExtractResult.Error, 1)]                // partial frame
        public void ExtractFrameReportsWhatTheBufferHolds(string buffer, ExtractResult expected, int skipped)
        {
            var pattern = new BasicFrame { Header = Hex("55aa"), Version = Hex("00"), CMD = Hex("01") };
            Assert.Equal(expected, CommunicationHelper.ExtractFrame(Hex(buffer), pattern, out var frame, out var errorData));
            Assert.Equal(skipped, errorData.Length);
            // A frame comes out exactly when the Over flag is set.
            Assert.Equal((expected & ExtractResult.Over) > 0, frame != null);
        }

        static LinuxComServer Build(int port) =>
            new CommunicationServerBuilder().UseTCPClient(new TCPClientParas { HostName = "127.0.0.1", Port = port }).Build<LinuxComServer>();

        // Runs the client against a peer on a 127.0.0.1 listener, then stops both.
        static void WithPeer(Action<NetworkStream> peer, Action<LinuxComServer> client)
        {
            // Port 0 gives a free loopback port, which the server is then built to connect to.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // a thread of its own: pool threads can be slow to come while other test classes run
            var thread = new Thread(() => { using (var c = listener.AcceptTcpClient()) peer(c.GetStream()); }) { IsBackground = true };
            thread.Start();
            var server = Build(((IPEndPoint)listener.LocalEndpoint).Port);
            // Stopping the server ends the connection, which lets the peer's last ReadAll return.
            // Join then confirms the peer finished within 5 seconds.
            try { server.Start(); client(server); }
            finally { server.Stop(); listener.Stop(); }
            Assert.True(thread.Join(5000));
        }

        static int ReadAll(NetworkStream s, int max = int.MaxValue)
        {
            int total = 0, n;
            var buf = new byte[256];
            while (total < max && (n = s.Read(buf, 0, Math.Min(buf.Length, max - total))) > 0) total += n;
            return total;
        }

        [Fact]
        public void SendWaitFrameTakesTheReplyAndLogsBothWays()
        {
            var log = new List<OperateType>();
            // The peer takes the 7-byte request, answers with a command-6 frame, then drains until
            // the client goes away.
            WithPeer(s => { ReadAll(s, 7); var r = Frame(6, "{\"ret\":true,\"mac\":\"aabb\"}"); s.Write(r, 0, r.Length); ReadAll(s); }, server =>
            {
                server.ServerLogEvent += (o, e) => log.Add(e.OpType);
                // The reply's mac field is parsed into MAC. The log shows exactly one send and one
                // receive, in that order.
                Assert.True(server.ReadMasterMAC(out var rsp, 1, 40, 50));
                Assert.Equal("aabb", rsp.MAC);
            });
            Assert.Equal(new[] { OperateType.Send, OperateType.Receive }, log.ToArray());
        }

        [Fact]
        public void SendWaitFrameGivesFalseAfterTheRetriesWithoutReply()
        {
            int received = 0;
            // The peer never replies, so ReadMasterMAC returns false after its tries while the
            // peer counts the bytes that arrived.
            WithPeer(s => received = ReadAll(s), server => Assert.False(server.ReadMasterMAC(out _, 2, 2, 50)));
            Assert.Equal(14, received); // two sends of the 7-byte request

            // A server built for port 1 and never started still answers false instead of throwing.
            // Stop is called on it anyway.
            var neverStarted = Build(1);
            Assert.False(neverStarted.ReadMasterMAC(out _, 1, 1, 10));
            neverStarted.Stop();
        }

        [Fact]
        public void SendWaitMultiFrameHandsEachFrameOnUntilStop()
        {
            var second = Frame(10, "{\"ret\":true}");
            WithPeer(s =>
            {
                ReadAll(s, 7);
                // The first write holds two garbage bytes, a command-6 frame, a command-10 frame
                // with ret false, and the first 4 bytes of the second frame. The remaining bytes
                // of the second frame come 100 ms later, so the receiver has to join a frame split
                // across reads.
                var first = Hex("0102").Concat(Frame(6, "{}")).Concat(Frame(10, "{\"ret\":false}")).Concat(second.Take(4)).ToArray();
                s.Write(first, 0, first.Length);
                Thread.Sleep(100);
                s.Write(second, 4, second.Length - 4);
                ReadAll(s);
            }, server =>
            {
                var seen = new List<bool>();
                // The callback sees only the two command-10 frames. Returning Stop on ret true
                // ends the receive, while Continue keeps it reading.
                Assert.True(server.TestKey(rsp =>
                {
                    seen.Add(rsp.Ret);
                    return rsp.Ret ? CommunicationServer.ReceiveControl.Stop : CommunicationServer.ReceiveControl.Continue;
                }, 1, 40, 50));
                Assert.Equal(new[] { false, true }, seen.ToArray());
            });
        }
    }
}
