// Stand-in for Unity Standard Assets' Water component: keeps its water mode, draws nothing.
namespace UnityStandardAssets.Water
{
	public class Water : UnityEngine.MonoBehaviour
	{
		public enum WaterMode { Simple, Reflective, Refractive }

		public WaterMode waterMode = WaterMode.Refractive;
	}
}
