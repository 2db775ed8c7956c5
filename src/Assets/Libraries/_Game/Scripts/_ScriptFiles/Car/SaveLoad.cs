using System.Xml;

// A component that writes its state into, or reads it from, the saved XML of its car or player.
public interface SaveLoad
{
	void SaveLoad(XmlElement el, bool isSave);
}
