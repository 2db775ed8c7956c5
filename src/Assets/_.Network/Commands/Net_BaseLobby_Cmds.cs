/*
 * Server-side Command entry points on each player's object, letting that client join or leave an
 * event, force start or finish it in debug builds, report race finish, distance and car choice,
 * and change team or buy weapons. Each Command resolves the given GameObject to the target
 * component and passes netInput, the sending player, so the target knows who acted. A null object
 * or a missing component makes the call do nothing.
 */
using System;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine;

public class Net_BaseLobby_Cmds : NetworkBehaviour
{
    [NonSerialized] public NetInputControl netInput;

    void Awake() { netInput = GetComponent<NetInputControl>(); } // the player whose commands these are (nothing else sets it)

    [Command]
    internal void Cmd_AddMeToEvent(GameObject eventObj, string jsonData)
    {
        var netBase = (eventObj) ? eventObj.GetComponent<Net_BaseEvent>() : null;
        // The join is always made with 0 as the third argument; the JSON string is passed through
        // unchanged.
        if (netBase) netBase.AddPlayer(netInput, jsonData, 0);
    }

    [Command]
    internal void Cmd_RemoveMeFromEvent(GameObject eventObj)
    {
        var netBase = (eventObj) ? eventObj.GetComponent<Net_BaseEvent>(): null;
        if (netBase) netBase.PlayerAsk_RemovedMeFromEvent(netInput);
    }

    [Command]
    internal void Cmd_ForceStartEvent(GameObject eventObj)
    {
        // Checked again on the server, so the debug button being hidden on clients is not the only
        // guard.
        if (!Debug.isDebugBuild) return;
        var netBase = (eventObj) ? eventObj.GetComponent<Net_BaseEvent>() : null;
        if (netBase) netBase.ForceStartRace();
    }

    [Command]
    internal void Cmd_ForceFinishEvent(GameObject eventObj)
    {
        if (!Debug.isDebugBuild) return;
        var netBase = (eventObj) ? eventObj.GetComponent<Net_BaseEvent>() : null;
        if (netBase) netBase.ForceFinishEvent();
    }

    //--------------

    [Command]
    internal void Cmd_Finish(GameObject netRace, int finishTime)
    {
        var _race = (netRace) ? netRace.GetComponent<NetRace>() : null;
        if (_race) _race.Finish(netInput, finishTime);
    }

    /// <summary>
    /// Sent on channel 1 instead of the default channel 0, since distance updates are frequent.
    /// </summary>
    [Command(channel = 1)]
    internal void Cmd_SetPlayerDist2Finish(GameObject netRace, float setDist2finish)
    {
        var _race = (netRace) ? netRace.GetComponent<NetRace>() : null;
        if (_race) _race.SetPlayerDist2Finish(netInput, setDist2finish);
    }

    [Command]
    internal void Cmd_SetSelectCar(GameObject netRace, string selectCarName, string xmlCar)
    {
        var _race = (netRace) ? netRace.GetComponent<NetRace>() : null;
        // The target race decides whether the requested car change is accepted.
        if (_race) _race.PlayerTryChangeCar(netInput, selectCarName, xmlCar);
    }
    //--------------

    [Command()]
    public void Cmd_CS_TryChangeCommand(GameObject eventObj, short commandID)
    {
        var _cs_ = eventObj ? eventObj.GetComponent<Net_CS>() : null;
        if (_cs_) _cs_.TryChangeCommand(netInput, commandID);
    }

    [Command()]
    public void Cmd_CS_BuyGuns(GameObject eventObj, Weapone.Type[] weapones)
    {
        var _cs_ = eventObj ? eventObj.GetComponent<Net_CS>() : null;
        if (_cs_) _cs_.PlayerBuyWeapones(netInput, weapones);
    }

}
