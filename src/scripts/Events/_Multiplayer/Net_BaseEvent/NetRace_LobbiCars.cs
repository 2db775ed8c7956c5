/*
 * Button for one car in the race lobby list. SetCarName fills its index, display name and preview.
 * Pressing it in the Lobbi state sends the car and its saved XML to the server, and
 * SetNowSelectedCar toggles its highlight.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Lobby button for choosing a car for the race
/// </summary>
public class NetRace_LobbiCarItem : MenuButtonEvent
{
    public Localize carNameTxt;
    public Text idx;
    public LoadTextureFromResource carImg;
    public Image nowSelected;
    internal string carName;

    /// <summary>
    /// Looked up on every access, not cached.
    /// </summary>
    internal RectTransform rect { get { return GetComponent<RectTransform>(); } }

    //call from editor
    public void PressedEvent()
    {
        // The button must sit under a NetRace in the hierarchy.
        var  race = GetComponentInParent<NetRace>();
        if (race.state != NetRace.CurState.Lobbi)
            return;
        // The player's saved setup for this car goes with the request, and PlayerTryChangeCar
        // stores it as carXml.
        string data = CarSaveLoad.GetXmlForCar(carName);

        InputControl.firstUser.netInput.baseLobby_cmds.Cmd_SetSelectCar(race.gameObject, carName, data);
    }

    internal void SetCarName(int setIdx, string setCarName)
    {
        idx.text = setIdx.ToString();
        carName = setCarName;
        carNameTxt.text = CarData.GetCarNameByCarFileName(carName);

        CarControl car = ControlArray.byType(ControlArray.Type.Car).GetByName(carName)?.control as CarControl;
        // With no matching car control, the preview image stays unchanged.
        if (!car) return;
        carImg.SetTextureName(car.view.getSellTextureFullPath);
    }

    internal void SetNowSelectedCar(string nowSelectCar)
    {
        nowSelected.gameObject.SetActive(carName == nowSelectCar);
    }
}
