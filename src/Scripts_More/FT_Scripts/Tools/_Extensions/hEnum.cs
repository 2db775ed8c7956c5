using System;

// Enum helpers for values saved as text (settings, XML, remote names).
public static class hEnum
{
	// The enum value named by str (any case, or its number); defValue when str names none.
	public static T ToEnum<T>(this string str, T defValue = default) where T : struct, Enum
	{
		T result;
		if (string.IsNullOrEmpty(str) || !Enum.TryParse(str.Trim(), true, out result))
			return defValue;
		return result;
	}

	// The enum value named by str; throws when str names none.
	public static T Parse<T>(string str) where T : struct, Enum
	{
		return (T)Enum.Parse(typeof(T), str, true);
	}

	public static T[] GetValues<T>() where T : struct, Enum
	{
		return (T[])Enum.GetValues(typeof(T));
	}

	public static string[] GetStringValues<T>() where T : struct, Enum
	{
		return Enum.GetNames(typeof(T));
	}
}
