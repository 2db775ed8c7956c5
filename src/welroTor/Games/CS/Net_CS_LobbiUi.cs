/*
 * Drives the client HUD and lobby roster for a CS event. UpdateGameUI_IfNeed updates the
 * wrong-direction warning and shows the kill-count block only while the stats panel is hidden. It
 * also opens the stats panel on Y and updates the team icons, kill counts and remaining time,
 * rewriting texts only when their values change. UpListPlayers destroys and rebuilds the team 2,
 * team 1 and all-player roster rows from hidden templates, then UpManual shows the team-switch
 * button for the other team. PressChangeCommand sends the switch request, and the stored time
 * gives the buttons a 2-second cooldown.
 */
using System.Collections.Generic;
using OrbCreationExtensions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Net_CS_LobbiUi : Net_BaseEventLobbiUI
{
   public Net_CS          race;
   public RectTransform   baseUserTerrorItem;
   public RectTransform   baseUserConterItem;
   public RectTransform   baseUserSurItem;
   public MenuButton      butSelectTerror;
   public MenuButton      butSelectConter;
   public GameObject      pressY;

   [Tooltip ("--------- Kil conut zone")]
   public GameObject      rootKillCount;
   public Text            kill_terrors;
   public Text            kill_counter;
   public Text            sur_kill_count;
   public Image           player_is_terror;
   public Image           player_is_conter;
   public Text            timeElapse;
   public Text            sur_time_elapse;

   /// <summary>
   /// -1 differs from any real kill count, so the first update always writes the texts.
   /// </summary>
   int                    last_kill_terrors = -1;
   int                    last_kill = -1;
   int                    last_el_sec;

   public GameObject      wrongDirection;
   float                   wrongDir_LastCheckDit;

   internal List <RectTransform> createdItems = new List <RectTransform>();

   protected override void Awake ()
   {
        base.Awake ();
        rootKillCount.gameObject.SetActive (false);
        wrongDirection.gameObject.SetActive (false);
        // The Y prompt takes the visibility of the base class's enter prompt at start-up.
        pressY.SetActive (pressEnter.activeSelf);

        baseUserTerrorItem.gameObject.SetActive(false);
        baseUserConterItem.gameObject.SetActive(false);
        baseUserSurItem.gameObject.SetActive(false);
   }


    public GameObject      surMode;

    void Start ()
    {  
       surMode.SetActive (race.isSurvivalMode);
    }

    internal override void UpdateGameUI_IfNeed ()
    {
        if ( NetManager.isServer)
             return;

        UpWrongDirection();

        // The kill-count block is shown only while the stats panel is hidden and the game UI is
        // not globally disabled; focus is reset only when visibility actually changes.
        bool newState = !race.stat.gameObject.activeSelf && !DisableGameUI.isNeedDisable;

        if ( newState != rootKillCount.activeSelf)
        { 
            rootKillCount.SetActive (newState);
            var fcor = rootKillCount.GetComponentInChildren <MenuButtonEvent>();
            if ( fcor && fcor.focusManger)
            {
                 fcor.focusManger.ResetActive ();
            }
        } 

        // Y opens the stats only while the prompt and kill-count block are visible and the chat is
        // not taking typed input.
        if ( pressY.activeSelf && rootKillCount.activeInHierarchy && Input.GetKeyDown (KeyCode.Y) && !NetChat.nowTyping)
        {
           PressOnStat();
        }

        var player  = race.GetCurClientPlayer () as Net_CS.CsBasePlayer;
        // commandID 2 is the terrorist side and 1 the counter side, the same mapping
        // PressChangeCommand uses.
        player_is_terror.enabled = player != null && player.data.commandID == 2;
        player_is_conter.enabled = player != null && player.data.commandID == 1;

        UpKillCount (player);
        UpElapseTime();
    }



    void UpKillCount(Net_CS.CsBasePlayer player)
    {
        // Survival mode shows the local player's own kills; team mode shows the two team totals
        // from Net_CS.
        if ( race.isSurvivalMode)
        {
            if ( player == null)
                return;

            if ( last_kill != player.killCount)
            {
                last_kill      =  player.killCount;
                sur_kill_count.text = last_kill.ToString();
            }
        }
        else
        {
            if ( last_kill_terrors != race.kill_count_terrors)
            {
                last_kill_terrors    =  race.kill_count_terrors;
                kill_terrors.text = last_kill_terrors.ToString();
            }

            if ( last_kill != race.kill_count)
            {
                last_kill      =  race.kill_count;
                kill_counter.text = last_kill.ToString();
            }
        }
    }


    void UpWrongDirection ()
    {
        // Re-checks only after the camera's distance to race.center has moved more than 2 units.
        // Example with killDistance 100: going from 95 to 99 gives ddit 4 and 99 > 98 while moving
        // away, so the warning shows, but only while the race is running.
        float dit  = hCamera.GetMinDist (ref race.center);
        float ddit = dit - wrongDir_LastCheckDit;

        if ( Mathf.Abs (ddit) > 2f)
        {
            wrongDir_LastCheckDit = dit;
            bool wrongDir = ( dit > race.killDistance - 2 && ddit > 0);
            wrongDirection.gameObject.SetActive (race.state == Net_BaseEvent.CurState.Race &&  wrongDir);
        }
    }

    void UpElapseTime()
    {
        // Times are in milliseconds; the remainder is truncated to whole seconds and clamped to 0
        // once the limit has passed.
        float time = nTime.NetworkTimeCached - race.beginRaceTime;
        int timeS = (int)(race.stopEventAfterTime > time ? (race.stopEventAfterTime - time) / 1000f : 0f);

        if ( timeS != last_el_sec)
        {
            last_el_sec = timeS;

            // 174 s gives min 2 and sec 54, so "2:54"; seconds are not zero-padded, so 65 s shows
            // "1:5".
            int min = timeS / 60;
            timeS -= min * 60;

            var m = min + ":" + timeS;
            timeElapse.text = m;
            sur_time_elapse.text = m;
        }
    }

    internal override void UpListPlayers()
    {
        if ( NetManager.isServer)
             return;

        base.UpListPlayers();

        // The stats panel rebuilds too; it does nothing while hidden.
        race.stat.UpdatePlayersList();

        foreach (var item in createdItems)
        {
            GameObject.Destroy (item.gameObject);
        }
        createdItems.Clear();

        UpdatePlayerList  (2, baseUserTerrorItem);
        UpdatePlayerList  (1, baseUserConterItem);
        // -1 lists every player regardless of team, for the survival roster.
        UpdatePlayerList  (-1, baseUserSurItem);
        UpManual ();
    }

    protected override void UpManual() 
    {
        base.UpManual ();

        var curPlayer = race.GetCurClientPlayer () as Net_CS.CsBasePlayer;
        bool nowLobbi = baseEvent.state == Net_BaseEvent.CurState.Lobbi;

        // Each button switches to the other side: a team 1 player sees the terrorist button and a
        // team 2 player the counter button. Both are shown only in the lobby.
        butSelectTerror.gameObject.SetActive (nowLobbi && curPlayer != null && curPlayer.data.commandID == 1);
        butSelectConter.gameObject.SetActive (nowLobbi && curPlayer != null && curPlayer.data.commandID == 2);
        // Both buttons are disabled while Net_CS refuses a change or until 2000 ms have passed
        // since the last request.
        bool cant_change = !race.isCurPlayerCanChangeCommand () || nTime.GameThisFrame - lastTimeChangeCommand < 2000f;

        butSelectTerror.nowButtonDissabe =  butSelectConter.nowButtonDissabe = cant_change;
    }

    float    lastTimeChangeCommand;


    public void PressChangeCommand(MenuButton but)
    {
        if ( !race.isCurUserAddedToPlayersList () || !InputControl.firstUser)
             return;

        // The terrorist button asks for team 2, any other button for team 1.
        var command = (but == butSelectTerror)? (short)2 : (short)1;
        InputControl.firstUser.netInput.baseLobby_cmds.Cmd_CS_TryChangeCommand (race.gameObject, command);

        lastTimeChangeCommand = nTime.GameThisFrame;  
    }

    public void PressOnStat()
    {
        race.stat.SetEnabled ();
    }

    /// <summary>
    /// Rows are numbered from 1 within each list and stacked by (height + 5): with a 30-unit row,
    /// the third sits at -70.
    /// </summary>
    void UpdatePlayerList(short commandID, RectTransform baseItem)
    {
        baseItem.gameObject.SetActive(false);
        int idx = 0;

        for (int i = 0; i < race.players.Count; i ++)
        {
            Net_CS.CsBasePlayer player = race.players[i] as Net_CS.CsBasePlayer;
            if ( player.data.commandID == commandID || commandID == -1)
            {
                RectTransform item = Instantiate(baseItem, baseItem.transform.parent);
                item.gameObject.SetActive (true);
                item.transform.GetChild(0).GetComponent<Text>().text = (idx + 1).ToString();

                var input = player.input;
                // "null" is shown when the player has no input object.
                item.transform.GetChild(1).GetComponent<Text>().text = input? input.nikName : "null";             
                // The third child marks players who are spawned and ready.
                item.transform.GetChild(2).gameObject.SetActive(player.isSpawnedAndReadyToGo);

                item.anchoredPosition = new Vector2(0, -(item.sizeDelta.y + 5) * idx);
                createdItems.Add(item);
                idx++;

               item.transform.FindFirstChildWithName ("CUR_USER").gameObject.SetActive (player == race.GetCurClientPlayer());
            }
        }
    }
}
