/*
 * Holds client-side account state and the request flows that register a user, log in and check
 * state with the mirror server through RequestUDP. A not_found_user login answer sets a static
 * flag, so the next c_Login registers instead. Registration saves the new credentials to
 * PlayerPrefs and resets the login request timing. A successful login fills ID, nik and ab, hands
 * the answer to remote settings and begins a session.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class bend_User
{
    public class Login
    {
        public string token;
        public string login;
        public string pass;
    }

    /// <summary>
    /// Request body for /main/register/; Init is called after construction to fill the version and
    /// device fields.
    /// </summary>
    public class Register
    {
        public string reg_token = "YOUR_REG_KEY";
        public string token;
        public int vProtokol = 1;
        public float vGame;
        public string dev_name;
        public string dev_uniq;
        public string dev_lang;

        internal void Init()
        {
            vGame = nHelp.ToFloatSafe(Application.version, 0);
            dev_name = nHelp.MaxLen(SystemInfo.deviceName, 50);
            dev_uniq = nHelp.MaxLen(SystemInfo.deviceUniqueIdentifier, 100); // меньше 256 тк вдруг будет ответ ошибки про ограничение
            dev_lang = Application.systemLanguage.ToString();
        }
    }

    public const string def_reg_key = "YOUR_REG_KEY";

    internal bend_Session session = null;
    internal bool isPrintWarning_SessionNotFound = false;

    public int ID { get; set; } = 0;
    public string nik { get; set; } = "";

    public string login { get; set; } = null;
    public string password { get; set; } = null;
    public System.DateTime created { get; set; } = System.DateTime.Now;
    public System.DateTime? loginTime { get; set; } = System.DateTime.Now;

    public static int curUserAB = 0;

    private static int serverLastSetAB = 1;

    /// <summary>
    /// Static and shared by all instances: it is set when login reports not_found_user and cleared
    /// after a successful registration, and while set it redirects c_Login to c_AskForRegister.
    /// </summary>
    private static bool isLoginFailNeedRegisterNewUser = false;

    public int ab { get; set; } = 0;

    public int dev_lang_id { get; set; } = 0;
    public string dev_uniq { get; set; } = "";
    public string dev_name { get; set; } = "";
    public float total_play_time { get; set; }

    // Days User Playing
    public short GetPlayDay()
    {
        // Counts whole days since created; for example, 36 hours after creation this returns 1.
        return (short) ((System.DateTime.Now - created).Days);
    }

    internal static string loginErrorTxt = "";

    private bool wasLoginOK_AfterRegister = false;

    internal static float lastTimeReceiveMessageFromServer = 0;

    private static float lastTimeCheckSate = 0;

    internal async System.Threading.Tasks.Task c_Login(bend_Token token)
    {
        // When the user was reported missing, this call only registers, and logging in with the
        // new credentials waits for a later c_Login.
        if (isLoginFailNeedRegisterNewUser)
        {
            await c_AskForRegister(token);
            return;
        }

        // Returns early when isInRequest reports true for /main/login/, so overlapping calls do
        // not send a second login.
        if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/main/login/", 5000))
        {
            return;
        }

        Login jsonSend = new Login() { token = token.access_token, pass = password, login = login };

        RequestUDP answerReq = await RequestUDP.AsyncRequestObj2Json(RequestUDP.ip_Mirror, "/main/login/", jsonSend);
        JObject answerJson = answerReq.ConvertAnsverToJson();

        // Cleared before the answer is examined so an old message does not survive a new attempt;
        // only the error and not_found_user branches set it again.
        loginErrorTxt = string.Empty;

        if (token.CheckForFail(answerJson)) return;

        if (answerJson.ContainsKey("error"))
        {
            loginErrorTxt = (string) answerJson["error"];
            if (bend.isLog(bend.LogType.Error))
                Debug.LogError("[C] Login Fail, code, errorTxt: " + loginErrorTxt);
        }
        else if (answerJson.ContainsKey("not_found_user"))
        {
            loginErrorTxt = ("not_found_user, re register");
            if (bend.isLog(bend.LogType.Error))
                Debug.LogError("[C] Login Fail, User not found, re create new User");
            isLoginFailNeedRegisterNewUser = true;
        }
        else
        {
            lastTimeReceiveMessageFromServer = nTime.Ms;
            ID = (int) answerJson["ID"];
            nik = (string) answerJson["nik"];
            ab = (int) answerJson["ab"];

            if (bend.isLog(bend.LogType.Warning))
                Debug.Log("[C] Login ok, Client_ID: " + ID + " nikName: " + nik + " ab " + ab);

            bend_RemoteSettings.TryFindSettings(answerJson);

            await bend_Session.c_BeginSession(token);

        }
    }

    public async System.Threading.Tasks.Task c_CheckState(bend_Token token)
    {
        if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/main/check_state/", 6000)) { return; }

        // Throttle: the method returns unless at least 5000 nTime.Ms units have passed since the
        // last check. The timestamp is stored after every answer, including failures, so a failed
        // check also waits.
        if (nTime.Ms - lastTimeCheckSate < 5000) { return; }

        JObject jsonSend = new JObject();
        token.WriteToken(jsonSend);

        RequestUDP answerReq = await RequestUDP.AsyncRequestJson(RequestUDP.ip_Mirror, "/main/check_state/", jsonSend);
        JObject answerJson = answerReq.ConvertAnsverToJson();

        lastTimeCheckSate = nTime.Ms;

        if (token.CheckForFail(answerJson)) return;

        if (!answerJson.ContainsKey("error"))
        {
            Debug.Log("check state ok!");

            lastTimeReceiveMessageFromServer = nTime.Ms;
        }
    }

    internal async System.Threading.Tasks.Task c_AskForRegister(bend_Token token)
    {
        if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/main/register/", 5000))
        {
            return;
        }

        Register jsonSend = new Register() { token = token.access_token };
        jsonSend.Init();

        RequestUDP answerReq = await RequestUDP.AsyncRequestObj2Json(RequestUDP.ip_Mirror, "/main/register/", jsonSend);
        JObject answerJson = answerReq.ConvertAnsverToJson();

        if (token.CheckForFail(answerJson)) return;

        if (answerJson.ContainsKey("error"))
        {
            if (bend.isLog(bend.LogType.Error))
                Debug.LogError("[C] Register Fail, errorTxt: " + (string) answerJson["error"]);
            return;
        }

        login = (string) answerJson["login"];
        password = (string)answerJson["pass"];
        if (bend.isLog(bend.LogType.Warning))
            Debug.Log("[C] Register Info, login: " + login);
        SaveLoginAnPass();

        // Clearing the flag lets the next c_Login send the freshly saved credentials instead of
        // registering again.
        isLoginFailNeedRegisterNewUser = false;

        // Resets RequestUDP's timing for the login path so the next c_Login is not held back by
        // the earlier login request.
        RequestUDP.ResetRequestTime(RequestUDP.ip_Mirror, "/main/login/");

    }

    /// <summary>
    /// Uses the keys auth_l and auth_p, or test_auth_l_N and test_auth_p_N when
    /// test_SaveLoginAndPass_IDX is N above 0 (index 2 gives test_auth_l_2). LoadLoginAndPass reads
    /// the same keys.
    /// </summary>
    private void SaveLoginAnPass()
    {
        int save_idx = bend_Client.me.test_SaveLoginAndPass_IDX;
        PlayerPrefs.SetString(save_idx <= 0 ? "auth_l" : "test_auth_l_" + save_idx, login);
        PlayerPrefs.SetString(save_idx <= 0 ? "auth_p" : "test_auth_p_" + save_idx, password);
        PlayerPrefs.Save();
    }

    internal void LoadLoginAndPass()
    {
        int save_idx = bend_Client.me.test_SaveLoginAndPass_IDX;
        login = PlayerPrefs.GetString(save_idx <= 0 ? "auth_l" : "test_auth_l_" + save_idx);
        password = PlayerPrefs.GetString(save_idx <= 0 ? "auth_p" : "test_auth_p_" + save_idx);
    }
}
