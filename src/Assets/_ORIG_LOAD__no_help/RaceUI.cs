/*
 * Race HUD that shows the position and lap counters and a back-to-race countdown for one
 * InputControl. Awake hides it and Init shows it. The setters cache the last values so the text is
 * rebuilt only when something changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceUI : MonoBehaviour
{
    internal InputControl input;

    [Header("Позиция Круги")]
    public RectTransform PosLapsRoot;
    public Text Position;
    public Text Laps;
    [Header("Назат в гонку")]
    public RectTransform Back2RaceRoot;
    public Text Back2RaceTxt;

    int oldPos = -1, oldCount = -1, oldLaps = -1;
    private bool isShowGui = false;

    int _outOfRaceTime = 0;
    public int outOfRaceTime
    {
        get => _outOfRaceTime;
        set
        {
            if (_outOfRaceTime == value) return;

            _outOfRaceTime = value;

            // Counts down from 10: a value of 3 shows 7. The panel is hidden at 0 and past 10, and
            // any new value above 10 finishes the race for this input.
            int timeLeft = 10 - _outOfRaceTime;

            Back2RaceRoot.gameObject.SetActive(timeLeft >= 0 && _outOfRaceTime > 0);

            Back2RaceTxt.text = timeLeft.ToString();

            if (value > 10)
            {
                Race.cur.Finish(input, false);
            }
        }
    }

    public void UpShowGui()
    {
        /* Установка параметров партов */
        if (SettingsValues.me != null) {
            PosLapsRoot.gameObject.SetActive(SettingsValues.User.ShowGui.isVisibleGui);
        }
    }

    void Awake()
    {
        Back2RaceRoot.gameObject.SetActive(false);

        UpShowGui();
        canvas = GetComponent<Canvas>();
        hVR.ApplyNoZTestMat(transform);
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        Debug.Log("GameUI Destroyed!");
    }

    public void Init(InputControl inputControl)
    {
        // Index 0 places it behind its later siblings.
        transform.SetSiblingIndex(0);
        input = inputControl;
        gameObject.SetActive(true);
        imgRoot = GameUI.me.rectUI;
    }

    RectTransform imgRoot;
    Canvas canvas;
    void Update()
    {
        hVR.UpToVr(canvas, false);
    }

    internal void SetLaps(int setLaps, int setofLaps)
    {
        // Only a change of the current lap refreshes the text; a new total on its own is not
        // shown.
        if (oldLaps == setLaps) return;

        oldLaps = setLaps;
        Laps.text = setLaps + "/" + setofLaps;
    }

    public void SetPos(int setPos, int setPosOf)
    {
        if (oldPos == setPos && oldCount == setPosOf) return;

        oldPos = setPos;
        oldCount = setPosOf;

        Position.text = setPos + "/" + setPosOf;
    }
}
