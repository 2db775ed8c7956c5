// Stand-in for UNet's MessageBase, NetworkMessage, NetworkMessageDelegate and the NetworkSystem messages the code uses.

namespace UnityEngine.Networking
{
	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader) { }
		public virtual void Serialize(NetworkWriter writer) { }
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;
		public int channelId;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() => reader.ReadMessage<TMsg>();
	}

	// Messages the stand-in sends for itself.
	class EmptyMsg : MessageBase { }

	class AddPlayerMsg : MessageBase
	{
		public short playerControllerId;
		public byte[] msgData;
		public override void Deserialize(NetworkReader r) { playerControllerId = (short)r.ReadUInt16(); msgData = r.ReadBytesAndSize(); }
		public override void Serialize(NetworkWriter w) { w.Write((ushort)playerControllerId); w.WriteBytesAndSize(msgData, msgData?.Length ?? 0); }
	}
}

namespace UnityEngine.Networking.NetworkSystem
{
	public class StringMessage : MessageBase
	{
		public string value;
		public StringMessage() { }
		public StringMessage(string v) { value = v; }
		public override void Deserialize(NetworkReader reader) => value = reader.ReadString();
		public override void Serialize(NetworkWriter writer) => writer.Write(value);
	}
}
