/*
 * Plays the radio of the car the first local user is in, through one AudioSource whose volume
 * fades in and out. Update finds the user, fades out and stops when they are not a player in a car
 * or are leaving it, and calls Play when they sit in a car with nothing playing. Play picks the
 * station: networked cars use the synced radioSelect name, local cars keep curRadio or get a
 * random one. SetSelectRadio changes station from a UI sprite, going through a server command and
 * ChangeRadio for networked cars. Save and Load store each station's playlist order as XML.
 */
using System;
using System.Linq;
using System.Xml;
using UnityEngine;

public class Radio : MonoBehaviour
{
    internal static Radio me;
    public float speed_voulume_up = 10f;
    public float speed_voulume_down = 10f;
    /// <summary>
    /// GetRadioXml fills this once with Save and returns the same string on later calls.
    /// </summary>
    public static string savedRaio;
    AudioSource audio;
    InputControl input;

    RadioStation[] stations;
    bool wasSelectDisabledRadioForEditor;

    /// <summary>
    /// Name of the station that stands for the radio being off; used when no selection is synced,
    /// and returned by GetRandomRadio when no Radio exists.
    /// </summary>
    const string disableKey = "Disable";

    public static string GetRadioXml()
    {
        if (!me)
            return "";

        if(savedRaio == null)
            savedRaio = me.Save();

        return savedRaio;
    }
    public static string GetRandomRadio()
    {
        if (!me)
            return disableKey;

        return me.stations[mRandom.Range(0, me.stations.Length)].name;
    }

    void Awake()
    {
        me = this;
        stations = GetComponentsInChildren<RadioStation>();
        audio = GetComponent<AudioSource>();
        // Starts silent; Update raises the volume once a clip plays.
        audio.volume = 0f;
    }
    void OnDestroy()
    {
        if (me == this)
            me = null;
    }

    void Update()
    {
        // The user is found lazily, and Update does nothing until one exists.
        if (!input)
        {
            input = InputControl.GetFirstUser();
            if (!input)   
                return;
        }

        var car = input.currentOrParent as CarControl; 
        // Fades at speed_voulume_down per second: at 10, full volume drops below 0.01 in about 0.1
        // s, and only then is playback stopped.
        if (audio.isPlaying && NeedStopMusic(car, input.current as PlayerControl))
        {
            audio.volume -= Time.deltaTime * speed_voulume_down;

            if(audio.volume < 0.01f)
                audio.Stop();
            return;
        }
        else if (car && !audio.isPlaying)
        {
            Play(car);
            return;
        }


        // Fades in at speed_voulume_up per second, clamped to 1.
        if (audio.isPlaying && audio.volume < 1)
            audio.volume = Mathf.Clamp01(audio.volume + Time.deltaTime * speed_voulume_up);
    }

    bool NeedStopMusic(CarControl car, PlayerControl plyaer)
    {
        // Music stops unless both a car and a player control are found, and also while the player
        // is starting to leave the car.
        if (!car || !plyaer)
            return true;

        return plyaer.InCar.carState == PlayerInCar.CarState.StartCarExit;
    }


    internal void UpdateCurRadioStationPosTime()
    {
        // Restarts the current station; its Play works out the position in the broadcast from the
        // current time.
        InputControl user = InputControl.GetFirstUser();
        if (!user)
            return;

        var car = user.currentOrParent as CarControl;
        if(car && car.curRadio)
            car.curRadio.Play(audio);
    }

    internal void Play(CarControl car)
    {
        // Networked cars take the station only from the synced name; when no station has that
        // name, curRadio keeps whatever it held before.
        if(car.net_control)
        {
            string useRadio = car.net_control.radioSelect;
            if (string.IsNullOrEmpty(useRadio))
            {
                useRadio = disableKey;
            }

            foreach (var c in from l in this.stations where l.name == useRadio select l)
            {
                car.curRadio = c;
                break;
            }
            if (car.curRadio)
            {
                car.curRadio.Play(audio);
                return;
            }

            return;
        }

        if (!car.curRadio)
        {
            // In the editor the first car without a station gets the off station once; later cars,
            // and all cars outside the editor, get a random station.
            if (Application.isEditor && !wasSelectDisabledRadioForEditor)
            {
                wasSelectDisabledRadioForEditor = true;

                foreach (var c in from l in this.stations where l.name == disableKey select l)
                {
                    car.curRadio = c;
                    break;
                }
            }
            else
            {
                car.curRadio = stations[mRandom.Range(0, stations.Length)];
            }
        }

        if (car.curRadio)
        {
            car.curRadio.Play(audio);
        }
    }

