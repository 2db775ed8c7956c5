/*
 * Stores the player nickname in PlayerPrefs and shows it in an InputField. ReadNikName checks, in
 * order: a debug-build "nikName" argument, a fixed name for an Android project in the editor, then
 * the stored value. On first read it seeds the stored value from the machine name, cut to 30
 * characters. NikNameChanget saves a non-empty changed edit and, for an online client, sends it
 * through the first user's input when that input has authority.
 */
#pragma warning disable CS0169, CS0649, CC0021, CS0168
using UnityEngine;
using UnityEngine.UI;

public class NetUI_NikName : MonoBehaviour
{
	const string nik_name_key = "OnlineNikName";
	public InputField nikName;

	void Start()
	{
		nikName.text = ReadNikName();
	}

	static void ReadDefNikName()
	{
		var nik = System.Environment.MachineName;
		if (string.IsNullOrEmpty(nik))
			nik = "NikName";
		if(nik.Length > 30)
			nik = nik.Substring(0, 30);

		PlayerPrefs.SetString(nik_name_key, nik);
		PlayerPrefs.Save();
	}

	internal static string ReadNikName()
	{
		if (Debug.isDebugBuild)
		{
			var nickName = ArgParcer.GetArgValue("nikName");
			if (nickName.isExists && !string.IsNullOrEmpty(nickName.strValue))
				return nickName.strValue;
		}

		if(Platform.isAndroidPoroject_InEditor())
			return "Editor_Android";

		if (!PlayerPrefs.HasKey(nik_name_key))
		{
			ReadDefNikName();
		}
		return PlayerPrefs.GetString(nik_name_key);
	}

	public void NikNameChanget()
	{
		var old = ReadNikName();
		var _new = nikName.text;

		if (string.IsNullOrEmpty(_new) || old == _new)
			return;

		Debug.Log("Change NikName: " + _new);

		PlayerPrefs.SetString(nik_name_key, _new);
		PlayerPrefs.Save();

		if (NetManager.isOnlineClient)
		{
			InputControl inputSpectator = InputControl.GetFirstUser();
			if (inputSpectator && inputSpectator.netInput.hasAuthority)
				inputSpectator.netInput.Cmd_InitNikName(_new, " renamed from: "+old);
		}
	}

	public void PressOnTextField()
	{
		nikName.ActivateInputField();
	}

}
