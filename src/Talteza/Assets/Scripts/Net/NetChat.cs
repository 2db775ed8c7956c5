using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// The online chat (a net object the server spawns). The server keeps the last messages, sends each new one to every
// client and the whole list to a client that connects. A client lists them as NetUI_ChatItem lines (newest at the
// bottom) and shows each one over its sender's head (NetPlayerUI, whose template `playerUI` lives here too).
// Enter opens the input line (while typing the game ignores keys), Enter sends it, Esc closes it. The key of the players
// list (InputBut.But.OnlineListPlayers, Tab) opens and closes NetUI_PlayersList.
// needSendFps: the server wants the clients' FPS (someone watches the server info).
public class NetChat : NetworkBehaviour
{
    internal static NetChat me;
    internal static bool nowTyping;

    public struct ChatMessageStruct
    {
        public string nikName;
        public string message;
        public Color color;
        public float timeAdded;
    }

    public bool isNikLeft = true;
    public NetPlayerUI playerUI;
    public NetUI_ChatItem itemTemplate;
    public InputField inputLine;
    public int maxMessages = 8;

    [SyncVar]
    internal bool needSendFps;

    readonly List<ChatMessageStruct> serverMessages = new List<ChatMessageStruct>();
    readonly List<ChatMessageStruct> messages = new List<ChatMessageStruct>();
    readonly List<NetUI_ChatItem> items = new List<NetUI_ChatItem>();

    void Awake()
    {
        me = this;
        playerUI.gameObject.SetActive(false);
        itemTemplate.InitTextGetData();
        itemTemplate.gameObject.SetActive(false);
        inputLine.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (me == this)
        {
            me = null;
            nowTyping = false;
        }
    }

    internal static bool canVisibleOnGUI()
    {
        return me && !MiniMap.isNeedHide(InputControl.GetFirstUser());
    }

    void Update()
    {
        bool enter = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        if (nowTyping)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                SetTyping(false);
            else if (enter)
            {
                Send(inputLine.text);
                SetTyping(false);
            }
        }
        else if (enter && canVisibleOnGUI())
            SetTyping(true);
        else
            NetUI_PlayersList.Show(Input.GetKeyDown(SettingsValues.me.keyboard.GetCode(InputBut.But.OnlineListPlayers)));
    }

    void SetTyping(bool set)
    {
        nowTyping = set;
        inputLine.text = "";
        inputLine.gameObject.SetActive(set);
        if (set)
            inputLine.ActivateInputField();
    }

    void Send(string s)
    {
        s = s.Trim();
        InputControl user = InputControl.GetFirstUser();
        if (s.Length > 0 && user && user.netInput)
            user.netInput.Cmd_AddMessage(s);
    }

    // server: a player's message goes to everyone
    internal void AddMessage(NetInputControl from, string s)
    {
        var msg = new ChatMessageStruct() { nikName = from.nikName, message = s, color = from.color };
        serverMessages.Add(msg);
        if (serverMessages.Count > maxMessages)
            serverMessages.RemoveAt(0);
        Rpc_Message(from.gameObject, msg.nikName, msg.message, msg.color);
    }

    // server: the last messages for a client that connects
    internal void SendAllChatMessagesFor(NetworkConnection conn)
    {
        for (int i = 0; i < serverMessages.Count; i++)
            Target_Message(conn, serverMessages[i].nikName, serverMessages[i].message, serverMessages[i].color);
    }

    [ClientRpc]
    void Rpc_Message(GameObject from, string nikName, string message, Color color)
    {
        ShowMessage(nikName, message, color);
        NetInputControl sender = from ? from.GetComponent<NetInputControl>() : null;
        if (sender && sender.ui)
            sender.ui.GetOrCreatePlayerUI().SetChatTxt(message);
    }

    [TargetRpc]
    void Target_Message(NetworkConnection conn, string nikName, string message, Color color)
    {
        ShowMessage(nikName, message, color);
    }

    void ShowMessage(string nikName, string message, Color color)
    {
        messages.Add(new ChatMessageStruct() { nikName = nikName, message = message, color = color, timeAdded = nTime.Ms_thisFrame });
        if (messages.Count > maxMessages)
            messages.RemoveAt(0);

        for (int i = 0; i < items.Count; i++)
            items[i].markAsUsed = false;
        float y = 0;
        for (int i = messages.Count - 1; i >= 0; i--)
        {
            int idx = messages.Count - 1 - i;
            if (idx == items.Count)
                items.Add(Instantiate(itemTemplate, itemTemplate.transform.parent));
            NetUI_ChatItem item = items[idx];
            item.markAsUsed = true;
            item.SetMsg(messages[i]);
            item.rect.anchoredPosition = itemTemplate.rect.anchoredPosition + new Vector2(0, y);
            y += item.rect.sizeDelta.y;
        }
        for (int i = 0; i < items.Count; i++)
            if (!items[i].markAsUsed)
                items[i].gameObject.SetActive(false);
    }
}
