/*
 * Decides which of two game builds is running and maps that choice to per-build settings: ads key,
 * in-app product names, receipt-validation key bytes and the store page to open. The build type is
 * found lazily from the application identifier and cached in _curType; in the editor it comes from
 * the scene component's editorTestGameType instead. An unrecognized identifier is reported as a
 * "Fails" analytics event and then treated as the BCO build. In debug builds, the P key can also
 * stall the main thread to test hang detection.
 */
using UnityEngine;
using UnityEngine.Analytics;

// ═══════════════════════════════════════════════════════════════
// Тип игры: MadOut2 BCO или MadOut2 Car Parking. Определяется по Application.identifier
// com.MadOut.BIG - BCO,   com.MadOut.CarParking - Car Parking
// ═══════════════════════════════════════════════════════════════
public class GameType : MonoBehaviour {
	public static GameType me;
    public static Type _curType;

	public enum Type{
		Unknow,
		MadOut2_BCO,
		MadOut_CarParking
	};

	public Type editorTestGameType;
	/// <summary>
	/// Once a known type is cached it is reused; in the editor, a value of Unknow is looked up
	/// again on each read.
	/// </summary>
	public static Type curType{
		get{
			if (_curType==Type.Unknow) {
				if(Application.isEditor) {
					_curType = GameObject.FindObjectOfType<GameType>().editorTestGameType;
				}else if(Application.identifier=="com.MadOut.BIG"){
					_curType = Type.MadOut2_BCO;
				}else if(Application.identifier=="com.MadOut.CarParking"){
					_curType = Type.MadOut_CarParking;
				}else{
					Debug.Log("Unknow Bundle ID: "+Application.identifier);
					Analytics.CustomEvent("Fails", new System.Collections.Generic.Dictionary<string, object>
                    {
                            { "UnknowId", Application.identifier }
                    });
                    // This fallback keeps curType from staying Unknow, so later reads skip
                    // detection.
                    _curType = Type.MadOut2_BCO;
				}
			}
			return _curType;
		}
	}

	void OnEnable(){
		me=this;
		// In the editor, the inspector choice overrides any type cached earlier.
		if(Application.isEditor) _curType=editorTestGameType;
	}

	// Для определения "виснет" ли приложение в закрытом билде, работает когда определен дебаг/профиль дебаг (всегда устанавливается в редакторе)
	// Простой способ проверки - нажимаем на клавиатуре P и ждем 8 секунд
	void Update(){
		if (Debug.isDebugBuild) {
			if(Input.GetKeyDown(KeyCode.P)){
				Debug.Log("Input.GetKeyDown(KeyCode.P), pause 10 secund");
				float cur_ms = nTime.Ms;
				float wait_10sec = 1000*8;
				// Blocks the main thread by sleeping in 10 ms steps until nTime.Ms has advanced by
				// 8000.
				while(nTime.Ms-cur_ms<wait_10sec){
					System.Threading.Thread.Sleep(10);
				}
			}
		}
	}

	/// <returns>AppodealAds App Key</returns>
	public static string AdsAppKey(){
		// Returns an empty string when the platform is neither Android nor iOS, and also for an
		// unknown type.
		if (curType==Type.MadOut2_BCO) {
			if(Platform.isAndroid()){
				return "APPODEAL_APP_KEY_BCO_ANDROID";
			}else if(Platform.isOS()){
				return "APPODEAL_APP_KEY_BCO_IOS";
			}
		}else if(curType==Type.MadOut_CarParking){
			if(Platform.isAndroid()){
				return "APPODEAL_APP_KEY_PARKING_ANDROID";
			}else if(Platform.isOS()){
				return "APPODEAL_APP_KEY_PARKING_IOS";
			}
		}else{
			Debug.LogError("Fail to GetAdsKey, because unknow AppID: "+curType);
		}

        return "";
	}

	/// <returns>App GooglePlay or AppStore InApp cache name for android and IOS. For example diamonds</returns>
	public static string InAppName(InApp.Type type){
		// Unknow returns its own fixed name; any other unmatched type or build logs an error and
		// returns an empty string.
		if (curType==Type.MadOut2_BCO) {
			if(type==InApp.Type.Diamonds){
				return "big.item";
			}else if(type==InApp.Type.Coins){
				return "big.coin";
			}else if(type==InApp.Type.RemoveAds){
				return "big.remove_ads";
			}else if(type==InApp.Type.Unknow){
				return "Unknow";
			}
		}else if(curType==Type.MadOut_CarParking){
			if(type==InApp.Type.Diamonds){
				return "park.diamond";
			}else if(type==InApp.Type.Coins){
				return "park.coin";
			}else if(type==InApp.Type.RemoveAds){
				return "park.remove_ads";
			}else if(type==InApp.Type.Unknow){
				return "Unknow";
			}
		}

		Debug.LogError("Fail to InAppPrefix, because unknow AppID: "+curType+" InAppType: "+type);
		return "";
	}
	
