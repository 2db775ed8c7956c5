// Stand-in for UnityEngine.UI's Graphic, Image and RawImage (values kept, nothing drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material defaultMat;
		Material mat;

		public virtual Color color { get; set; } = Color.white;
		// Unset, it gives the shared default UI material, as Unity does.
		public virtual Material material
		{
			get
			{
				if (mat != null) return mat;
				if (defaultMat == null) defaultMat = new Material(Shader.Find("UI/Default"));
				return defaultMat;
			}
			set => mat = value;
		}
		// Graphics live on RectTransforms; a plain Transform is upgraded on first use.
		public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}
}
