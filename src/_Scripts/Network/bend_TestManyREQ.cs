/*
 * Provides load-testing and HTTP helpers. Setting addNewList fires addCount Req calls on the next
 * Update, each sending the same string to the main server's /test/ path through RequestUDP and
 * logging the result when isError is 0. RequestPost and Request wrap UnityWebRequest as awaitable
 * tasks by polling the operation every 10 ms, returning the response text, or logging and
 * returning null on a network or HTTP error.
 */
using UnityEngine;

public class bend_TestManyREQ : MonoBehaviour
{
    public bool addNewList = false;
    public int addCount = 1;

    public string remoteIP = "203.0.113.10";

    private void Update()
    {
        if (addNewList)
        {
            addNewList = false;
            for (int i = 0; i < addCount; ++i)
                Req(i);
        }
    }

    private async System.Threading.Tasks.Task Req(int id)
    {
        // Turns off RequestUDP's warning about a repeated identical request, because every Req
        // sends the same path and payload.
        RequestUDP.logWarningIfExistsSameRequest = false;

        RequestUDP res;

        res = await RequestUDP.AsyncRequestString(RequestUDP.ip_MainServer, "/test/", "str_data GIP GIP URA", 10);

        if (res.isError == 0)
            Debug.Log("res "+id+" ands: "+res.result);
    }

    internal static async System.Threading.Tasks.Task<string> RequestPost(string url, string strData, int timeOut = 10)
    {
        var postData = System.Text.Encoding.UTF8.GetBytes(strData);

        var www = new UnityEngine.Networking.UnityWebRequest(url, "POST");
        www.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(postData);
        www.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
        // strData is uploaded raw under a JSON content type, so callers pass text that is already
        // JSON.
        www.SetRequestHeader("Content-Type", "application/json");
        www.timeout = timeOut;

        UnityEngine.Networking.UnityWebRequestAsyncOperation req = www.SendWebRequest();

        while (!req.isDone)
            await System.Threading.Tasks.Task.Delay(10);


        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogError("Request Error: " + www.error + ", fullCode: \n " + www.downloadHandler.text);
            return null;
        }
        else
        {
            return www.downloadHandler.text;
        }

    }

    internal static async System.Threading.Tasks.Task<string> Request(string url, string strData, int timeOut = 10)
    {
        // Sends a GET to url, and the using block disposes the request after the body text has
        // been read.
        using (var www = UnityEngine.Networking.UnityWebRequest.Get(url))
        {
            UnityEngine.Networking.UnityWebRequestAsyncOperation req = www.SendWebRequest();

            while (!req.isDone)
                await System.Threading.Tasks.Task.Delay(10);

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("Request Error: " + www.error + ", fullCode: \n " + www.downloadHandler.text);
                return null;
            }
            else
            {
                return www.downloadHandler.text;
            }
        }
    }

}
