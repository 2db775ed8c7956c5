// Stand-in for UnityEngine's Tree (the component of a tree-creator or SpeedTree prefab): nothing grows or is drawn.
namespace UnityEngine
{
	public sealed class Tree : Component { }
}
