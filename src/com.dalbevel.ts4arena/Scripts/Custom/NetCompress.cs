/*
 * Packs transform data into small fixed-size forms for sending through UNET's NetworkWriter and
 * NetworkReader. Float2Byte and Byte2Float map a value in [-1,1] to one byte and back, and Rot
 * stores Euler angles as one byte per axis and reads them back as a quaternion. Pose places a
 * position on a 16×16 grid of 500-unit cells over ±4000 on x and z, storing a cell byte plus three
 * ushort offsets, with y limited to ±250; the static corner table built by initArr is shared by
 * its encode and decode paths. Rotation packs a quaternion into one uint by dropping its largest
 * component. Each writer must be matched by the reader that takes the fields in the same order.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class NetCompress
{
    /// <summary>
    /// Shifts the clamped value from [-1,1] to [0,1] and truncates its scale to 0..255. 0 gives
    /// 127.5, which truncates to 127, and Byte2Float returns that as about -0.0039, so zero does
    /// not round-trip exactly.
    /// </summary>
    public static byte Float2Byte(float f)
    {
        f = Mathf.Clamp(f, -1, 1) * 0.5f + 0.5f;
        int i = (int)(f * 255);
        return (byte)System.Math.Max(0, System.Math.Min(i, 255));
    }

    public static float Byte2Float(byte f)
    {
        // Inverse scale: 0 gives -1 and 255 gives 1, with a step of about 0.0078.
        return ((float)f / 255 * 2 - 1);
    }

    public struct Rot
    {
        /// <summary>
        /// Writes three bytes, one per Euler axis, scaling 0..360 degrees onto 0..255 (about 1.41
        /// degrees per step) with truncation, so 90 becomes 63 and reads back as about 88.9. The
        /// vector is passed by ref but not changed.
        /// </summary>
        public static void Write(ref Vector3 rot_euler, NetworkWriter writer)
        {
            writer.Write((byte)(rot_euler.x * (255f / 360f)));
            writer.Write((byte)(rot_euler.y * (255f / 360f)));
            writer.Write((byte)(rot_euler.z * (255f / 360f)));
        }

        /// <summary>
        /// Reads the bytes in the x, y, z order Write used and rebuilds the rotation with
        /// Quaternion.Euler.
        /// </summary>
        public static void Read(NetworkReader reader, out Quaternion rot)
        {
            float x = reader.ReadByte() * (360f / 255f);
            float y = reader.ReadByte() * (360f / 255f);
            float z = reader.ReadByte() * (360f / 255f);
            rot = Quaternion.Euler(x, y, z);
        }
    }

    /// <summary>
    /// Fixed-point position: the cell byte picks a 500×500 square on x/z, x and z hold the offset
    /// inside that square, and y holds height over the whole ±250 band.
    /// </summary>
    public struct Pose
    {
        const int seg_count = 16;
        const float max_range = 4000f;
        const int max_val = ushort.MaxValue;
        const float max_y_range = 250;
        /// <summary>
        /// 4000/8 = 500 units, so 16 cells cover the full -4000..4000 span on each axis.
        /// </summary>
        const float sector_size = max_range / 8;
        /// <summary>
        /// 65535/500 ≈ 131.07 steps per unit, a resolution of about 0.0076 units inside a cell.
        /// </summary>
        const float sector_2_ushort = max_val / sector_size;
        const float ushort_2_sector = 1 / sector_2_ushort;
        /// <summary>
        /// Y spans 500 units (-250..250) with the same 65535 steps, so it has the same resolution.
        /// </summary>
        const float y_2_ushort = max_val / (max_y_range * 2);
        const float ushort_2_y = 1 / y_2_ushort;


        public ushort x;
        public ushort y;
        public ushort z;
        /// <summary>
        /// Row-major cell number zz*16+xx; at most 255, so it fits in a byte.
        /// </summary>
        public byte index; //sector


        public Vector3 pose
        {
            get { return Read(); }
            set { Write(value); }
        }


        public static Pose New(Vector3 val) { var p = new Pose(); p.Write(val); return p; }

        /// <summary>
        /// Adds the scaled x and z offsets to the cell corner looked up by index; y is shifted back
        /// down by 250 because WriteData stored it as pos.y + 250.
        /// </summary>
        public Vector3 Read()
        {
            Vector2 offset = index_2_secotor[index];
            var v = new Vector3(offset.x, y * ushort_2_y - max_y_range, offset.y);
            v.x += x * ushort_2_sector;
            v.z += z * ushort_2_sector;

            return v;
        }



        /// <summary>
        /// Encodes pos via WriteData, then writes x, y, z as ushorts and index as a byte; ReadPos
        /// reads them in this same order.
        /// </summary>
        public static void WritePos(ref Vector3 pos, NetworkWriter writer)
        {


            ushort x;
            ushort y;
            ushort z;
            byte index;

            Pose.WriteData(pos, out x, out y, out z, out index);

            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
            writer.Write(index);
        }

        /// <summary>
        /// Same decode as Read, taking the fields from the stream instead of from a Pose.
        /// </summary>
        public static Vector3 ReadPos(NetworkReader reader)
        {
            ushort x = reader.ReadUInt16();
            ushort y = reader.ReadUInt16();
            ushort z = reader.ReadUInt16();
            byte index = reader.ReadByte();

            Vector2 offset = index_2_secotor[index];
            var v = new Vector3(offset.x, y * ushort_2_y - max_y_range, offset.y);
            v.x += x * ushort_2_sector;
            v.z += z * ushort_2_sector;

            return v;
        }


        public void Write(Vector3 pos)
        {
            WriteData(pos, out x, out y, out z, out index);

        }

        /// <summary>
        /// Works on a copy of pos: clamps it to the encodable box, finds the cell, subtracts the
        /// cell corner and scales the remainder. Example x = 1234.5: (int)5234.5 / 500 = 10, the
        /// corner x is 1000, and 234.5 × 131.07 truncates to 30735, which Read turns back into
        /// about 1234.49.
        /// </summary>
        public static void WriteData(Vector3 pos, out ushort x, out ushort y, out ushort z, out byte index)
        {
            //clamping the values just in case something gets out of bounds....
            if (pos.y > max_y_range) { pos.y = max_y_range; } else if (pos.y < -max_y_range) { pos.y = -max_y_range; }
            if (pos.x > max_range) { pos.x = max_range; } else if (pos.x < -max_range) { pos.x = -max_range; }
            if (pos.z > max_range) { pos.z = max_range; } else if (pos.z < -max_range) { pos.z = -max_range; }


            //Step.2: get the file (columb,row) index
            int xx = ((int)(max_range + pos.x) / (int)sector_size);
            // At exactly +4000 the division gives 16, one past the last cell, so it is pulled back
            // to cell 15, where the remainder of 500 encodes to 65535.
            if (xx == seg_count)
            {
                xx = (seg_count - 1);
            }
            int zz = ((int)(max_range + pos.z) / (int)sector_size);
            if (zz == seg_count)
            {
                zz = (seg_count - 1);
            }


            //The section index, basically a unique identefier for the closest well known point for the given location
            int section = (zz * seg_count + xx);

            //none vital
            index = (byte)section;

            //vital
            Vector2 offset = index_2_secotor[section];


            //offset original position from sector "origin" to get the offset values from it.
            pos.x -= offset.x;
            // The table's y component holds the cell's z corner. After both subtractions each
            // remainder is non-negative because the chosen corner never exceeds the clamped
            // coordinate.
            pos.z -= offset.y;

            //just to be safe
            if (pos.x > sector_size) { pos.x = sector_size; }
            // Only the upper bound needs a cap; a remainder of 500 arises at +4000, where the last
            // cell is reused.
            if (pos.z > sector_size) { pos.z = sector_size; }



            x = (ushort)(pos.x * sector_2_ushort);
            // Y is shifted from -250..250 to 0..500 before scaling, so -250 gives 0 and 250 gives
            // 65535.
            y = (ushort)(((pos.y + max_y_range)) * y_2_ushort);
            z = (ushort)(pos.z * sector_2_ushort);
        }


        /// <summary>
        /// Same per-axis cell computation WriteData uses, returning 0..15 for inputs within ±4000;
        /// -4000 gives 0 and +4000 gives 15.
        /// </summary>
        public static int GetSector(float v)
        {
            int x = ((int)(max_range + v) / (int)sector_size);
            if (x == seg_count)
            {
                return (seg_count - 1);
            }
            else
            {
                return x;
            }
        }

        /// <summary>
        /// Fills the 256-entry corner table with row i on z and column j on x, so entry i*16+j is
        /// (j*500-4000, i*500-4000); entry 17 is (-3500, -3500).
        /// </summary>
        private static Vector2[] initArr()
        {
            Vector2[] arr = new Vector2[seg_count * seg_count];

            for (int i = 0; i < seg_count; i++)
            {
                for (int j = 0; j < seg_count; j++)
                {
                    int index = (i * seg_count + j);
                    arr[index] = new Vector2(j * sector_size - max_range, i * sector_size - max_range);// rounding as code will not make sense

                }
            }

            return arr;
        }
        /// <summary>
        /// Built once by the static initializer and read by WriteData, Read and ReadPos.
        /// </summary>
        private static Vector2[] index_2_secotor = initArr();
    }

    public static class Rotation
    {
        /// <summary>
        /// About 1/√2: in a unit quaternion, once the largest component is removed each remaining
        /// one has magnitude at most 1/√2, so this range covers them.
        /// </summary>
        private const float Minimum = -0.70710653f;
        private const float Maximum = 0.70710653f;

        /// <summary>
        /// With w largest and x, y, z zero, each field encodes to 512, giving
        /// (3&lt;&lt;30)|(512&lt;&lt;20)|(512&lt;&lt;10)|512.
        /// </summary>
        public static uint Identity = Compress(Quaternion.identity);

        public static uint Compress(Quaternion rotation)
        {
            var rabs = Mathf.Abs(rotation.x);
            var rfabs = Mathf.Abs(rotation.y);
            var rrabs = Mathf.Abs(rotation.z);
            var riabs = Mathf.Abs(rotation.w);


            // 'Assume first component is the largest'
            var largest = new LargestComponent(ComponentType.X, rabs);

            // Find the component with the largest absolute value
            if (rfabs > largest.Value)
            {
                // Strict comparisons mean ties keep the earlier component in x, y, z, w order.
                largest.Value = rfabs;
                largest.ComponentType = ComponentType.Y;
            }

            if (rrabs > largest.Value)
            {
                largest.Value = rrabs;
                largest.ComponentType = ComponentType.Z;
            }

            if (riabs > largest.Value)
            {
                largest.Value = riabs;
                largest.ComponentType = ComponentType.W;
            }

            var a = 0.0f;
            var b = 0.0f;
            var c = 0.0f;

            // q and -q are the same rotation, so the kept three are negated when the largest is
            // negative; the dropped component is then non-negative and can be rebuilt with a
            // positive square root.
            switch (largest.ComponentType)
            {
                case ComponentType.X:
                    if (rotation.x >= 0)
                    {
                        a = rotation.y;
                        b = rotation.z;
                        c = rotation.w;
                    }
                    else
                    {
                        a = -rotation.y;
                        b = -rotation.z;
                        c = -rotation.w;
                    }

                    break;
                case ComponentType.Y:
                    if (rotation.y >= 0)
                    {
                        a = rotation.x;
                        b = rotation.z;
                        c = rotation.w;
                    }
                    else
                    {
                        a = -rotation.x;
                        b = -rotation.z;
                        c = -rotation.w;
                    }

                    break;
                case ComponentType.Z:
                    if (rotation.z >= 0)
                    {
                        a = rotation.x;
                        b = rotation.y;
                        c = rotation.w;
                    }
                    else
                    {
                        a = -rotation.x;
                        b = -rotation.y;
                        c = -rotation.w;
                    }

                    break;
                case ComponentType.W:
                    if (rotation.w >= 0)
                    {
                        a = rotation.x;
                        b = rotation.y;
                        c = rotation.z;
                    }
                    else
                    {
                        a = -rotation.x;
                        b = -rotation.y;
                        c = -rotation.z;
                    }

                    break;
                default:
                    throw new System.ArgumentOutOfRangeException($"Unknown rotation component type: {largest.ComponentType}");
            }

            // Maps each kept value from [Minimum, Maximum] onto [0,1].
            var an = (a - Minimum) / (Maximum - Minimum);
            var bn = (b - Minimum) / (Maximum - Minimum);
            var cn = (c - Minimum) / (Maximum - Minimum);

            // Scales to 1024 steps with round-half-up; a value at exactly Maximum would give 1024,
            // so Min keeps it within 10 bits.
            var ai = (uint)Mathf.Min(Mathf.FloorToInt((an * 1024.0f) + 0.5f), 1023);
            var bi = (uint)Mathf.Min(Mathf.FloorToInt((bn * 1024.0f) + 0.5f), 1023);
            var ci = (uint)Mathf.Min(Mathf.FloorToInt((cn * 1024.0f) + 0.5f), 1023);

            // Layout: bits 30–31 hold the dropped component, 20–29 a, 10–19 b, 0–9 c.
            return ((uint)largest.ComponentType << 30) | (ai << 20) | (bi << 10) | ci;
        }

        /// <summary>
        /// Unpacks the tag and three 10-bit fields, rescales them to [Minimum, Maximum], puts them
        /// in the slots other than the tagged one, and rebuilds that one as the positive root of 1
        /// minus the others' squares. Each field step is about 0.0014.
        /// </summary>
        public static Quaternion Decompress(uint compressedRotation)
        {
            var type = (ComponentType)(compressedRotation >> 30);

            var ai = (compressedRotation >> 20) & 0x000003ff;
            var bi = (compressedRotation >> 10) & 0x000003ff;
            var ci = (compressedRotation) & 0x000003ff;

            // Divides by 1024 to mirror the scale in Compress, so 512 maps back to about 0.
            var an = (ai / 1024.0f) * (Maximum - Minimum) + Minimum;
            var bn = (bi / 1024.0f) * (Maximum - Minimum) + Minimum;
            var cn = (ci / 1024.0f) * (Maximum - Minimum) + Minimum;

            var quaternion = new Quaternion();

            switch (type)
            {
                case ComponentType.X:
                    quaternion.y = an;
                    quaternion.z = bn;
                    quaternion.w = cn;
                    quaternion.x = Mathf.Sqrt(1f - quaternion.y * quaternion.y - quaternion.z * quaternion.z - quaternion.w * quaternion.w);
                    break;
                case ComponentType.Y:
                    quaternion.x = an;
                    quaternion.z = bn;
                    quaternion.w = cn;
                    quaternion.y = Mathf.Sqrt(1f - quaternion.x * quaternion.x - quaternion.z * quaternion.z - quaternion.w * quaternion.w);
                    break;
                case ComponentType.Z:
                    quaternion.x = an;
                    quaternion.y = bn;
                    quaternion.w = cn;
                    quaternion.z = Mathf.Sqrt(1f - quaternion.x * quaternion.x - quaternion.y * quaternion.y - quaternion.w * quaternion.w);
                    break;
                case ComponentType.W:
                    quaternion.x = an;
                    quaternion.y = bn;
                    quaternion.z = cn;
                    quaternion.w = Mathf.Sqrt(1f - quaternion.x * quaternion.x - quaternion.y * quaternion.y - quaternion.z * quaternion.z);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException($"Unknown rotation component type: {type}");
            }

            return quaternion;
        }

        /// <summary>
        /// Running maximum used while scanning the four absolute values.
        /// </summary>
        private struct LargestComponent
        {
            public ComponentType ComponentType;
            public float Value;

            public LargestComponent(ComponentType componentType, float value)
            {
                ComponentType = componentType;
                Value = value;
            }
        }

        /// <summary>
        /// Backed by uint so the value can be shifted straight into the top two bits.
        /// </summary>
        private enum ComponentType : uint
        {
            X = 0,
            Y = 1,
            Z = 2,
            W = 3
        }
    }
}
