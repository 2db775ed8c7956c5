/*
 * Timed popup text: Show fills both the centre and bottom labels, turns on only one of their roots
 * and sets an expiry in milliseconds. Update hides the object once that time passes. While it is
 * shown, the static used flag is true and the cursor state is rechecked; each enable also plays
 * the mission message sound at the canvas.
 */
using UnityEngine;

public class PopupMessage : MonoBehaviour
{
    public static bool used;
    public bool isVisible;
    float showTime;
    string lastTxt;
    Canvas canvas;
    public GameObject centerRoot;
    public GameObject bottomRoot;
    public Localize txtCenter;
    public Localize txtBottom;

    void Awake()
    {
        hVR.ApplyNoZTestMat(transform);
        canvas = GetComponent<Canvas>();
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (nTime.Ms > showTime)
            Hide();
        hVR.UpToVr(canvas, false);
    }

    internal void Show(string set, float showSec = 2f, bool showAsBottom = false)
    {
        // Repeating the same text while visible is ignored, so it neither extends the timer nor
        // replays the sound.
        if (gameObject.activeSelf && lastTxt == set)
            return;
        lastTxt = set;
        txtCenter.text = txtBottom.text = set;
        gameObject.SetActive(true);
        centerRoot.SetActive(!showAsBottom);
        bottomRoot.SetActive(showAsBottom);
        // For example, showSec 2 sets the expiry 2000 ms after the current time.
        showTime = nTime.Ms + showSec * 1000f;
    }

    void Hide()
    {
        showTime = 0;
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        used = true;
        hCursor.CheckState();
        CachParticles.me.PlayAll(canvas.transform.position, Quaternion.identity, Mis_Data.me.mis_sound.MissionMessegPointSound);
    }

    void OnDisable()
    {
        used = false;
        hCursor.CheckState();
    }
}
