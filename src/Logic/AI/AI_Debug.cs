/*
 * Shows AI state on screen for one AI_Core. A LineRenderer traces the movement path corners, and a
 * GUI box over the head shows TextToDebug. _OnGUI is driven from outside. It draws the path only
 * for AI_Police and AI_Human_Traffic, which expose their paths.
 */
using System;
using UnityEngine;
using WebSocketSharp;

public class AI_Debug : MonoBehaviour {

    AI_Core _aiCore;
    Vector3 _oldPos;
    LineRenderer _line;

    void Start() {
        _line = GetComponent<LineRenderer>();
        if (!_line) {
            _line = gameObject.AddComponent<LineRenderer>();
        }
        _line.startWidth = _line.endWidth = 0.05f;
        _line.material = Resources.Load<Material>("AI/LineDebug");
    }

    internal void SetAICore(AI_Core core) {
        _aiCore = core;
    }

    public void DisableLine() {
        if (_line) {
            _line.enabled = false;
        }
    }

    /// <summary>
    /// Destroying the line on disable makes later path drawing return early, because _line is then
    /// null.
    /// </summary>
    public void OnDisable() {
        UnityEngine.Object.Destroy(_line);
    }

    void OnDestroy() {
        OnDisable();
    }

    void DrawMovementPath(AI_Core player) {
        if (!player) {
            return;
        }

        if (!_line) {
            return;
        }

        _line.enabled = true;

        var am = player as AI_Police;
        if (am) {
            InternalDrawMovementPath(am.GetMovementPath(), _line);
            return;
        }

        var aH = player as AI_Human_Traffic;
        if (aH) {
            InternalDrawMovementPath(aH.GetMovementPath(), _line);
            return;
        }
    }

    /// <summary>
    /// A path needs at least two corners. Shorter or null paths hide the line.
    /// </summary>
    void InternalDrawMovementPath(Vector3[] corners, LineRenderer lineRenderer) {
        if (corners == null || corners.Length < 2) {
            if (lineRenderer.enabled) {
                lineRenderer.enabled = false;
            }
            return;
        }

        if (!lineRenderer.enabled) {
            lineRenderer.enabled = true;
        }

        lineRenderer.positionCount = corners.Length;
        lineRenderer.SetPositions(corners);
    }

    public void _OnGUI() {
        DrawMovementPath(_aiCore);

        if (!_aiCore || !_aiCore.enabled) {
            return;
        }

        if (_aiCore.TextToDebug.IsNullOrEmpty()) {
            return;
        }

        float screen_width = Screen.width;
        float maxOffset = screen_width * 0.2f;
        float screen_height = Screen.height;

        // Anchors the label 1.8 units above the body. The x coordinate is later scaled by UI
        // width, so it is handled as a fraction of the screen.
        Vector3 viewPortPos = Cam.me.WorldToScreenPointScreen01(_aiCore.BodyPos + Vector3.up * 1.8f);

        Vector2 UISize = GameUI.me.rectUI.sizeDelta;
        if (viewPortPos.z < 0 || viewPortPos.x < -maxOffset || viewPortPos.x > screen_width) {
            return;
        }
        viewPortPos.x *= UISize.x;
        viewPortPos.x -= 50;
        // Flips y because GUI rectangles are placed from the top of the screen.
        viewPortPos.y = (1f - viewPortPos.y) * UISize.y;

        // A vertical jump over 2 draws at the new spot without saving it. Smaller moves draw at
        // the saved spot and then save the new one. Example: saved y 100, new y 101 draws at 100;
        // new y 110 draws at 110 and keeps 100.
        if (Mathf.Abs(_oldPos.y - viewPortPos.y) > 2 && _oldPos != Vector3.zero) {
            GUI.Box(new Rect(viewPortPos.x, viewPortPos.y, 150, 22), _aiCore.TextToDebug);
        }
        else {
            GUI.Box(new Rect(_oldPos.x, _oldPos.y, 150, 22), _aiCore.TextToDebug);
            _oldPos = viewPortPos;
        }
    }
}
