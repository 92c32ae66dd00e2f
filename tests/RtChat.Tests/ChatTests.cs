/*
 * Starts the server's entry point on a background thread once for the class and waits for port
 * 8002. One test goes over TCP and reads the informs back, and the other captures the packet
 * passed to this IClient's Send.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Spike.Network;
using Xunit;

namespace RtChat.Tests
{
    public class ChatTests : IClient
    {
        private Packet Sent;
        static ChatTests()
        {
            new Thread(() => typeof(MyShoutProtocol).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] })) { IsBackground = true }.Start();
            // Polls the machine's active TCP listeners for up to 30000 ms so the first connect
            // does not race the server start.
            SpinWait.SpinUntil(() => Array.Exists(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), e => e.Port == 8002), 30000);
        }
        void IClient.Send(Packet packet)
        {
            Sent = packet;
        }
        private static NetworkStream JoinAndPost(string message)
        {
            // The 9000 ms timeout makes an empty read throw instead of hanging the test.
            var stream = new TcpClient("127.0.0.1", 8002) { ReceiveTimeout = 9000 }.GetStream();
            var writer = new PacketWriter(stream);
            var packet = new SendMyShoutMessageRequest(message);
            // A bare key with no body goes first, then the request's key and fields, the layout
            // the server reads per operation.
            writer.Write(0x4A4F494E);
            writer.Write(packet.Key.Value);
            packet.Write(writer);
            return stream;
        }
        private static void Receives(NetworkStream stream, string message)
        {
            var reader = new PacketReader(stream);
            var inform = new MyShoutMessagesInform();
            Assert.Equal(inform.Key.Value, reader.ReadUInt32());
            inform.Read(reader);
            Assert.Equal(message, inform.Message);
            // The hub stamps DateTime.Now, so the date must fall within the last minute.
            Assert.InRange(inform.Date, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }
        [Fact]
        public void JoinedClientsReceiveEachPost()
        {
            using (var a = JoinAndPost("from A"))
            {
                Receives(a, "from A");
                using (var b = JoinAndPost("from B"))
                {
                    Receives(a, "from B");
                    Receives(b, "from B");
                }
            }
        }
        [Fact]
        public void InformCarriesItsFields()
        {
            var date = DateTime.Now;
            this.SendMyShoutMessagesInform(new byte[] { 1 }, "hello", date);
            var inform = (MyShoutMessagesInform)Sent;
            Assert.Equal(new byte[] { 1 }, inform.Avatar);
            Assert.Equal("hello", inform.Message);
            Assert.Equal(date, inform.Date);
        }
    }
}
