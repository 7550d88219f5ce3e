// Stands in for UnityEngine.Networking's message layer (NetworkWriter, NetworkReader, MessageBase,
// NetworkMessage, NetworkConnection, MsgType). UNET's format: a message is [ushort size][short type]
// [payload], numbers little-endian, a string is a ushort byte count and its UTF-8 bytes.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
    }

    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId = -1;
        public string address;
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;
    }

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream);
        }

        public void StartMessage(short msgType)
        {
            stream.SetLength(0);
            writer.Write((ushort)0);
            writer.Write(msgType);
        }

        // Writes the payload size into the message's first two bytes.
        public void FinishMessage()
        {
            writer.Flush();
            long end = stream.Position;
            stream.Position = 0;
            writer.Write((ushort)(end - 4));
            stream.Position = end;
        }

        public void Write(int value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// There is no length check: past 65535 UTF-8 bytes the ushort count wraps, while UNET's
        /// writer throws for strings beyond its 32 KB limit.
        /// </summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer)
        {
            reader = new BinaryReader(new MemoryStream(buffer));
        }

        public short ReadInt16()
        {
            return reader.ReadInt16();
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        public string ReadString()
        {
            int count = reader.ReadUInt16();
            return count == 0 ? string.Empty : Encoding.UTF8.GetString(reader.ReadBytes(count));
        }
    }
}