	/// <returns>GooglePlay Crypto key. Генерируется скриптом Product- > Download Receipt Validation Obfuscator </returns>
	public static byte[] GooglePlay_TangleData(){
		// Each build has its own encoded data, order table and key, which are passed together to
		// the Unity Purchasing security helper to get the key bytes; any other type yields null.
		if (curType==Type.MadOut2_BCO) {
			byte[] obfuscatedData=System.Convert.FromBase64String("GooglePlayTangleBCO0");
			int[] order = new int[] { 5,10,3,6,12,7,7,13,10,11,12,11,13,13,14 };
			int key = 187;

			return UnityEngine.Purchasing.Security.Obfuscator.DeObfuscate(obfuscatedData, order, key);

		}else if (curType==Type.MadOut_CarParking) {
			byte[] obfuscatedData=System.Convert.FromBase64String("GooglePlayTangleParking0");
			int[] order = new int[] { 4,4,6,4,5,13,6,8,10,11,13,11,12,13,14 };
			int key = 49;

			return UnityEngine.Purchasing.Security.Obfuscator.DeObfuscate(obfuscatedData, order, key);
		}else{
			Debug.LogError("Fail get GooglePlay_TangleData, because unknow AppID: "+curType);
			return null;
		}
	}

	public static string GooglePlay_TangleData_String(){
		byte[] obfuscatedData = GooglePlay_TangleData();
		// Re-encodes the decoded key bytes as Base64 text.
		return System.Convert.ToBase64String(obfuscatedData);
	}

	/// <returns>AppStore Crypto key. Генерируется скриптом Product- > Download Receipt Validation Obfuscator </returns>
	public static byte[] AppStore_TangleData(){
		// Uses the same scheme as GooglePlay_TangleData, with each build's App Store data.
		if (curType==Type.MadOut2_BCO) {
			byte[] obfuscatedData=System.Convert.FromBase64String("AppStoreTangleDataBCO000");
			int[] order = new int[] { 2,54,39,5,37,54,15,18,11,40,57,55,31,14,52,33,49,24,48,30,45,32,29,36,45,32,35,35,37,56,55,53,51,34,48,55,49,59,53,57,51,48,50,48,52,48,50,54,55,51,53,58,55,57,58,58,58,57,58,59,60 };
			int key = 81;

			return UnityEngine.Purchasing.Security.Obfuscator.DeObfuscate(obfuscatedData, order, key);
		}else if (curType==Type.MadOut_CarParking) {
			byte[] obfuscatedData=System.Convert.FromBase64String("AppStoreTangleParking000");
			int[] order = new int[] { 44,39,12,36,9,18,13,19,18,16,54,25,14,23,28,22,43,40,46,28,47,46,54,47,37,35,48,56,46,41,32,51,58,41,52,56,47,46,46,58,56,51,51,52,50,59,55,59,51,58,50,58,52,59,55,55,59,58,58,59,60 };
			int key = 230;

			return UnityEngine.Purchasing.Security.Obfuscator.DeObfuscate(obfuscatedData, order, key);
		}else{
			Debug.LogError("Fail get AppStore_TangleData, because unknow AppID: "+curType);
			return null;
		}
	}

	/// <summary>
	/// Переход на страницу приложения на Google Play или App Store
	/// </summary>
	public static void openApplicationWebSite(){
		// For BCO, the editor also opens the Steam page; Car Parking does nothing on Steam or in
		// the editor, and other platforms open nothing for either build.
		if (curType==Type.MadOut2_BCO) {
			if(Platform.isSteam() || Application.isEditor){
				Application.OpenURL("http://store.steampowered.com/app/586980");
			}else if(Platform.isAndroid()){
				Application.OpenURL("market://details?id=com.MadOut.BIG");
			}else if(Platform.isOS()){
				Application.OpenURL("itms-apps://itunes.apple.com/app/id1214765807");
			}
		}else if(curType==Type.MadOut_CarParking){
			if(Platform.isSteam() || Application.isEditor){
				return;
			}else if(Platform.isAndroid()){
				Application.OpenURL("market://details?id=com.MadOut.CarParking");
			}else if(Platform.isOS()){
				Application.OpenURL("itms-apps://itunes.apple.com/app/id1436384069");
			}
		}
	}


}