    /// <summary>
    /// The sprite identifies the station; the noise effect and volume reset happen even when the
    /// station does not change, so the sound fades back in.
    /// </summary>
    internal void SetSelectRadio(Sprite bySprite)
    {
        if (!input)
            return;

        foreach (var s in stations)
        {
            if (s.sprite == bySprite)
            {
                CachParticles.me.PlayAll(s.transform.position, Quaternion.identity, CarData.me.car_sound.NoiseForRadio);
                audio.volume = 0f;

                var car = input.currentOrParent as CarControl;
                if (!car || car.curRadio == s)
                    return;

                if (car.net_control)
                {
                    // Only the input with authority sends the command; the server applies it in
                    // ChangeRadio.
                    if (input.netInput.hasAuthority)
                        input.netInput.Cmd_ChangeRadio(car.net_control.gameObject, s.name);
                }
                else
                {
                    car.curRadio = s;
                    if (car.curRadio)
                    {
                        car.curRadio.Play(audio);
                    }
                }
                return;
            }
        }
    }

    internal string Save()
    {
        try
        {
            var s = new XmlDocument();
            // Layout is one root element with one st element per station, filled by that station's
            // Save.
            XmlElement el = nHelp.Add(s, "root");
            for (int k = 0; k < stations.Length; k++)
            {
                stations[k].Save(nHelp.Add(el, "st"));
            }
            return s.OuterXml;
        }
        catch(Exception e)
        {
            Debug.LogError("Expection, in radio Save xml, err: " + e);
        }
        return "";
    }
    internal void Load(string txt)
    {
        try
        {
            var doc = new XmlDocument();
            // Setting XmlResolver to null stops the parser from resolving external resources.
            doc.XmlResolver = null;
            doc.LoadXml(txt);
            // Each child of root is matched to a station by its name attribute; names with no
            // station are skipped.
            for (var el = (XmlElement)nHelp.Get(doc, "root").FirstChild; el != null; el = (XmlElement)el.NextSibling)
            {
                string name = nHelp.GetString(el, "name");
                foreach (var s in stations)
                {
                    if (s.name == name)
                    {
                        s.Load(el);
                        break;
                    }
                }
            }
        }
        catch(Exception e)
        {
            // Failures are logged together with the input text, and stations keep their current
            // order.
            Debug.LogError("Expection, in radio load xml, err: " + e);
            Debug.LogError("RadioXml: " + txt);
        }
    }

    internal static void ChangeRadio(NetInputControl netInput, GameObject netCarGo, string setSelectRadio)
    {
        // Runs only on the server and only for a car, and ignores a selection equal to the current
        // one.
        if (!netCarGo || !NetManager.isServer)
            return;

        var c = netCarGo.GetComponent<NetControl>();
        if (!c || !(c.control is CarControl) || c.radioSelect == setSelectRadio)
            return;

        var player = netInput.input.currentPlayer;
        // Only the player who is inside this car may change its station.
        if (player && player.parent_control == c.control)
        {
            c.radioSelect = setSelectRadio;

            //set remote settings for sync
            Control car = c.control;
            // Each child control with a connected network input is sent the new selection through
            // Target_Radio.
            for (int i = 0; i < car.child_controls.Count; i++)
            {
                Control o = car.child_controls[i];
                if (o && o.input && o.input.netInput.isConnected)
                {
                    c.Target_Radio(o.input.netInput.connect2player, setSelectRadio);
                }
            }
        }
    }
}
