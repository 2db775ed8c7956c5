/*
 * Shows a frame-rate readout with a garbage indicator and, for online clients, sends the rate over
 * the network. root is active when the static flag is set or FPS_must_be_visible.arr is not empty,
 * and this is applied through the instance me that Awake registers; mUpdate does work only when
 * AnaliticsFps.fps changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class hFPS : MonoBehaviour {
  static bool _isVisible;

  public static bool isVisible {
    get { return _isVisible; }
    set {
      // Unchanged values return early; before Awake runs, me is null and Awake applies the flag
      // itself.
      if (value == _isVisible) return;
      _isVisible = value;
      if (me) me.CheckOnVisible();
    }
  }
  public static bool isActualyVisible => _isVisible || FPS_must_be_visible.arr.NotEmpty();

  internal static hFPS me;

  public Transform root;
  public Text gpuTxt;
  public Text cpuTxt;
  public TextMeshProUGUI fpsTxt;
  public Image cpu, gpu;
  public Image garbage;

  void Awake() {
    me = this;
    CheckOnVisible();
  }

  internal void CheckOnVisible() {
    root.gameObject.SetActive(isActualyVisible);
  }

  private float showGarbageTime;

  int lastShowFps;
  internal void mUpdate() {
    if (lastShowFps != AnaliticsFps.fps)
    {
      lastShowFps = AnaliticsFps.fps;
      if (root.gameObject.activeSelf) {
        fpsTxt.text = lastShowFps.ToString();
        // The icon stays lit for 3000 ms after ShowGarbage stamps the time; a zero time means it
        // was never shown.
        garbage.enabled = showGarbageTime > 0 && nTime.Ms_thisFrame - showGarbageTime < 3000;
      }

      if (NetManager.isOnlineClient && NetChat.me && NetChat.me.needSendFps) {
        var playerWhoUseChat = InputControl.firstUser;
        if (playerWhoUseChat && playerWhoUseChat.netInput)
          playerWhoUseChat.netInput.Cmd_Fps((byte)lastShowFps);
      }
    }
  }

  internal static void ShowGarbage(bool isLowMem) {
    if (!me) return;
    me.garbage.enabled = true;
    var col = isLowMem ? Color.red : Color.green;
    col.a = .85f;
    me.garbage.color = col;
    me.showGarbageTime = nTime.Ms_thisFrame;
  }
}
