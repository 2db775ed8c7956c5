// Stand-in for UNet's NetworkWriter: real binary serialisation, little-endian, messages framed as [ushort size][short type][payload].
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		byte[] buf = new byte[64];
		int pos;

		public NetworkWriter() { }

		public byte[] ToArray() { var a = new byte[pos]; Array.Copy(buf, a, pos); return a; }

		void Put(byte b)
		{
			if (pos == buf.Length) Array.Resize(ref buf, buf.Length * 2);
			buf[pos++] = b;
		}
		void PutLE(ulong v, int bytes) { for (int i = 0; i < bytes; i++) Put((byte)(v >> (8 * i))); }

		// Header of a message; FinishMessage fills in the payload size.
		public void StartMessage(short msgType) { pos = 0; Write((ushort)0); Write(msgType); }
		public void FinishMessage()
		{
			int size = pos - 4;
			buf[0] = (byte)size; buf[1] = (byte)(size >> 8);
		}

		public void Write(bool value) => Put((byte)(value ? 1 : 0));
		public void Write(byte value) => Put(value);
		public void Write(short value) => PutLE((ushort)value, 2);
		public void Write(ushort value) => PutLE(value, 2);
		public void Write(int value) => PutLE((uint)value, 4);
		public void Write(float value) => PutLE((uint)BitConverter.SingleToInt32Bits(value), 4);

		// Variable-length unsigned int: 1 byte up to 240, then 2, 3, 4 or 5 bytes.
		public void WritePackedUInt32(uint value)
		{
			if (value <= 240) { Put((byte)value); return; }
			if (value <= 2287) { Put((byte)((value - 240) / 256 + 241)); Put((byte)((value - 240) % 256)); return; }
			if (value <= 67823) { Put(249); Put((byte)((value - 2288) / 256)); Put((byte)((value - 2288) % 256)); return; }
			if (value <= 16777215) { Put(250); PutLE(value, 3); return; }
			Put(251); PutLE(value, 4);
		}

		public void Write(string value)
		{
			var bytes = Encoding.UTF8.GetBytes(value ?? "");
			if (bytes.Length > 32768) throw new IndexOutOfRangeException("NetworkWriter.Write(string) too long: " + bytes.Length);
			Write((ushort)bytes.Length);
			foreach (var b in bytes) Put(b);
		}

		/// <summary>
		/// UNet logs an error and writes nothing when count is above 65535; this stub has no such
		/// check, so the size field keeps only the low 16 bits of count, yet all count bytes are
		/// still written.
		/// </summary>
		internal void WriteBytesAndSize(byte[] buffer, int count)
		{
			if (buffer == null || count == 0) { Write((ushort)0); return; }
			Write((ushort)count);
			for (int i = 0; i < count; i++) Put(buffer[i]);
		}

		public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }

		public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

		// A GameObject travels as its net id (0 for null or unspawned).
		public void Write(GameObject value)
		{
			var id = value ? value.GetComponent<NetworkIdentity>() : null;
			if (value && !id) Debug.LogWarning("NetworkWriter " + value + " has no NetworkIdentity");
			WritePackedUInt32(id ? id.netId.Value : 0);
		}
	}
}
