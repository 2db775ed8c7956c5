/*
 * Answers platform questions from Application.platform: desktop players count as both Steam and
 * PC, Android and iPhone count as battery powered, and the exit-button and rewarded-ad switches
 * follow the Steam check. In the editor the platform is an editor value, so none of the player
 * checks match.
 */
using UnityEngine;

public static class Platform {
  static string _projName;

  public static bool isNeedExitButton() {
		if (isSteam()) return true;
		return false;
	}

	public static bool isSupportsRewardedAds() {
		if (isSteam()) return false;
		return true;		
	}

	public static bool isWorkOnBattarey() {
		return isAndroid() || isOS();
	}
	public static bool isAndroid() { return Application.platform == RuntimePlatform.Android; }
  public static bool isOS() {  return Application.platform == RuntimePlatform.IPhonePlayer; }


  public static bool isSteam() {
    return isWin() || isLinux() || isOSX();
  }

  public static bool isPC() {
    return isWin() || isLinux() || isOSX();
  }

  public static bool isWin() {  return Application.platform == RuntimePlatform.WindowsPlayer; }
  public static bool isLinux() {  return Application.platform == RuntimePlatform.LinuxPlayer; }
  public static bool isOSX() {    return Application.platform == RuntimePlatform.OSXPlayer;  }

  public static bool isWebGL() {  return Application.platform == RuntimePlatform.WebGLPlayer;  }

  public static bool isEditor()  {    return Application.isEditor;  }

  internal static bool isServerProject_InEditor() {
    return false;
  }

  internal static bool isAndroidPoroject_InEditor() {
    return false;
  }

  public static string GetProjectName() {
    if (_projName == null) {
      // Takes the second-to-last path segment, the folder holding the data folder; a/b/Game/Assets
      // gives Game, and the result is cached after the first call.
      var fas = Application.dataPath.Split('/');
      _projName = fas[fas.Length-2];
    }
    return _projName;
  }
}
