// Stand-in for Anti-Cheat Toolkit's ObscuredInt: a plain int that keeps its value (no encryption).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		/// <summary>
		/// Unlike the toolkit's type, no check here tells the cheating detector when this value is
		/// changed in memory.
		/// </summary>
		readonly int value;

		ObscuredInt(int value) { this.value = value; }

		public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
		public static implicit operator int(ObscuredInt v) => v.value;
		public static ObscuredInt operator ++(ObscuredInt v) => new ObscuredInt(v.value + 1);
		public static ObscuredInt operator --(ObscuredInt v) => new ObscuredInt(v.value - 1);
		public static bool operator ==(ObscuredInt a, ObscuredInt b) => a.value == b.value;
		public static bool operator !=(ObscuredInt a, ObscuredInt b) => a.value != b.value;

		public bool Equals(ObscuredInt other) => value == other.value;
		public override bool Equals(object obj) => obj is ObscuredInt o && Equals(o);
		public override int GetHashCode() => value.GetHashCode();
		public override string ToString() => value.ToString();
	}
}
