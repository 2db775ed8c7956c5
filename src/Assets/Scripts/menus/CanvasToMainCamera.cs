/// <summary>
/// When isUsed is set before Awake, switches the canvas to screen-space-camera on the main camera
/// at plane distance 100. While isUsed is set, the canvas then follows the configured display
/// index, checked about every 61 frames.
/// </summary>
[UnityEngine.RequireComponent(typeof(UnityEngine.Canvas))]
public class CanvasToMainCamera : UnityEngine.MonoBehaviour
{
    UnityEngine.Canvas canvas;
    static bool wasPrint;

    internal static bool isUsed;
    void Awake()
    {
        if (isUsed)
        {
            canvas = GetComponent<UnityEngine.Canvas>();
            canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = UnityEngine.Camera.main;
            canvas.planeDistance = 100;
        }
    }
    int SkipCount;
    private void Update()
    {
        // SkipCount starts at 0, so the first check runs on the second Update and then every 61
        // frames.
        if (SkipCount-- < 0)
        {
            SkipCount = 60;
            if (isUsed && SettingsValues.me != null)
            {
                var targ = SettingsValues.me.render.activeDisplay.DisplayIndex();
                if (targ != canvas.targetDisplay)
                {
                    canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceOverlay;
                    canvas.targetDisplay = targ;
                    canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceCamera;
                }
            }
        }
    }

}
