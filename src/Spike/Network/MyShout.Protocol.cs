/*
 * Connects one chat channel to the network layer. The static constructor registers three packet
 * keys with PacketIndex, pairing each key with a factory, a handler or both, and each handler
 * raises a static event. A hub derived from MyShoutProtocolHubBase subscribes its abstract
 * handlers to those events after construction and unsubscribes them on dispose, so incoming join
 * and send requests reach it. Replies go out through the extension methods, which send a
 * MyShoutMessagesInform to a single client. Each packet class writes its fields in a fixed order
 * that its Read method must follow.
 */
using System;
using Spike;
using Spike.Hubs;
using Spike.Network;
namespace Spike.Network
{
    public static class MyShoutProtocol
    {
        static MyShoutProtocol()
        {
            // The join key has no factory, so the handler ignores the packet and only raises
            // JoinMyShout with the client; the ?. skips the call when no hub has subscribed.
            PacketIndex.Register("4A4F494E", null, (client, packet) => JoinMyShout?.Invoke(client));
            PacketIndex.Register("06EB8C16", SendMyShoutMessageRequest.CreateInstance, (client, packet) => SendMyShoutMessage?.Invoke(client, (SendMyShoutMessageRequest)packet));
            // The inform has a factory but no handler, so incoming informs of this kind raise no
            // event.
            PacketIndex.Register("CAC94A92", MyShoutMessagesInform.CreateInstance, null);
        }
        public static event Action<IClient> JoinMyShout;
        public static event Action<IClient, SendMyShoutMessageRequest> SendMyShoutMessage;
    }
    public static class MyShoutProtocolExtensions
    {
        public static void SendMyShoutMessagesInform(this IClient client, byte[] Avatar, string Message, DateTime Date)
        {
            // Takes a packet from the inform's metadata instead of constructing one, then
            // overwrites all three fields before sending.
            var packet = MyShoutMessagesInform.Metadata.AcquireInform() as MyShoutMessagesInform;
            packet.Avatar = Avatar;
            packet.Message = Message;
            packet.Date = Date;
            client.Send(packet); 
        }
        public static void SendMyShoutMessagesInform(this IClient client, MyShoutMessagesInform packet)
        {
            client.Send(packet); 
        }
    }
    public abstract class MyShoutProtocolHubBase : Hub
    {
        public MyShoutProtocolHubBase()
        {}
        public MyShoutProtocolHubBase(string name)
            : base(name)
        { }
        protected override void OnAfterConstruct()
        {
            base.OnAfterConstruct();
            // The events are static, so each hub instance receives every join and send raised by
            // any client until Dispose removes its handlers.
            MyShoutProtocol.JoinMyShout += OnJoinMyShout;
            MyShoutProtocol.SendMyShoutMessage += OnSendMyShoutMessage;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            MyShoutProtocol.JoinMyShout -= OnJoinMyShout;
            MyShoutProtocol.SendMyShoutMessage -= OnSendMyShoutMessage;
        }
        public abstract void OnJoinMyShout(IClient client);
        public abstract void OnSendMyShoutMessage(IClient client, SendMyShoutMessageRequest packet);
    }
    public sealed class SendMyShoutMessageRequest : SecpPacket
    {
        public SendMyShoutMessageRequest() : base(PacketKey.Get("06EB8C16")) { }
        public SendMyShoutMessageRequest(string Message) : base(PacketKey.Get("06EB8C16"))
        {
            this.Message = Message;
        }
        public sealed override PacketDirection Direction { get { return PacketDirection.Request; } }
        public override void Write(PacketWriter Writer)
        {
            // The order written here must match the order Read uses on the other side.
            Writer.Write(Message);
        }
        public override void Read(PacketReader Reader)
        {
            Message = Reader.ReadString();
        }
        public static Packet CreateInstance()
        {
            return new SendMyShoutMessageRequest();
        }
        private static OperationInfo OpInfo = null;
        public static OperationInfo Metadata
        {
            get
            {
                // Looks up the metadata on first access and caches it in OpInfo for later calls.
                if (OpInfo == null)
                    OpInfo = PacketIndex.GetMetadata("06EB8C16"); 
                return OpInfo;
            }
        }
        public string Message;
    }
    public sealed class MyShoutMessagesInform : SecpPacket
    {
        public MyShoutMessagesInform() : base(PacketKey.Get("CAC94A92")) { }
        public MyShoutMessagesInform(byte[] Avatar, string Message, DateTime Date) : base(PacketKey.Get("CAC94A92"))
        {
            this.Avatar = Avatar;
            this.Message = Message;
            this.Date = Date;
        }
        public sealed override PacketDirection Direction { get { return PacketDirection.Inform; } }
        public override void Write(PacketWriter Writer)
        {
            // Avatar, message and date are written in this order, and Read below takes them back
            // in the same order; changing one without the other shifts every later field.
            Writer.Write(Avatar);
            Writer.Write(Message);
            Writer.Write(Date);
        }
        public override void Read(PacketReader Reader)
        {
            Avatar = Reader.ReadByteArray();
            Message = Reader.ReadString();
            Date = Reader.ReadDateTime();
        }
        public static Packet CreateInstance()
        {
            return new MyShoutMessagesInform();
        }
        private static OperationInfo OpInfo = null;
        public static OperationInfo Metadata
        {
            get
            {
                if (OpInfo == null)
                    OpInfo = PacketIndex.GetMetadata("CAC94A92"); 
                return OpInfo;
            }
        }
        public byte[] Avatar;
        public string Message;
        public DateTime Date;
    }
}
