// Stand-in for Unity Standard Assets' image effects (GlobalFog, ScreenSpaceAmbientOcclusion): components holding values, no rendering.
namespace UnityStandardAssets.ImageEffects
{
	public class GlobalFog : UnityEngine.MonoBehaviour { }

	public class ScreenSpaceAmbientOcclusion : UnityEngine.MonoBehaviour
	{
		public enum SSAOSamples { Low, Medium, High }
	}
}
