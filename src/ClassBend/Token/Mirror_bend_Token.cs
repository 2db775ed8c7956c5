/*
 * Runs the client connection as a state machine that advances one stage per call to c_Update. With
 * no access token it asks the server for one. It then loads the stored user and registers or logs
 * in until the user has an ID, opens a stats session, and finally watches how long the server has
 * been silent. Server answers pass through CheckForFail, which clears the token and user on
 * token_fail so the next c_Update starts again from the token request. The token, the user and the
 * static bend_Session state are the state each stage reads.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class bend_Token
{
    /// <summary>
    /// An answer containing this key is a failure for CheckForFail, so callers drop it and try
    /// again on a later update.
    /// </summary>
    internal const string await_result = "await_result";

    internal string open_token_error;
    public string access_token;
    private string loginResult;

    public float lastTimeActivity;

    internal bend_User user;
    public float client_game_version;

    public string hand_shake_guid;

    /// <summary>
    /// Connected means only that a non-empty token is held; both null (after token_fail) and
    /// string.Empty (after the silence reset) count as disconnected.
    /// </summary>
    internal bool c_isConnected { get { return !string.IsNullOrEmpty(access_token); } }
    private int state_Register = -1;
    private int loginState = -1;

    private async Task c_OpenTokenIfNeed()
    {
        // Returns early while RequestUDP.isInRequest reports this endpoint as pending, so the
        // per-frame caller does not start a second token request.
        if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/main/get_token/", 6000)) return;


        TokenReq tokenReq = new TokenReq() { vGame = Application.version.ToFloatSafe(), hand_shake_guid = bend_Client.me.hand_shake_guid_main };

        JObject json = (await RequestUDP.AsyncRequestObj2Json(RequestUDP.ip_Mirror, "/main/get_token/", (object)tokenReq, 10f)).ConvertAnsverToJson();
        if (CheckForFail(json))
            return;

        // An error answer leaves access_token empty, so the next c_Update asks for a token again.
        if (json.ContainsKey("error"))
        {
            open_token_error = (string)json["error"];
            if (bend.isLog(bend.LogType.Error)) Debug.LogError("[C] Open Token Fail, errorTxt: " + open_token_error);
        }
        else
        {
            access_token = (string)json["token"];
            if (bend.isLog(bend.LogType.Info)) Debug.LogError("[C] Open Token Ok");
        }
    }

    internal void WriteToken(JObject json)
    {
        json["token"] = access_token;
    }

    public bool isCanRemove()
    {
        // True once more than 600000 nTime.Ms units have passed since lastTimeActivity.
        return (nTime.Ms - lastTimeActivity > 600000f);
    }

    public bool CheckForFail(JObject json)
    {
        if (json == null) return true;

        if (json.ContainsKey(await_result))
            return true;

        // token_fail resets the token, the user and the session state together, so the next
        // c_Update reopens the token, reloads login and password and begins a new session.
        if (json.ContainsKey("token_fail"))
        {
            Debug.LogError("receive token_fail from server!");
            bend_User.loginErrorTxt = "error:token_fail, reset token, need re connect";
            bend_Session.sessionOpenState = bend_Session.SessionState.NotConnected;
            access_token = null;
            user = null;
            return true;
        }
        return false;
    }

    public async Task c_Update()
    {
        if (!c_isConnected)
        {
            await c_OpenTokenIfNeed();
            return;
        }


        if (user == null)
        {
            user = new bend_User();
            user.LoadLoginAndPass();
        }

        // Login, register and session steps run only while Nuligine.nowInFocus is set; the token
        // step above runs regardless of focus.
        if (!Nuligine.nowInFocus)
            return;

        if (user.ID == 0)
        {
            if (string.IsNullOrEmpty(user.login) || string.IsNullOrEmpty(user.password))
            {
                await user.c_AskForRegister(this);
            }
            else
            {
                await user.c_Login(this);
            }
            return;
        }

        if (bend_Session.sessionOpenState != bend_Session.SessionState.OpenOk)
        {
            await bend_Session.c_BeginSession(this);
        }

        // After 30000 of silence the user state is checked, but the reset below acts only past
        // 60000. Example: at 45000 since the last message only c_CheckState runs; at 61000 the
        // token is also dropped, unless c_CheckState has recorded a newer message time.
        if (nTime.Ms - bend_User.lastTimeReceiveMessageFromServer > 30000f)
        {
            await user.c_CheckState(this);
            c_ResetTokenIfLongTimeNotReceiveMessagesFromServer();
        }
    }

    private void c_ResetTokenIfLongTimeNotReceiveMessagesFromServer()
    {
        if(nTime.Ms - bend_User.lastTimeReceiveMessageFromServer < 60000f)
            return;
        Debug.LogError("Too long time not receive messages from server");
        bend_User.loginErrorTxt = "Too long time not receive messages from server";
        access_token = string.Empty;
        user = null;
        bend_Session.sessionOpenState = bend_Session.SessionState.NotConnected;
    }

    public class TokenReq
    {
        public float vGame;
        public int vProtokol = 2;
        public string hand_shake_guid;
        public string cur_token;
    }
}
