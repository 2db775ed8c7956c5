using LiteNetLib.Utils;

// Per-object data of a map object (decal, wire, spawn point): saved by the editor as bytes, loaded back
// from them or from the map file's reader.
public interface MapProData
{
	/// <summary>
	/// Both LoadIt overloads read back what SaveIt writes, so their byte layouts must stay in step.
	/// </summary>
	byte[] SaveIt();
	void LoadIt(byte[] data);
	void LoadIt(NetDataReader reader);
}
