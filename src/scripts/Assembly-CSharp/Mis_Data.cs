/*
 * Scene-wide holder of mission UI pieces and sound objects, reached through the static me field
 * set in Awake; the last instance to wake replaces any earlier one. Awake also activates the
 * button-click sound object.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

public class Mis_Data : MonoBehaviour
{
    public static Mis_Data me;

    [System.Serializable]
    public class MisSoundData
    {
        public GameObject MissionMessegPointSound;
        public GameObject StartFirstMissionSound;
        public GameObject ButtonClickSound;
        public GameObject CoinSound;
        public GameObject ShopForMenuSound;
    }

    public Mis_Anim mis_complite;
    public Mis_Anim mis_fail;
    public Mis_Message ui_message;

    public Mis_Data.MisSoundData mis_sound;

    void Awake()
    {
        me = this;
        mis_sound.ButtonClickSound.SetActive(true);
    }
}
