/*
 * Runs the scoreboard panel. SetEnabled shows it and builds one row per player from a hidden
 * template. Every 300 ms Update re-sorts the rows into the order of Net_CS.SortPlayers and stacks
 * them top-down, putting a split line above the first team 2 row. It also refreshes names with
 * exit or disconnect tags, kills, deaths and money, and toggles the team-switch buttons under a
 * cooldown. When the event has completed, SetEnabled shows the result popup, re-parents the panel
 * to the game UI root and drops its Net_CS reference. After that, Update only handles the close
 * button, and PressClose pays out addMoney.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using OrbCreationExtensions;

public class Net_CS_Stat : MonoBehaviour
{
    [System.Serializable]
    public class Item
    {
        internal int  idx;
        public RectTransform     rectGo;
        public Net_CS.CsBasePlayer player;

        public Text    IDX;
        public Text    NIK_NAME;
        public Text    K;
        public Text    D;
        public Text    Ping;
        public Text    Money;

        public Text    conter;
        public Text    terror;

        public Text    TERROR;
        public Text    CONTER;

        public Transform  CUR_USER;
        public Transform  DISCONECT;

        /// <summary>
        /// Looks up the row's widgets by child name; the CUR_USER marker is shown only on the local
        /// client player's row.
        /// </summary>
        public Item (RectTransform rectTransform, Net_CS_Stat netCsStat, Net_CS.CsBasePlayer setPlayer)
        {
            player = setPlayer;
            rectGo = rectTransform;
            rectGo.gameObject.SetActive (true);

            NIK_NAME = rectGo.transform.FindFirstChildWithName ("NIK_NAME").GetComponent<Text>();
            NIK_NAME.text = player.wasInput? player.wasInput.nikName : "null";

            IDX      = rectGo.transform.FindFirstChildWithName ("IDX").GetComponent<Text>();
            K        = rectGo.transform.FindFirstChildWithName ("K").GetComponent<Text>();
            D        = rectGo.transform.FindFirstChildWithName ("D").GetComponent<Text>();
            Money    = rectGo.transform.FindFirstChildWithName ("MONEY").GetComponent<Text>();
            Ping     = rectGo.transform.FindFirstChildWithName ("PING").GetComponent<Text>();
            TERROR   = rectGo.transform.FindFirstChildWithName ("TERROR").GetComponent<Text>();
            CONTER   = rectGo.transform.FindFirstChildWithName ("CONTER").GetComponent<Text>();

            CUR_USER = rectGo.transform.FindFirstChildWithName ("CUR_USER");
            DISCONECT = rectGo.transform.FindFirstChildWithName ("DISCONECT");


            CUR_USER.gameObject.SetActive (setPlayer == netCsStat.cs.GetCurClientPlayer());
       }

        internal void SetIdx ( int idx, ref float curY)
        {
            string nikName = player.wasInput? player.wasInput.nikName : "null";

            // A player counts as connected only with an input object whose netConnect is true;
            // otherwise the DISCONECT mark shows and the name gets "(exit)" when there is no input
            // and "(disconnect)" when the connection is lost.
            bool isDis = player.input && player.input.netConnect;
            DISCONECT.gameObject.SetActive (!isDis);

            if ( !player.input)
            {
                nikName += " (exit)";
            }else
            if ( !isDis)
            {
                 nikName += " (disconnect)";
            }

            NIK_NAME.text = nikName;

            IDX.text = (idx + 1).ToString();
            // Places the row at curY and moves curY down by the row height for the next row.
            rectGo.anchoredPosition = new Vector2(0, curY);
            curY -= rectGo.sizeDelta.y;

            TERROR.gameObject.SetActive (player.data.commandID == 2);
            CONTER.gameObject.SetActive (player.data.commandID == 1);

            K.text = player.killCount.ToString ();
            D.text = player.deadCount.ToString ();
            Money.text = hString.SeparateByStep (player.money.ToString(),  3, " ");
            Ping.text = "---";
        }
    }

    public Net_CS            cs;
    public RectTransform     baseItem;
 
    public List <Item>       items = new List <Item> ();
    float                    lastTimeUp;

    public Text              kill_terrors;
    public Text              kill_counter;

    /// <summary>
    /// -1 means a loss; any other value is the finishing position shown in survival mode.
    /// </summary>
    public short             winIndex = -1;
    public MenuButton        but_change_commant_to_terrors;
    public MenuButton        but_change_commant_to_conter;
    public MenuButton        closeBut;
    public RectTransform     splitCommandsLine;

    public void PressClose()
    {
        gameObject.SetActive (false);   

        // After a completed event the reward is paid and the Net_CS object is hidden; once cs has
        // been cleared by SetEnabled, the reward is paid and this panel destroys itself.
        if ( cs && cs.state == Net_BaseEvent.CurState.Complite)
        {
            AddMoney();   
            cs.gameObject.SetActive (false);
        }
        else
        if ( !cs)
        {
            AddMoney();
            Destroy (this.gameObject);
        }
    }

    internal int addMoney;
    void AddMoney()
    {
        // Only positive rewards are paid, and the amount is zeroed so a second close pays nothing.
        if ( addMoney > 0)
        {
            Money.Add  (addMoney, "WinCS", true);
        }

        addMoney = 0;
    }


    void Update()
    {
        // Limits the refresh to once every 300 ms.
        if ( nTime.GameThisFrame - lastTimeUp < 300f)
             return;

        lastTimeUp = nTime.GameThisFrame;

        // && binds before ||: the button shows while the event runs, or once 3000 ms have passed
        // since completion; without cs only the time test counts.
        closeBut.gameObject.SetActive (cs && cs.state != Net_BaseEvent.CurState.Complite  || nTime.NetworkTimeCached - compliteEventTime > 3000);


        if ( !cs)
        {
            // Without an event object the panel closes itself once the close button is visible and
            // the local user is in an event.
            if ( InputControl.firstUser && InputControl.firstUser.netInput.curEvent && closeBut.gameObject.activeSelf)
                 PressClose();
            return;
        }

        kill_terrors.text = cs.kill_count_terrors.ToString();
        kill_counter.text = cs.kill_count.ToString();
        cs.SortPlayers();

        foreach (var p in items)
        {
            // Each row takes its player's index in the sorted list; a player no longer in the list
            // gets -1 and sorts to the top.
            p.idx = cs.players.IndexOf(p.player);
        }

        items.Sort ( (a, b) => a.idx.CompareTo(b.idx));

        float curY = baseItem.anchoredPosition.y;
        bool wasSplitLineSet = false;

        for (int i = 0; i < items.Count; i ++)
        {
            Item item = items[i];

            // The split line goes above the first team 2 row and uses up its own height from curY;
            // with no team 2 player it is hidden.
            if ( !wasSplitLineSet && item.player.data.commandID == 2)
            {
                wasSplitLineSet = true;
                splitCommandsLine.anchoredPosition = new Vector2 (0, curY);
                curY -= splitCommandsLine.sizeDelta.y;
            }

            item.SetIdx (i, ref curY);
        }

        splitCommandsLine.gameObject.SetActive (wasSplitLineSet);

        var curPlayer = cs.GetCurClientPlayer () as Net_CS.CsBasePlayer;
        // The switch buttons are disabled during the cooldown or while Net_CS refuses a change,
        // and each one shows only during the race, for the side the local player is not on.
        but_change_commant_to_terrors.nowButtonDissabe = but_change_commant_to_conter.nowButtonDissabe = !isCanChangeCommand();

        but_change_commant_to_terrors.gameObject.SetActive (curPlayer != null && curPlayer.data.commandID == 1 && cs.state == Net_BaseEvent.CurState.Race);
        but_change_commant_to_conter.gameObject.SetActive (curPlayer != null && curPlayer.data.commandID == 2 && cs.state == Net_BaseEvent.CurState.Race);
    }

    bool isCanChangeCommand()
    {
        float delta = nTime.GameThisFrame - lastTimeChangeCommand;
        // The cooldown is 2 s in debug builds and 10 s otherwise.
        float maxDelta = Debug.isDebugBuild? 2000f : 10000f;
        if (delta < maxDelta)
            return false;

        return cs.isCurPlayerCanChangeCommand ();
    }


    internal void SetEnabled()
    {
        gameObject.SetActive (true);
        UpdatePlayersList ();

        // On a completed event the popup text depends on the mode and winIndex; clearing cs
        // afterwards sends later updates down the no-event branch.
        if ( cs.state == Net_BaseEvent.CurState.Complite )
        {
            if ( cs.isSurvivalMode)
            {
                 GameUI.me.ShowPopup (winIndex == -1? "Yor lose!" :  "You win, pos: " + (int)(winIndex), 2f, false);
            }
            else
            GameUI.me.ShowPopup (winIndex == -1? "Your command - LOSE!" :  "Your command - WIN!", 2f, false);

            transform.SetParent (GameUI.me.rectUI);
            cs = null;
            compliteEventTime = nTime.NetworkTimeCached;
        }
    }
    int compliteEventTime;

    internal void UpdatePlayersList ()
    {
        // Nothing is rebuilt while the panel is hidden or the component is disabled.
        if ( !gameObject.activeSelf || !enabled)
            return;

        foreach (var item in items)
        {
            GameObject.Destroy (item.rectGo.gameObject);
        }
        items.Clear();

        baseItem.gameObject.SetActive(false);

        for (int i = 0; i < cs.players.Count; i ++)
        {
            Net_CS.CsBasePlayer player = cs.players[i] as Net_CS.CsBasePlayer;
            var rt = Instantiate(baseItem, baseItem.transform.parent);

            items.Add(new Item (rt, this, player));
        }

        // Zeroing lastTimeUp makes the following Update skip its throttle and lay out the new rows
        // at once.
        lastTimeUp  = 0;
        Update();
    }


    float  lastTimeChangeCommand;

    public void PressChangeCommand(MenuButton but)
    {
        if ( !cs || !cs.isCurUserAddedToPlayersList() || !InputControl.firstUser)
             return;

        // The timestamp starts the cooldown that isCanChangeCommand checks.
        lastTimeChangeCommand = nTime.GameThisFrame;

        var command = (but == but_change_commant_to_terrors)? (short)2 : (short)1;
        InputControl.firstUser.netInput.baseLobby_cmds.Cmd_CS_TryChangeCommand (cs.gameObject, command);
    }
}
