// Stand-in for PlayMaker's FSM variables (FsmBool, FsmFloat, FsmString): values that keep what is set.
namespace HutongGames.PlayMaker
{
	[System.Serializable]
	public class FsmBool
	{
		public bool Value;
		public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
	}

	[System.Serializable]
	public class FsmFloat
	{
		public float Value;
		public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
	}

	[System.Serializable]
	public class FsmString
	{
		public string Value;
		public static implicit operator FsmString(string value) => new FsmString { Value = value };
	}
}
