/*
 * Race lobby UI on clients: it rebuilds one row per racer from a hidden template row and lays out
 * a two-column grid of car items cloned from another template. The serialization and start
 * overrides only call the base class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;


public class NetRaceLobbiUI : Net_BaseEventLobbiUI
{
    public NetRace race;
    public RectTransform baseRacer;
    public Localize selectCarTxt;
    public NetRace_LobbiCarItem baseCarItem;
    public GameObject nowInParkurRace;



    public override void OnStartClient()
    {
        base.OnStartClient();
        nowInParkurRace.gameObject.SetActive(race.isParkur);
    }

    internal List<RectTransform> itemsRacers = new List<RectTransform>();

    List<NetRace_LobbiCarItem> carItems = new List<NetRace_LobbiCarItem>();

    internal override void UpListPlayers()
    {
        // Server instances skip the whole rebuild, the base update included.
        if (NetManager.isServer) return;

        base.UpListPlayers();

        // All rows are destroyed and recreated on every call rather than updated in place.
        foreach (RectTransform rr in itemsRacers)
            Destroy(rr.gameObject);
        itemsRacers.Clear();

        baseRacer.gameObject.SetActive(false);
         
        for (int i = 0; i < race.players.Count; i++)
        {
            // Each player entry must be a NetRace.Racer here, since rr is used below without a
            // null check.
            NetRace.Racer rr = race.players[i] as NetRace.Racer;

            var item = Instantiate(baseRacer, baseRacer.transform.parent);
            item.GetChild(0).GetComponent<Text>().text = (i + 1).ToString();
            NetInputControl inp = race.players[i].input;
            item.GetChild(1).GetComponent<Text>().text = inp ? inp.nikName : "null";
            item.GetChild(2).gameObject.SetActive(rr.isSpawnedAndReadyToGo);
            item.GetChild(3).GetComponent<Text>().text = CarData.GetCarNameByCarFileName(rr.data.carName);

            // Rows stack downward with a 5 unit gap: with rows 40 high, the third row (i = 2) sits
            // at y = -90.
            item.anchoredPosition = new Vector2(0, -(item.sizeDelta.y + 5) * i);
            itemsRacers.Add(item);
            item.gameObject.SetActive(true);
        }

        // When the local player is not found, null is passed on as the car name.
        var curPlrInRace = race.GetCurClientPlayer() as NetRace.Racer;
        selectCarTxt.text = CarData.GetCarNameByCarFileName(curPlrInRace?.data.carName);
        foreach (NetRace_LobbiCarItem item in carItems)
            item.SetNowSelectedCar(curPlrInRace?.data.carName);
    }



    /// <summary>
    /// Places items two per row: the first at the template position, the second one item width plus
    /// 15 to the right, after which x resets and y moves down by one item height plus 15.
    /// </summary>
    internal void CreateCars()
    {
        var newpos = baseCarItem.rect.anchoredPosition;
        int posX = 0;
        for(int i = 0; i < race.carNames.Count; i++)
        {
            var nItem = Instantiate(baseCarItem, baseCarItem.transform.parent);
            nItem.rect.anchoredPosition = newpos;

            if(posX == 0) { posX++; newpos.x += baseCarItem.rect.sizeDelta.x + 15; }
            else
            {
                posX = 0;
                newpos.x = baseCarItem.rect.anchoredPosition.x;
                newpos.y -= baseCarItem.rect.sizeDelta.y + 15;
            }

            nItem.SetCarName(i, race.carNames[i]);
            carItems.Add(nItem);
        }
        baseCarItem.gameObject.SetActive(false);
    }



    void UNetVersion()
    {

    }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool dirty = false;
        dirty |= base.OnSerialize(writer, forceAll);

        return dirty;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }

    public override void PreStartClient()
    {
        base.PreStartClient();
    }
}
