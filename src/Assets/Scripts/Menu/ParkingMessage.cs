/*
 * Shows a parking message on its own canvas and keeps it updated for VR each frame. Setting
 * IsFinished to true hides the canvas and blocks further Show calls, while setting it to false
 * shows the drive-to-finish text again.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class ParkingMessage : MonoBehaviour
{
    Canvas canvas;
    public Localize txt;

    bool _isFinished;
    public bool IsFinished
    {
        get { return _isFinished; }
        set
        {
            _isFinished = value;
            if (_isFinished)
            {
                if (canvas)
                    canvas.enabled = false;
                return;
            }
            // Runs after _isFinished is cleared, so Show is not blocked; canvas must already be
            // cached by Awake.
            Show("park_drive_to_the_finish");
            canvas.enabled = true;
        }
    }

    void Awake()
    {
        hVR.ApplyNoZTestMat(transform);
        canvas = GetComponent<Canvas>();
    }

    void Update()
    {
        hVR.UpToVr(canvas, false);
    }

    internal void Show(string set)
    {
        if (IsFinished)
            return;
        gameObject.SetActive(true);
        txt.text = set;
    }
}
