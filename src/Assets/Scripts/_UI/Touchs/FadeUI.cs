/*
 * Drives a full-screen black overlay that fades in and out over the game UI. A fade is wanted
 * while any RequaredFade component is enabled or while the first user's player has been dead long
 * enough, and CheckFade turns that into a SetFade call that starts a timed transition.
 * ManualUpdate is called from outside each frame. It advances the transition, sets the image alpha
 * and settles the state at Faded or Unfaded. fadeState is static, so other code such as the touch
 * controls can read it without an instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeUI : MonoBehaviour
{
	internal static FadeUI me;

	internal const float timeAfterDeadWaitBeforeMove2Fade = 1300;
	internal const float fadeTime = 1200;
	internal Image imgFade;
	float fadeShowTime;
	internal static FadeState fadeState;

	public static bool PlayerDeadNeedFade;

	void Awake()
	{
		me = this;
		// The overlay is the child named "Fade" under GameUI.me.img, so GameUI.me must exist
		// before this Awake runs.
		imgFade = GameUI.me.img.transform.Find("Fade").GetComponent<Image>();
		imgFade.gameObject.SetActive(false);
		// In a real game the screen starts fully black and Faded, and the SetFade(false) below
		// begins the fade-out. When the state is already Unfaded, that call returns early.
		if (Nuligine.RealGame) {
			imgFade.gameObject.SetActive(true);
			imgFade.color = new Color(0, 0, 0, 1);
			fadeState = FadeState.Faded;
		}
		SetFade(false, 0.3f);
	}

	/// <summary>
	/// Enabling any instance requests a fade, and disabling or destroying it withdraws the request.
	/// The most recently added instance supplies the speed scales, which multiply fadeTime, so a
	/// radeSpeed of 2 stretches the fade to 2400.
	/// </summary>
	public class RequaredFade : MonoBehaviour
	{
		public float radeSpeed = 1;
		public float unfadeSpeed = 1;

		private void OnEnable()
		{
			FadeUI.me.requaredFades.Add(this);
			me.CheckFade();
		}

		private void OnDisable()
		{
			FadeUI.me.requaredFades.Remove(this);
			me.CheckFade();
		}

		private void OnDestroy()
		{
			OnDisable();
		}
	}

	static float _scaleFadeSpeed = 1;
	static float _scaleUnfadeSpeed = 1;
	public List<RequaredFade> requaredFades = new List<RequaredFade>();

	private void CheckFade()
	{
		if (requaredFades.Count > 0 || PlayerDeadNeedFade) {
			if (requaredFades.Count > 0) {
				_scaleFadeSpeed = requaredFades.Last_NoAlloc().radeSpeed;
				_scaleUnfadeSpeed = requaredFades.Last_NoAlloc().unfadeSpeed;
			}
			if (fadeState != FadeState.Faded || fadeState != FadeState.MoveToFade) {
				SetFade(true);
			}
		} else {
			if (fadeState != FadeState.Unfaded || fadeState != FadeState.MoveToUnfade) {
				SetFade(false);
			}
		}
	}

	void CheckPlayerDead()
	{
		InputControl inp = InputControl.GetFirstUser();
		bool needFade = false;
		if (inp) {
			PlayerControl p = inp.currentPlayer;
			if (p && p.isDead) {
				// The fade is requested only after the player has been dead for more than
				// timeAfterDeadWaitBeforeMove2Fade, counted from timeLiveZero on the
				// nTime.GameThisFrame clock.
				if (nTime.GameThisFrame - p.timeLiveZero > timeAfterDeadWaitBeforeMove2Fade) {
					needFade = true;
				}
			}
		}
		// CheckFade runs only when the flag flips, not every frame.
		if (PlayerDeadNeedFade != needFade) {
			PlayerDeadNeedFade = needFade;
			CheckFade();
		}

	}
	internal void ManualUpdate()
	{
		CheckPlayerDead();
		// Settled states need no per-frame work; only the two transition states fall through.
		if (fadeState == FadeState.Faded || fadeState == FadeState.Unfaded) return;

		float time = fadeTime * (fadeState == FadeState.MoveToFade ? _scaleFadeSpeed : _scaleUnfadeSpeed);
		float alpha = (nTime.Ms - fadeShowTime) / time;
		float val = Mathf.Clamp01(alpha);
		if (fadeState == FadeState.MoveToFade) {
			if (alpha > 1) {
				fadeState = FadeState.Faded;
				nTime.UpTimeScale();
			}
		} else if (fadeState == FadeState.MoveToUnfade) {
			val = 1 - val;
			if (alpha > 1) {
				fadeState = FadeState.Unfaded;
			}
		}
		imgFade.gameObject.SetActive(fadeState != FadeState.Unfaded);
		// With scale 1 and 600 elapsed since fadeShowTime, alpha is 0.5 and pow(0.5, 0.3) is about
		// 0.81, so the overlay darkens quickly early in a fade-in. Values above 0.99 snap to full
		// black.
		float realVal = (float)System.Math.Pow(Mathf.Clamp01(val), 0.3);
		if (realVal > 0.99f) realVal = 1;

		imgFade.color = new Color(0, 0, 0, realVal);
	}

	public void SetFade(bool needFade, float set_scaleFadeSpeed = 1, float set_scaleUnfadeSpeed = 1)
	{
		if (NetManager.isServer) return;

		// Requests for the state already reached, or already in progress, are ignored so repeated
		// calls do not restart the timer.
		if (needFade && fadeState == FadeState.MoveToFade) return;
		if (needFade && fadeState == FadeState.Faded) return;
		if (!needFade && fadeState == FadeState.Unfaded) return;
		if (!needFade && fadeState == FadeState.MoveToUnfade) return;

		if (needFade) {
			if (fadeState == FadeState.Unfaded || fadeState == FadeState.MoveToUnfade) {
				// The timer restarts from now, so a transition reversed midway starts from its own
				// beginning rather than from the current alpha.
				fadeShowTime = nTime.Ms;
				fadeState = FadeState.MoveToFade;
				imgFade.sprite = null;
				// Puts the overlay last among its siblings so it draws over the other UI.
				MoveFade2Top();
				nTime.UpTimeScale();
			}
		}
		if (!needFade) {
			if (fadeState == FadeState.Faded || fadeState == FadeState.MoveToFade) {
				fadeShowTime = nTime.Ms;
				fadeState = FadeState.MoveToUnfade;
				imgFade.sprite = null;
				nTime.UpTimeScale();
			}
		}
		Debug.Log("change fade state: " + fadeState);
	}

	internal void MoveFade2Top()
	{
		if (imgFade) imgFade.transform.SetAsLastSibling();
	}

	internal enum FadeState
	{
		Unfaded,
		Faded,
		MoveToFade,
		MoveToUnfade
	}
}
