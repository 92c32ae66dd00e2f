// A small stand-in for the network runtime that the server is written against.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Spike.Hubs
{
    public abstract class Hub : IDisposable
    {
        public Hub()
        { }
        public Hub(string name)
        { }
        internal static void CreateAll()
        {
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()))
                if (type.IsSubclassOf(typeof(Hub)) && !type.IsAbstract)
                    ((Hub)Activator.CreateInstance(type)).OnAfterConstruct();
        }
        protected virtual void OnAfterConstruct()
        { }
        protected virtual void Dispose(bool disposing)
        { }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
namespace Spike.Network
{
    public static class Service
    {
        public static void Listen(TcpBinding binding)
        {
            Hubs.Hub.CreateAll();
            var listener = new TcpListener(binding);
            listener.Start();
            while (true)
            {
                var client = new Client(listener.AcceptTcpClient().GetStream());
                new Thread(client.Run) { IsBackground = true }.Start();
            }
        }
    }
    public class TcpBinding : IPEndPoint
    {
        public TcpBinding(IPAddress address, int port) : base(address, port)
        { }
    }
    public interface IClient
    {
        void Send(Packet packet);
    }
    class Client : IClient
    {
        readonly Stream Stream;
        readonly PacketWriter Writer;
        public Client(Stream stream)
        {
            Stream = stream;
            Writer = new PacketWriter(new BufferedStream(stream));
        }
        public void Send(Packet packet)
        {
            lock (Writer)
            {
                if (!Stream.CanWrite)
                    return;
                try
                {
                    Writer.Write(packet.Key.Value);
                    packet.Write(Writer);
                    Writer.Flush();
                }
                catch (IOException)
                { }
            }
        }
        public void Run()
        {
            var reader = new PacketReader(Stream);
            try
            {
                while (PacketIndex.Operations.TryGetValue(reader.ReadUInt32(), out var operation) && operation.Handler != null)
                {
                    var packet = operation.Create?.Invoke();
                    packet?.Read(reader);
                    operation.Handler(this, packet);
                }
            }
            catch (IOException)
            { }
            lock (Writer)
                Stream.Dispose();
        }
    }
    public enum PacketDirection
    {
        Request,
        Inform
    }
    public struct PacketKey
    {
        public uint Value;
        public static PacketKey Get(string key)
        {
            return new PacketKey { Value = Convert.ToUInt32(key, 16) };
        }
    }
    public abstract class Packet
    {
        public readonly PacketKey Key;
        protected Packet(PacketKey key)
        {
            Key = key;
        }
        public abstract PacketDirection Direction { get; }
        public abstract void Write(PacketWriter Writer);
        public abstract void Read(PacketReader Reader);
    }
    public abstract class SecpPacket : Packet
    {
        protected SecpPacket(PacketKey key) : base(key)
        { }
    }
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter(Stream stream) : base(stream)
        { }
        public override void Write(byte[] value)
        {
            Write(value.Length);
            base.Write(value);
        }
        public void Write(DateTime value)
        {
            Write(value.ToBinary());
        }
    }
    public class PacketReader : BinaryReader
    {
        public PacketReader(Stream stream) : base(stream)
        { }
        public byte[] ReadByteArray()
        {
            return ReadBytes(ReadInt32());
        }
        public DateTime ReadDateTime()
        {
            return DateTime.FromBinary(ReadInt64());
        }
    }
    public class OperationInfo
    {
        internal Func<Packet> Create;
        internal Action<IClient, Packet> Handler;
        public Packet AcquireInform()
        {
            return Create();
        }
    }
    public static class PacketIndex
    {
        internal static readonly Dictionary<uint, OperationInfo> Operations = new();
        public static void Register(string key, Func<Packet> create, Action<IClient, Packet> handler)
        {
            Operations[PacketKey.Get(key).Value] = new OperationInfo { Create = create, Handler = handler };
        }
        public static OperationInfo GetMetadata(string key)
        {
            return Operations[PacketKey.Get(key).Value];
        }
    }
}
