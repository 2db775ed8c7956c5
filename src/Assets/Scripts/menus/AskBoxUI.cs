/// <summary>
/// Modal yes/no prompt. Show clones the template held by Nuligine.me.ui, stores the callback,
/// parents it under the game UI, sets the text and focuses the first button. Yes or Cansel sets its
/// flag, passes the box to the callback and destroys it. createdCount counts instances whose Awake
/// has run and is paired with hCursor.CheckState on creation and destruction.
/// </summary>
public class AskBoxUI : UnityEngine.MonoBehaviour
{
    public Localize msg;
    public MenuButton firstBut;
    public UnityEngine.RectTransform panel;
    internal bool isYes;
    internal bool isCansel;
    internal static int createdCount;

    public delegate void Result(AskBoxUI menu);
    Result result;

    UnityEngine.Canvas canvas;

    void Awake()
    {
        createdCount++;
        hCursor.CheckState();
        canvas = GetComponent<UnityEngine.Canvas>();
        hVR.ApplyNoZTestMat(transform);
        // Starts hidden; Show reactivates it after the text and callback are set.
        gameObject.SetActive(false);
    }
    void OnDestroy()
    {
        result = null;
        msg = null;
        createdCount--;
        hCursor.CheckState();
    }

    internal static void Show(string msgTxt, Result setCallBack)
    {
        var copy = UnityEngine.Object.Instantiate(Nuligine.me.ui.askBoxUI);
        copy.result = setCallBack;
        copy.transform.SetParent(GameUI.me.rectUI);
        copy.msg.text = msgTxt;
        copy.gameObject.SetActive(true);
        copy.firstBut.MakeActive(false);
    }
    public void Yes()
    {
        isYes = true;
        // Requires the callback that Show sets; the caller reads isYes or isCansel from the passed
        // box.
        result(this);
        UnityEngine.Object.Destroy(gameObject);
    }
    public void Cansel()
    {
        isCansel = true;
        result(this);
        UnityEngine.Object.Destroy(gameObject);
    }

    private void Update()
    {
        hVR.UpToVr(canvas, false);
        hVR.UpCursorPos(panel, transform.rotation);
    }
}
