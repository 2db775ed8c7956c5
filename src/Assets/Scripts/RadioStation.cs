/*
 * Models a station as one endless looping playlist that every listener hears at the same point.
 * Awake gathers the voice and music items that have clips, gives each a distinct random key, adds
 * up their lengths in fullLen and sorts by key to get the playing order in efir. Save and Load
 * store those keys by clip name, so an order can be restored or shared. Play maps the current time
 * onto the loop and starts the clip and offset found there.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class RadioStation : MonoBehaviour
{
    [Serializable]
    public class Item
    {
        public AudioClip clip;
        internal string clipName;
        internal float clip_len;
        /// <summary>
        /// Sort key that sets the item's place in efir; MakeRandom keeps keys distinct within one
        /// station.
        /// </summary>
        internal int randomInt;

        internal void Save(XmlElement el)
        {
            nHelp.SetString(el, "clip", clipName);
            nHelp.SetInt(el, "rnd", randomInt);
        }
        internal void Load(XmlElement el)
        {
            randomInt = nHelp.GetInt(el, "rnd", 0);
        }
    }

    /// <summary>
    /// At 1 lengths and offsets are unscaled; clip_len is divided by it, audio.time is multiplied
    /// by it and pitch is set to it.
    /// </summary>
    const float speed_test = 1f;
    public Item[] voices = new Item[0];
    public Item[] musics = new Item[0];
    public Sprite sprite;
    List<Item> efir = new List<Item>();

    float fullLen;
    /// <summary>
    /// Recorded in Awake and subtracted from network time when not in single mode.
    /// </summary>
    float start_time;
    void Awake()
    {
        fullLen = 0;
        start_time = nTime.Ms;
        // Voices are added before musics; items without a clip are left out of the playlist and
        // out of fullLen.
        efir = new List<Item>(voices.Length + musics.Length); 
        foreach (Item a in voices)
        {
            if (a.clip)
            {
                a.clipName = a.clip.name;
                a.randomInt = MakeRandom(efir);
                a.clip_len = a.clip.length / speed_test;
                fullLen += a.clip_len;
                efir.Add(a);
            }
        }
        foreach (Item a in musics)
        {
            if (a.clip)
            {
                a.clipName = a.clip.name;
                a.randomInt = MakeRandom(efir);
                a.clip_len = a.clip.length / speed_test;
                fullLen += a.clip_len;
                efir.Add(a);
            }
        }

        efir.Sort((Item a, Item b) => {
            return a.randomInt.CompareTo(b.randomInt);
        });
    }

    /// <summary>
    /// Keeps drawing values until one is not already the key of any item in the list.
    /// </summary>
    int MakeRandom(List<Item> items)
    {
        while (true)
        {
            int rnd = mRandom.Range(0, 100);
            bool win = false;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].randomInt == rnd)
                {
                    win = true;
                    break;
                }
            }
            if (win == false)
                return rnd;
        }
    }
    
    internal void Save(XmlElement el)
    {
        nHelp.SetString(el, "name", name);
        for (int i = 0; i < efir.Count; i++)
        {
            efir[i].Save(nHelp.Add(el, "v")); 
        }
    }
    internal void Load(XmlElement el)
    {
        // Only clips found by name take the stored key; the others keep their current one, and the
        // list is sorted again afterwards.
        for (var v = (XmlElement)el.FirstChild; v != null; v = (XmlElement)v.NextSibling)
        {
            string key = nHelp.GetString(v, "clip");
            foreach (var ef in efir)
            {
                if (ef.clip && ef.clip.name == key)
                {
                    ef.randomInt = nHelp.GetInt(v, "rnd");
                    break;
                }
            }
        }

        efir.Sort((Item a, Item b) => {
            return a.randomInt.CompareTo(b.randomInt);
        });
    }

    internal void Play(AudioSource audio)
    {
        audio.clip = null;
        // With an empty playlist or when lastWasServer is set, the clip is cleared and nothing
        // plays.
        if (nHelp.isEmpty(efir) || NetManager.lastWasServer)
            return;

        // An online client waits for network time to be ready, because the offset is computed from
        // it.
        if (NetManager.isOnlineClient && !NetworkTime.isReadyToUse)
        {
            audio.Stop();
            return; //Nuligine Online, but time sync not loaded
        }

        // Time in milliseconds converted to seconds: local time in single mode, otherwise network
        // time minus start_time.
        float time = (NetManager.isSingleMode ? nTime.Ms : (nTime.NetworkTimeCached - start_time)) / 1000f;

        // Example: fullLen 300 s and time 725 leave 125; with clips of 100, 50 and 150 s, the
        // first is skipped (125 - 100 = 25) and the second plays from 25 s.
        while (time >= fullLen)
            time -= fullLen;
        for (int i = 0; i < efir.Count; i++)
        {
            var item = efir[i];
            if(time >= item.clip_len)
            {
                time -= item.clip_len;
                continue;
            }
            audio.clip = item.clip;
            audio.time = time * speed_test;
            audio.Play();
            audio.pitch = speed_test;
            return;
        }
        // Reached only when the remaining offset is not covered by any clip.
        Debug.LogWarning("Not found any clip for offset: " + time + " radioStation: " + name);
    }
 
}
