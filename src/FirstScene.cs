/*
 * Gates startup on the Android expansion (OBB) file being present. Start either marks the OBB as
 * found and hides obbFail, or shows obbFail, sends an analytics event and asks the Google Play
 * downloader to fetch the file. OnApplicationFocus checks the main OBB path again when the app
 * regains focus after a fetch has begun. Once the OBB counts as present, Update waits a few frames
 * and loads the "Misc" scene, recording the start time that LoadingComplite later turns into a
 * loading-duration report. OnGUI draws a diagnostic panel only while a downloader exists.
 */
using System.Collections.Generic;
using GooglePlayDownloader;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class FirstScene : MonoBehaviour {

	private float t;

	public GameObject obbFail;

	private IGooglePlayObbDownloader m_obbDownloader;

	private bool isObbInstance;

	private int skipUpdatedFrameCount;

	private bool startDownload;

	/// <summary>
	/// Stays 0 until Update starts loading "Misc", so LoadingComplite reports nothing before that.
	/// It is static, so the value survives the scene change that destroys this component.
	/// </summary>
	private static float startLoadSceneTime = 0;

	void Start () {
		t = nTime.Ms;
		if ( Validate.isObbExits() ) {
			isObbInstance = true;
			obbFail.SetActive(false);
			return;
		}
		obbFail.SetActive(true);
		Analytics.CustomEvent("Fails", new Dictionary<string,object>{
			{"OBB_Not_Found", SystemInfo.deviceName},{"obb_fail",1}
		});
		isObbInstance = false;
		m_obbDownloader = GooglePlayObbDownloadManager.GetGooglePlayObbDownloader();
		m_obbDownloader.PublicKey = GameType.GooglePlay_TangleData_String();
		// A null expansion path means there is nowhere to download to. The fetch is skipped and
		// startDownload stays false, and OnGUI then shows the external-storage message.
		if ( null == m_obbDownloader.GetExpansionFilePath() ) {
			return;
		}
		string mainPath = m_obbDownloader.GetMainOBBPath();
		string patchPath = m_obbDownloader.GetPatchOBBPath();
		Debug.Log("Obb file not found ( start download ) paths:, \n  mainPath: "+mainPath+"\n  patchPath: "+patchPath);
		m_obbDownloader.FetchOBB();
		startDownload = true;
	}

	void OnApplicationFocus(bool hasFocus) {
		Debug.Log("Focus cahnge "+ hasFocus + " time " + Time.time);
		// A non-empty main path after regaining focus is taken as a finished download:
		// startDownload is cleared and Update may load the scene. On failure the flag stays set,
		// so every later focus gain checks again.
		if ( hasFocus ) {
			if ( startDownload ) {
				string mainPath = m_obbDownloader.GetMainOBBPath();
				bool isFile = !string.IsNullOrEmpty(mainPath);
				if ( isFile ) {
					startDownload = false;
					Analytics.CustomEvent("Fails", new Dictionary<string,object>{
						{"obb_load_step__2_ok" , 1}
					});
					isObbInstance = true;
					obbFail.SetActive(false);
				}
				else {
					Analytics.CustomEvent("Fails", new Dictionary<string,object>{
						{"obb_load_step_2_fail", 1}
					});
				}
				string patchPath = m_obbDownloader.GetPatchOBBPath();
				Debug.Log("Obb exists: "+isObbInstance+" paths:, \n  mainPath: "+mainPath+"\n  patchPath: "+patchPath);
			}
		}
	}

	void Update () {
		if ( isObbInstance ) {
			// The counter is pre-incremented and keeps growing, so the equality holds on exactly
			// one frame: the fifth Update after the OBB was found. The scene load is therefore
			// issued once.
			if ( ++skipUpdatedFrameCount == 5 ) {
				startLoadSceneTime = nTime.Ms;
				SceneManager.LoadScene("Misc");
			}
		}
	}

	internal static void LoadingComplite() {
		// The > 1 test rules out the initial 0. The difference in ms is sent as seconds: start
		// 2000 and now 5500 gives 3.5.
		if ( startLoadSceneTime > 1 ) {
			AnaliticsWhere.SendMiscLoadingTime((nTime.Ms - startLoadSceneTime)/1000);
		}
	}

	void OnGUI() {
		if( null == m_obbDownloader )
			return;

		if( !GooglePlayObbDownloadManager.IsDownloaderAvailable() ) {
			GUI.Label(new Rect(10, 10, Screen.width-10, 20), "Use GooglePlayDownloader only on Android device!");
			return;
		}

		string expPath = m_obbDownloader.GetExpansionFilePath();
		if( null == expPath ) {
			GUI.Label(new Rect(10, 10, Screen.width-10, 20), "External storage is not available!");
		}
		else {
			string mainPath = m_obbDownloader.GetMainOBBPath();
			string patchPath = m_obbDownloader.GetPatchOBBPath();
			// Substring drops the expansion directory prefix, so only the file part after "..." is
			// shown.
			GUI.Label(new Rect(10, 10, Screen.width-10, 20), "Main = ..." + (null == mainPath ? " NOT AVAILABLE" : mainPath.Substring(expPath.Length)));
			GUI.Label(new Rect(10, 25, Screen.width-10, 20), "Patch = ..." + (null == patchPath ? " NOT AVAILABLE" : patchPath.Substring(expPath.Length)));

			// The fetch button appears only while either file is missing. Pressing it sets
			// startDownload so the focus handler checks the result.
			if ( mainPath == null || patchPath == null ) {
				if( GUI.Button(new Rect(10, 100, 200, 100), "Fetch OBBs") ){
					m_obbDownloader.FetchOBB();
					startDownload = true;
				}
			}
		}
		if ( GUI.Button(new Rect(10, 200, 200, 100), "Force Try load scene") ) {
			SceneManager.LoadScene("Misc");
		}
		if ( GUI.Button(new Rect(10, 300, 200, 100), "Open Log") ) {
			FindObjectOfType<Reporter>().doShow();
		}
	}
}
