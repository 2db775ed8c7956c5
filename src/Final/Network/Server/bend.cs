/*
 * Static helper for a Unity client that builds REST endpoint addresses from one base URL and sends
 * JSON bodies by POST. The base URL is a local server in the editor and a remote one in builds.
 * Request polls the web request until it finishes, then returns the response text, or logs the
 * error and returns null.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

public class bend
{
    public static string action_up_game = "update_game";
    public static string secret_key = "<SECRET_KEY>";

    public enum LogType
    {
        All,
        Info,
        Warning,
        Error,
        Exception,
        None
    }

    public static LogType curLogType = LogType.Warning;
    public static bool isLog(LogType type)
    {
        // Compares by declaration order: with the default Warning, Info returns false and Error
        // returns true; None, being last, always passes.
        return type >= curLogType;
    }

    public static string server_url
    {
        get
        {
            if (Application.isEditor)
                return "http://localhost:8080/";
            else
                return "https://203.0.113.10:8080/";
        }
    }
    public static string page_login
    {
        get
        {
            return server_url + "rest/login/";
        }
    }
    public static string page_check_state
    {
        get
        {
            return server_url + "rest/check_state/";
        }
    }
    public static string page_register
    {
        get
        {
            return server_url + "rest/register/";
        }
    }
    public static string page_session_begin
    {
        get
        {
            return server_url + "rest/session_begin/";
        }
    }
    public static string page_stat
    {
        get
        {
            return server_url + "rest/stat_data/";
        }
    }

    internal static async Task<string> Request(string url, string strData, int timeOut = 10)
    {
        var data = Encoding.UTF8.GetBytes(strData);

        var www = new UnityWebRequest(url, "POST");
        www.uploadHandler = new UploadHandlerRaw(data);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");
        www.timeout = timeOut;

        var req = www.SendWebRequest();
        // Each check yields for 10 ms, so completion is noticed up to about that late.
        while (!req.isDone)
        {
            await Task.Delay(10);
        }

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogError("Request Error: " + www.error + ", fullCode: \n " + www.downloadHandler.text);
            // Null is the only failure signal, so callers must check for it.
            return null;
        }

        return www.downloadHandler.text;
    }
}
