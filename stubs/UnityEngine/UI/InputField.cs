// Stand-in for UnityEngine.UI.InputField (text kept; no keyboard focus).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : UIBehaviour
	{
		public string text { get; set; } = "";
		public void ActivateInputField() { }
	}
}
