/*
 * Keeps the current player's owned weapons across sessions in PlayerPrefs under one key, as Base64
 * of UTF-8 XML holding each weapon's type and bullet count plus the selected type. Load runs once
 * per StartSinglMode or LoadWeaponesForOnline call. It gives the weapons to the local player or
 * sends them as commands through a NetControl. isCanSaveLoad gates both directions and refuses
 * saves while a load is re-adding weapons.
 */
using UnityEngine;
using System;
using System.Xml;


public class PlayerWeaponesOwn : MonoBehaviour {

    /// <summary>
    /// Set on each enable, so the last enabled instance wins.
    /// </summary>
    public static PlayerWeaponesOwn me; //one only
    const string key = "ownWeapone";
    

    internal bool skipSaves;
    bool wasLoaded;
    bool nowLoading_IgnoreSave;
    private void OnEnable()
    {
        me = this;
    }
    void Update()
    {

    }

    /// <summary>
    /// An owned weapon is shown only when no other weapon of its group sits later in the player's
    /// list. With a at index 1 and b of the same group at index 2, a is hidden and b shown.
    /// </summary>
    public bool isShowWeaponeInWeaponeSelectTool(Weapone.Type type)
    {
        int lowWeapone = GetIndex(type);
        if (lowWeapone == -1) return false;

        WeaponeInfo.Group groupData = WeaponeInfo.GetGroup(type);
        foreach (var data in Nuligine.me.weapones.humanWeapones)
        {
            if( data.group == groupData && data.type != type &&  GetIndex(data.type) > lowWeapone)
            {
                return false;
            }
        }
        return true;
    }
    internal bool isCanSaveLoad(NetControl netControl = null)
    {
        if (!PlayerControl.curPlyaer && !netControl) return false;

        if (nowLoading_IgnoreSave) return false;

        if (Net_BaseEvent.curUserInRaceInst && Net_BaseEvent.curUserInRaceInst.isNotUseBaseWeaponeSystem()) return false;
     

        // Saving and loading happen only in single mode or as an online client.
        if (!NetManager.isOnlineClient && !NetManager.isSingleMode) return false;
        return true;
    }

    public void StartSinglMode()
    {
        wasLoaded = false;
        Load();
    }
    public void LoadWeaponesForOnline(NetControl netControl)
    {
        wasLoaded = false;
        Load(netControl);
    }



    public  void RemoveNullOrEmptyWeapones()
    {
         
    }
    
    public void Save()
    {
        if (!isCanSaveLoad() || skipSaves) return;
        try
        {
            RemoveNullOrEmptyWeapones();
            
         
            XmlDocument file = new XmlDocument();
            var root = file.Add("root");

            PlayerControl player = PlayerControl.curPlyaer;
            if (player.selectWeapone) root.SetString("select", player.selectWeapone.type.ToString());


            foreach (var weapone in player.weapones)
            {
                // The bare hand is never stored.
                if (weapone.type == Weapone.Type.Player_Hand) continue;

                XmlElement wep = root.Add("weapone");
                wep.SetString("type", weapone.type.ToString());
                wep.SetInt("bulletsCount", weapone.totalBulletsCount);
            }
            string temp = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(file.OuterXml));
            PlayerPrefs.SetString(key, temp);
            PlayerPrefs.Save();
        }
        catch(Exception e)
        {
            Debug.LogError("Fail to save plyaer own wepones, er: " + e);
        }

    }

    public void Load(NetControl netControl =null)
    {

        // wasLoaded is set before parsing, so a failed load is not retried until a start method
        // clears it; a missing key leaves it false.
        if (!isCanSaveLoad(netControl) || wasLoaded) return;
        if (!PlayerPrefs.HasKey(key)) return;
        wasLoaded = true;
        nowLoading_IgnoreSave = true;
        try{
            byte[] fromBase64 = Convert.FromBase64String(PlayerPrefs.GetString(key));
            
            string xml = System.Text.Encoding.UTF8.GetString(fromBase64);

            XmlDocument file = new XmlDocument();
            // No external DTD or entity is fetched while parsing the stored text.
            file.XmlResolver = null;
            file.LoadXml(xml);

            var root = file.Get("root");
            PlayerControl player = PlayerControl.curPlyaer;
            Weapone.Type select = root.GetString("select", "").ToEnum(Weapone.Type.Player_Hand);

            for (XmlNode child = root.FirstChild; child != null; child = child.NextSibling)
            {
               // The cast relies on Save writing only element children under root.
               var field = (XmlElement)child; 

                string typeTxt = field.GetString("type", "");
               
                int bulletsCount = field.GetInt("bulletsCount", 0);

                Weapone.Type type = typeTxt.ToEnum(Weapone.Type.Unknow);

              // Entries with zero bullets or an unknown type are dropped. A missing or unreadable
              // select falls back to the bare hand.
              if (bulletsCount != 0 && type != Weapone.Type.Unknow) AddLoadedWeapone(netControl, player, type, bulletsCount, select == type);
              
               
            }


        }
        catch(Exception e)
        {
            Debug.LogError("fail to load OwnWeapone, exeption " + e);
        }
        // Also reached after the catch, so a failed load does not block later saves.
        nowLoading_IgnoreSave = false;
    }

    
    internal void AddLoadedWeapone(NetControl netControl, PlayerControl player,  Weapone.Type type, int bulletsCount, bool setSelect =false)
    {


        if (netControl)
        {
            // The count is narrowed to short for the command, so it must fit in -32768..32767.
            netControl.NetWeapones.Cmd_TakeGun(type, (short)bulletsCount);
            if (setSelect) netControl.NetWeapones.Cmd_SetSelectWeapone(type);
            
        }
        else
        {
            Weapone added = player.TakeGun(type, bulletsCount, true);
            if (added && setSelect) player.SetSelectWeapone(added);
        }
    }
     

    internal int GetIndex(Weapone.Type type)
    {
        PlayerControl player = PlayerControl.curPlyaer;
        // Without a current player every type maps to 0, not -1, so the picker check above returns
        // true for every type.
        if (!player) return 0;

        for (int i = 0; i < player.weapones.Count; i++)
        {
            Weapone item = player.weapones[i];
            if (item != null && item.type == type) return i;
        }
        return -1;
    }
 
}
