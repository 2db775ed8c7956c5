// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI (text and colour kept, nothing drawn).
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : Graphic
	{
		public virtual string text { get; set; } = "";
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
