/*
 * Drives the client-side lobby interface of a networked event on the same object: a small tip with
 * a 30-second progress bar and start countdown, and a larger lobby panel with join, cancel and
 * player count. Update polls the event's state each frame, switches between the tip and the panel,
 * and rewrites text only when values change. Buttons call the Press methods, which either toggle
 * the two root objects or send join, leave and debug force commands to the server through the
 * local player's Net_BaseLobby_Cmds. Subclasses hook in through UpdateGameUI_IfNeed, UpManual and
 * UpListPlayers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


public class Net_BaseEventLobbiUI : NetworkBehaviour
{
    [System.NonSerialized] public Net_BaseEvent baseEvent;

    //перед игрой
    public GameObject rootLobbiUI;
    public GameObject rootTipUI;
    public RectTransform raceTipProgress;

    public GameObject AcpectPanel;//selection only
    public MenuButton ButAcpect;//selection only
    public MenuButton ButCancel;//selection only
    public MenuButton ButClose;//selection only
    public Localize countUsers;//selection only

    public GameObject acpectMiniTipIcon;

    public Localize bottom_tip;
    public Localize whenRaceWillStartInfo;
    public Localize mapName;

    public RawImage miniTip_imgAddedCount;
    public Text miniTip_textAddedCount;

    /// <summary>
    /// Starts at -1 so the first UpdateProgress call always writes the player count, even when it
    /// is 0.
    /// </summary>
    private int lastAddedCount = -1;


    //--------------
    //читы
    [SerializeField] MenuButton forceStartRace;
    [SerializeField] public GameObject pressEnter;
    [SerializeField] MenuButton forceFinishEvent;

    //--------------
    [SyncVar] int LobbyOpenTime;


    protected virtual void Awake()
    {
        baseEvent = GetComponent<Net_BaseEvent>(); // the event this lobby belongs to (nothing else sets it)
        pressEnter.SetActive(Platform.isSteam() || Application.isEditor);

        forceStartRace.gameObject.SetActive(Debug.isDebugBuild);
        if (forceFinishEvent) forceFinishEvent.gameObject.SetActive(Debug.isDebugBuild);

        // Milliseconds (30 s), set only on the server and replicated to clients through the
        // SyncVar.
        if (NetManager.isServer) LobbyOpenTime = 30 * 1000;

        DisableAllUI();

        if (miniTip_imgAddedCount)
        {
            // Copies the material so the per-instance shadow colour and progress percent do not
            // change every image sharing the original material.
            miniTip_imgAddedCount.material = new Material(miniTip_imgAddedCount.material);
            miniTip_imgAddedCount.material.SetColor(TouchItem._ColorShadow, new Color(0, 0, 0, 0.8f));
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        bottom_tip.text = baseEvent.tipName;

        if (mapName) mapName.text = baseEvent.mapName;
    }


    internal void DisableAllUI()
    {
        acpectMiniTipIcon.gameObject.SetActive(false);

        rootTipUI.gameObject.SetActive(false);
        rootLobbiUI.gameObject.SetActive(false);
    }

    void Update()
    {
        // Runs before the visibility check below, so subclasses get this call even when the lobby
        // UI is hidden or this instance is the server.
        if (baseEvent.state == Net_BaseEvent.CurState.BeginRace ||
            baseEvent.state == Net_BaseEvent.CurState.Race) UpdateGameUI_IfNeed();

        if (ButClose) ButClose.gameObject.SetActive(baseEvent.state == Net_BaseEvent.CurState.Lobbi);

        // Everything after this is lobby UI and is skipped when the event hides it or this
        // instance is the server.
        if (!baseEvent.GetCanSeeLobbiUI() || NetManager.lastWasServer) return;

        rootTipUI.SetActive(isCanShowTip());//показываем только когда не идёт гонка на миникарте.
        var timeDiff = nTime.NetworkTimeCached - baseEvent.createdTime;
        UpTimeTxtWhenStart(timeDiff);
        UpdateProgress(timeDiff);

        // While ads need touches hidden, an open lobby panel falls back to the mini tip.
        if (rootLobbiUI.activeSelf && Ads.isNeedHideTouches)
        {
            PressCloseLobbi();
        }

        if(pressEnter.activeSelf && rootTipUI.activeInHierarchy && Input.GetKeyDown(KeyCode.Return) && !NetChat.nowTyping && !DisableGameUI.isNeedDisable)
        {
            PressOnTip();
        }

        // Set by PressCancel; once the server has actually removed the user while still in the
        // lobby, the panel closes and PressCloseLobbi clears the flag.
        if (wasPressCansel && baseEvent.state == Net_BaseEvent.CurState.Lobbi && !baseEvent.isCurUserAddedToPlayersList())
        {
            PressCloseLobbi();
        }

        if (rootLobbiUI.activeInHierarchy) UpManual();
    }

    /// <summary>
    /// The tip shows only in the lobby state, with the panel closed, the local player alive and not
    /// racing, UI not disabled and no fade running.
    /// </summary>
    private bool isCanShowTip()
    {
        if (rootLobbiUI.activeSelf) return false;
        if (baseEvent.state != Net_BaseEvent.CurState.Lobbi) return false;
        if (Net_BaseEvent.curUserInRaceInst || DisableGameUI.isNeedDisable) return false;
        if (FadeUI.fadeState != FadeUI.FadeState.Unfaded) return false;

        var curUser = PlayerControl.curPlyaer;
        if (!curUser || curUser.isDead) return false;
        return true;
    }

    internal virtual void UpdateGameUI_IfNeed()
    {

    }

    internal int lastTipSetTime = 0;

    private void UpTimeTxtWhenStart(int timeDiff)
    {
        // With timeDiff 12500 ms this gives (30000 - 12500) / 1000 = 17.5, shown as 17; past 30000
        // ms it stays at 0.
        float start_time = (int)Mathf.Max(0, (LobbyOpenTime - Math.Min(timeDiff, 30000)) / 1000f);
        // Rewrites the text only when the elapsed time changed since the last call.
        if (lastTipSetTime == timeDiff) return;
        lastTipSetTime = timeDiff;
        whenRaceWillStartInfo.text = "#" + baseEvent.index.ToString() + " " + baseEvent.tipName + " #[start]: " + (int)start_time;
    }

    protected virtual void UpManual()
    {
    }




    internal void BeginSpawn()
    {
        // Opens the lobby panel first, then hides cancel, which UpListPlayers inside PressOnTip
        // may have just shown.
        PressOnTip();
        ButCancel.SetActive(false);
    }

    private void UpdateProgress(float timeDiff)
    {
        // Fraction of the fixed 30-second window; at 15000 ms the bar is half its parent's width.
        float percent = Mathf.Clamp01(timeDiff / 30000f);

        var parentSize = raceTipProgress.parent.GetComponent<RectTransform>().sizeDelta;
        raceTipProgress.sizeDelta = new Vector2(parentSize.x * percent, parentSize.y);


        if (miniTip_imgAddedCount)
        {
            miniTip_imgAddedCount.material.SetFloat(TouchItem._Percent, percent);
            miniTip_imgAddedCount.color = baseEvent.isCurUserAddedToPlayersList() ? Color.green : Color.white;
        }

        // Updates the label only when the player count changes, not every frame.
        if(lastAddedCount != baseEvent.players.Count)
        {
            lastAddedCount = baseEvent.players.Count;
            if (miniTip_textAddedCount) miniTip_textAddedCount.text = lastAddedCount.ToString();
        }
    }

    internal virtual void UpListPlayers()
    {
        // Only clients build the player list.
        if (NetManager.isServer) return;

        countUsers.text = "#[users]: " + baseEvent.players.Count + "/" + baseEvent.maxPlayersCount;
        // The join button is disabled once the event is full.
        ButAcpect.nowButtonDissabe = baseEvent.players.Count >= baseEvent.maxPlayersCount;

        AcpectPanel.gameObject.SetActive(!baseEvent.isCurUserAddedToPlayersList() && baseEvent.state == Net_BaseEvent.CurState.Lobbi);
        // Cancel appears only in the lobby when the join panel is hidden, that is, after the user
        // has joined.
        ButCancel.gameObject.SetActive(!AcpectPanel.gameObject.activeSelf && baseEvent.state == Net_BaseEvent.CurState.Lobbi);
    }

    private void OpenMiniTip()
    {
        // Without the progress image, this icon is what shows that the user joined; the image
        // itself turns green instead.
        if (miniTip_imgAddedCount == null) acpectMiniTipIcon.SetActive(baseEvent.isCurUserAddedToPlayersList());

        rootTipUI.gameObject.SetActive(true);
        rootLobbiUI.gameObject.SetActive(false);
    }

    public void PressOnTip()
    {
        rootTipUI.gameObject.SetActive(false);
        rootLobbiUI.gameObject.SetActive(true);
        // Resets the cached time so the next Update redraws the countdown text.
        lastTipSetTime = 0;

        UpListPlayers();
    }

    public void PressCloseTip()
    {
        OpenMiniTip();
    }

    public void PressCloseLobbi()
    {
        wasPressCansel = false;
        OpenMiniTip();
    }

    public void PressClientAcpect()
    {
        // Commands go through the local player's object; with no local player nothing is sent.
        if (InputControl.firstUser)
            InputControl.firstUser.netInput.baseLobby_cmds.Cmd_AddMeToEvent(baseEvent.gameObject, "");
    }

    bool wasPressCansel = false;

    public void PressCancel()
    {
        if (baseEvent.state != Net_BaseEvent.CurState.Lobbi) return;//нельзя отменить когда ивент гонка или закончен

        if (InputControl.firstUser) InputControl.firstUser.netInput.baseLobby_cmds.Cmd_RemoveMeFromEvent(baseEvent.gameObject);

        // Read by Update, which closes the panel once the removal reaches this client.
        wasPressCansel = true;
    }

    public void PressForceStartEditor()
    {
        if(InputControl.firstUser) InputControl.firstUser.netInput.baseLobby_cmds.Cmd_ForceStartEvent(baseEvent.gameObject);
    }

    public void PressForceFinishEvent()
    {
        if (InputControl.firstUser) InputControl.firstUser.netInput.baseLobby_cmds.Cmd_ForceFinishEvent(baseEvent.gameObject);
    }
}
