// Stand-in for PlayMaker's action attributes (Tooltip, ActionCategory): markers only, no editor.
using System;

namespace HutongGames.PlayMaker
{
	public enum ActionCategory { Audio }

	public sealed class ActionCategoryAttribute : Attribute
	{
		public readonly ActionCategory category;
		public ActionCategoryAttribute(ActionCategory category) { this.category = category; }
	}

	public sealed class TooltipAttribute : Attribute
	{
		public readonly string text;
		public TooltipAttribute(string text) { this.text = text; }
	}
}
