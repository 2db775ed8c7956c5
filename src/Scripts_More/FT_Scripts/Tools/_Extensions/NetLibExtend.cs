using LiteNetLib.Utils;
using UnityEngine;

// LiteNetLib reader/writer helpers. The readers mirror hBinaryWriter: map objects saved with a BinaryWriter
// (little-endian ints and floats, bools and bytes as one byte) are read back from the map file's reader.
public static class NetLibExtend
{
	public static int ReadInt32(this NetDataReader reader)
	{
		return reader.GetInt();
	}

	public static byte ReadByte(this NetDataReader reader)
	{
		return reader.GetByte();
	}

	// A string put by NetDataWriter.Put(string); maxLength <= 0: no limit.
	public static string ReadString(this NetDataReader reader, int maxLength)
	{
		return reader.GetString(maxLength);
	}

	public static bool Bool(this NetDataReader reader)
	{
		return reader.GetByte() != 0;
	}

	public static float Float(this NetDataReader reader)
	{
		return reader.GetFloat();
	}

	public static float Float01_byte(this NetDataReader reader)
	{
		return reader.GetByte() / 255f;
	}

	public static Vector3 Vec3(this NetDataReader reader)
	{
		float x = reader.GetFloat();
		float y = reader.GetFloat();
		float z = reader.GetFloat();
		return new Vector3(x, y, z);
	}

	public static void Vec3(this NetDataReader reader, ref Vector3 val)
	{
		val.x = reader.GetFloat();
		val.y = reader.GetFloat();
		val.z = reader.GetFloat();
	}

	public static void Vec2(this NetDataReader reader, ref Vector2 val)
	{
		val.x = reader.GetFloat();
		val.y = reader.GetFloat();
	}

	public static void Color32(this NetDataReader reader, ref Color32 val)
	{
		val.r = reader.GetByte();
		val.g = reader.GetByte();
		val.b = reader.GetByte();
		val.a = reader.GetByte();
	}

	// Moves the reader to a position counted from the start of its data.
	public static void SetRelativePos(this NetDataReader reader, int pos)
	{
		reader.SetPosition(reader.UserDataOffset + pos);
	}

	// Appends everything written into another writer.
	public static void PutData(this NetDataWriter writer, NetDataWriter data)
	{
		writer.Put(data.Data, 0, data.Length);
	}

	// Appends the next len bytes of a reader and moves the reader past them.
	public static void PutData(this NetDataWriter writer, NetDataReader data, int len)
	{
		writer.Put(data.RawData, data.Position, len);
		data.SkipBytes(len);
	}
}
