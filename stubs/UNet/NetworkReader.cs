// Stand-in for UNet's NetworkReader: reads what NetworkWriter wrote (little-endian), GameObjects by net id.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkReader
	{
		readonly byte[] buf;
		int pos;

		public NetworkReader() : this(new byte[0]) { }
		public NetworkReader(byte[] buffer) { buf = buffer; }

		internal int Position => pos;

		byte Get()
		{
			if (pos >= buf.Length) throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + ToString());
			return buf[pos++];
		}
		ulong GetLE(int bytes) { ulong v = 0; for (int i = 0; i < bytes; i++) v |= (ulong)Get() << (8 * i); return v; }

		public bool ReadBoolean() => Get() != 0;
		public byte ReadByte() => Get();
		public short ReadInt16() => (short)GetLE(2);
		public ushort ReadUInt16() => (ushort)GetLE(2);
		public int ReadInt32() => (int)GetLE(4);
		public float ReadSingle() => BitConverter.Int32BitsToSingle((int)GetLE(4));

		public uint ReadPackedUInt32()
		{
			byte a0 = Get();
			if (a0 < 241) return a0;
			byte a1 = Get();
			if (a0 <= 248) return 240 + 256 * (uint)(a0 - 241) + a1;
			byte a2 = Get();
			if (a0 == 249) return 2288 + 256 * (uint)a1 + a2;
			if (a0 == 250) return a1 + ((uint)a2 << 8) + ((uint)Get() << 16);
			if (a0 == 251) return a1 + ((uint)a2 << 8) + ((uint)Get() << 16) + ((uint)Get() << 24);
			throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
		}

		public string ReadString()
		{
			int n = ReadUInt16();
			if (pos + n > buf.Length) throw new IndexOutOfRangeException("NetworkReader:ReadString out of range:" + ToString());
			var s = Encoding.UTF8.GetString(buf, pos, n);
			pos += n;
			return s;
		}

		internal byte[] ReadBytes(int count)
		{
			if (count < 0 || pos + count > buf.Length) throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: " + count + " " + ToString());
			var a = new byte[count];
			Array.Copy(buf, pos, a, 0, count);
			pos += count;
			return a;
		}
		internal byte[] ReadBytesAndSize()
		{
			int n = ReadUInt16();
			return n == 0 ? new byte[0] : ReadBytes(n);
		}

		public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());

		internal NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

		public GameObject ReadGameObject()
		{
			var id = ReadNetworkId();
			if (id.IsEmpty()) return null;
			// The lookup always uses the server's table, on a client's side too, and a miss is
			// always logged; UNet looks in the client's own objects when no server is active, and
			// logs a miss only with debug logging on.
			var go = NetworkServer.FindLocalObject(id);
			if (!go) Debug.Log("ReadGameObject netId:" + id + " not found");
			return go;
		}

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			var msg = new TMsg();
			msg.Deserialize(this);
			return msg;
		}

		public override string ToString() => "NetBuf sz:" + buf.Length + " pos:" + pos;
	}
}
