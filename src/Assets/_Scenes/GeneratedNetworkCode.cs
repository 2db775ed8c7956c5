using UnityEngine.Networking;

// The UNet weaver's readers and writers of the structs that Commands and Rpcs carry (its output, not in the sources):
// a struct travels as its serialisable fields in order.
public class GeneratedNetworkCode
{
	public static void _WriteSitID_Sitdown(NetworkWriter writer, Sitdown.SitID value)
	{
		writer.Write(value.isLeft);
		writer.Write(value.zIndex);
	}

	public static Sitdown.SitID _ReadSitID_Sitdown(NetworkReader reader)
	{
		Sitdown.SitID value = new Sitdown.SitID();
		value.isLeft = reader.ReadBoolean();
		value.zIndex = reader.ReadByte();
		return value;
	}
}
