/*
 * Extension methods on BinaryWriter and BinaryReader that write and read Unity values field by
 * field, with no type tags. Because nothing marks what was written, each read must use the
 * matching method in the same order as the writes. Besides full-precision floats there are compact
 * forms. Float01_byte stores 0..1 in one byte. Vec3_Byte and Vec3_Short store each component as a
 * byte or a short, scaled by a caller-given range that both sides must agree on.
 */
using System.IO;
using UnityEngine;

public static class hBinaryWriter
{
    public static void Byte(this BinaryWriter writer, byte val)
    {
        writer.Write(val);
    }

    public static void Char(this BinaryWriter writer, char val)
    {
        writer.Write(val);
    }

    public static void String(this BinaryWriter writer, string val)
    {
        // BinaryWriter prefixes the string with its byte length as a 7-bit variable-length
        // integer, so BinaryReader.ReadString can read it back.
        writer.Write(val);
    }

    public static void Float(this BinaryWriter writer, float val)
    {
        writer.Write(val);
    }

    public static void Bool(this BinaryWriter writer, bool val)
    {
        writer.Write(val);
    }

    public static void Float01_byte(this BinaryWriter writer, float val)
    {
        // Clamping keeps the cast within 0..255 for inputs outside 0..1. The cast truncates, so
        // 0.5 becomes 127.5, then 127, and is read back as 127/255 ≈ 0.498.
        val = Mathf.Clamp01(val);
        byte b = (byte)(val * 255);
        writer.Write(b);
    }
    //--------------------- reader ---------------------

    public static bool Bool(this BinaryReader reader)
    {
        return reader.ReadBoolean();
    }

    public static int Int(this BinaryReader reader)
    {
        return reader.ReadInt32();
    }

    public static byte Byte(this BinaryReader reader)
    {
        return reader.ReadByte();
    }

    public static char Char(this BinaryReader reader)
    {
        return reader.ReadChar();
    }

    public static float Float(this BinaryReader reader)
    {
        return reader.ReadSingle();
    }

    public static float Float01_byte(this BinaryReader reader)
    {
        byte b = reader.ReadByte();
        float v = (float)b;
        v /= 255;
        return v;
    }
    public static void Int(this BinaryWriter writer, int val)
    {
        writer.Write(val);
    }

    public static void Short(this BinaryWriter writer, short val)
    {
        writer.Write(val);
    }
    public static void ByteArray(this BinaryWriter writer, byte[] val)
    {
        // Only the raw bytes are written, with no length, so the reader has to know the count.
        writer.Write(val);
    }
    public static void Vec3(this BinaryWriter writer, Vector3 val)
    {
        writer.Write(val.x);
        writer.Write(val.y);
        writer.Write(val.z);
    }

    public static void Color32(this BinaryWriter writer, Color32 val)
    {
        writer.Write(val.r);
        writer.Write(val.g);
        writer.Write(val.b);
        writer.Write(val.a);
    }

    public static void Vec2(this BinaryWriter writer, Vector2 val)
    {
        writer.Write(val.x);
        writer.Write(val.y);
    }

    /// <summary>
    /// Each component costs one byte instead of four; FloatToByte gives the mapping and its
    /// precision.
    /// </summary>
    public static void Vec3_Byte(this BinaryWriter writer, Vector3 val, float maxDist)
    {
        writer.Byte(FloatToByte(val.x, maxDist));
        writer.Byte(FloatToByte(val.y, maxDist));
        writer.Byte(FloatToByte(val.z, maxDist));
    }


    public static void Vec3_Short(this BinaryWriter writer, Vector3 val, float maxDist)
    {
        writer.Short(FloatToShort(val.x, maxDist));
        writer.Short(FloatToShort(val.y, maxDist));
        writer.Short(FloatToShort(val.z, maxDist));
    }

    public static byte FloatToByte(float f1, float maxVal)
    {
        // Maps -maxVal..maxVal onto 0..254, with 127 as zero, and truncates. For example, f1 = 5
        // and maxVal = 10 give 0.5, then 190.5, stored as 190; ByteToFloat turns that into
        // 63/127*10 ≈ 4.96. Nothing clamps here, so f1 should stay within ±maxVal and maxVal must
        // be nonzero.
        var v = f1 / maxVal;
        v = 127 + v * 127;
        return (byte)v;
    }
    static short FloatToShort(float f1, float maxVal)
    {
        // Scales to -32767..32767 and truncates toward zero: 2.5 with maxVal 10 gives 8191.75,
        // stored as 8191, read back as about 2.4998. Values beyond ±maxVal are not clamped.
        var v = (f1 / maxVal * short.MaxValue);
        return (short)v;
    }

    public static float ByteToFloat(byte v, float maxVal)
    {
        return ((float)(((float)v - 127) / 127) * maxVal);
    }

    static float ShortToFloat(short v, float maxVal)
    {
        return ((float)v / short.MaxValue * maxVal);
    }



    public static void Vec3(this BinaryReader reader, ref Vector3 val)
    {
        // Overwrites the fields of the caller's struct in place rather than returning a new value.
        val.x = reader.ReadSingle();
        val.y = reader.ReadSingle();
        val.z = reader.ReadSingle();
    }

    public static void Vec2(this BinaryReader reader, ref Vector2 val)
    {
        val.x = reader.ReadSingle();
        val.y = reader.ReadSingle();
    }

    public static void Color32(this BinaryReader reader, ref Color32 val)
    {
        val.r = reader.ReadByte();
        val.g = reader.ReadByte();
        val.b = reader.ReadByte();
        val.a = reader.ReadByte();
    }

    public static Vector3 Vec3(this BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public static Color32 Color32(this BinaryReader reader)
    {
        byte r = reader.ReadByte();
        byte g = reader.ReadByte();
        byte b = reader.ReadByte();
        byte a = reader.ReadByte();
        return new Color32(r, g, b, a);
    }

    public static Vector2 Vec2(this BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        return new Vector2(x, y);
    }



    public static Vector3 Vec3_Byte(this BinaryReader reader, float maxDist)
    {
        float x = ByteToFloat(reader.ReadByte(), maxDist);
        float y = ByteToFloat(reader.ReadByte(), maxDist);
        float z = ByteToFloat(reader.ReadByte(), maxDist);
        return new Vector3(x, y, z);
    }

    public static Vector3 Vec3_Short(this BinaryReader reader, float maxDist)
    {
        // Applies the same inverse scaling as ShortToFloat, written out inline for each component.
        float x = (float)reader.ReadInt16() / short.MaxValue * maxDist;
        float y = (float)reader.ReadInt16() / short.MaxValue * maxDist;
        float z = (float)reader.ReadInt16() / short.MaxValue * maxDist;
        return new Vector3(x, y, z);
    }


    public static void Quat(this BinaryWriter writer, Quaternion val)
    {
        // w comes before x, y and z; the Quat reader reads in this same order.
        writer.Write(val.w);
        writer.Write(val.x);
        writer.Write(val.y);
        writer.Write(val.z);
    }

    public static void Quat(this BinaryReader reader, ref Quaternion val)
    {
        val.w = reader.ReadSingle();
        val.x = reader.ReadSingle();
        val.y = reader.ReadSingle();
        val.z = reader.ReadSingle();
    }
}
