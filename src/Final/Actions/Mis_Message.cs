/*
 * A modal message box. Show clones Mis_Data.me.ui_message under GameUI.me.rectUI, stores the
 * optional callback and the text, then activates the clone. Yes runs the callback and destroys the
 * box. A static counter tracks the boxes that are alive, and hCursor.CheckState runs again on each
 * create and destroy. The first button is hidden at Start and is shown and made active after 500
 * ms.
 */
using UnityEngine;

public class Mis_Message : MonoBehaviour {
    /// <summary>
    /// Counts boxes created and not yet destroyed. It is always changed before the
    /// hCursor.CheckState call.
    /// </summary>
    internal static int createdCount;


    public delegate void CallBack();
    public Localize msg;

    public MenuButton firstBut;

    public RectTransform panel;
    CallBack call_back;
    Canvas canvas;
    float awake_time;

    void Awake() {
        Debug.Log("Awake Mis_Message", gameObject);
        createdCount++;
        hCursor.CheckState();
        canvas = GetComponent<Canvas>();
        hVR.ApplyNoZTestMat(transform);
        // Keeps the clone inactive until Show has set the callback and the text and activated it
        // again, so Start runs only after that activation.
        gameObject.SetActive(false);
    }
    void Start() {
        firstBut.gameObject.SetActive(false);
        awake_time = nTime.Ms;
    }
    void OnDestroy() {
        call_back = null;
        msg = null;
        createdCount--;
        hCursor.CheckState();
    }
    internal static void Show(string msgTxt, CallBack setCallBack = null, InputControl input = null) {
        if (!input) {
            input = InputControl.GetFirstUser();
        }
        var inst = Instantiate(Mis_Data.me.ui_message);
        inst.transform.SetParent(GameUI.me.rectUI);
        inst.call_back = setCallBack;
        inst.msg.text = msgTxt;
        inst.gameObject.SetActive(true);
    }
    public void Yes() {
        if (call_back != null)
            call_back();
        Destroy(gameObject);
    }
    void Update() {
        hVR.UpToVr(canvas, false);
        hVR.UpCursorPos(panel, transform.rotation);
        // Example: if Start ran at 1000 ms, the button appears on the first frame after 1500 ms.
        // The activeSelf check makes this happen once.
        if (!firstBut.gameObject.activeSelf && nTime.Ms - awake_time > 500) {
            firstBut.gameObject.SetActive(true);
            firstBut.MakeActive(false);
        }
    }
}
