// Stand-in for UnityEngine.UI.Text and UnityEngine's TextGenerator (plain sizes: width = chars x fontSize x 0.5).
namespace UnityEngine
{
	public struct TextGenerationSettings
	{
		public int fontSize;
		public Vector2 generationExtents;
	}

	public sealed class TextGenerator
	{
		public float GetPreferredWidth(string str, TextGenerationSettings settings) => UI.Text.Width(str, settings.fontSize);
	}
}

namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public virtual string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public virtual float preferredWidth => Width(text, fontSize);

		public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings { fontSize = fontSize, generationExtents = extents };

		/// <summary>
		/// Each character counts as half of fontSize, so 10 characters at 14 give 70, whereas Unity
		/// measures the font's glyphs.
		/// </summary>
		internal static float Width(string s, int fontSize) => (s ?? "").Length * fontSize * 0.5f;
	}
}
