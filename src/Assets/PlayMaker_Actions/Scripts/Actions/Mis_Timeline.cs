/*
 * Plays a PlayableDirector as a PlayMaker state and finishes when it stops playing. With
 * DisableUiAndPlayerInput set, OnEnter finds or adds DisableGameUI and DisablePlayerInput on the
 * owner and enables them, and OnExit disables them again. FadeOnStart holds off Play until the
 * fade coroutine completes, then unfades. FadeOnFinish fades near the end and unfades once
 * playback stops.
 */
using UnityEngine;
using UnityEngine.Playables;
using System.Collections;
using System;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{

    [Tooltip("Start timeline")]
    [ActionCategory(ActionCategory.Audio)]
    public class Mis_Timeline : FsmStateAction
    {
        public PlayableDirector PlayableDirector;
        [Tooltip("Hide Ui and disable player input while timeline is active")]
        public FsmBool DisableUiAndPlayerInput = true;
        [Tooltip("Need to make fade in and fade out when start and finish timeline")]
        public FsmBool FadeOnStart;
        public FsmBool FadeOnFinish;
        
        /// <summary>
        /// Stays false while the start fade runs, so OnUpdate cannot finish the action before Play
        /// has been called.
        /// </summary>
        private bool _isStarted;
        
        private DisableGameUI _disableGameUi;
        private DisablePlayerInput _disablePlayerInput;

        public override void OnEnter()
        {
            if (DisableUiAndPlayerInput.Value)
            {
                _disableGameUi = Owner.GetComponent<DisableGameUI>();
                if (!_disableGameUi)
                {
                    _disableGameUi = Owner.AddComponent<DisableGameUI>();
                }
                _disableGameUi.enabled = true;

                _disablePlayerInput = Owner.GetComponent<DisablePlayerInput>();
                if (!_disablePlayerInput)
                {
                    _disablePlayerInput = Owner.AddComponent<DisablePlayerInput>();
                }
                _disablePlayerInput.enabled = true;
            }

            if (FadeOnStart.Value)
            {
                // Play and _isStarted are set only in the callback, after the fade reports done.
                StartCoroutine(SetFade(true, () =>
                {
                    StartCoroutine(SetFade(false));
                    PlayableDirector.Play();
                    _isStarted = true;
                }));
                return;
            }

            PlayableDirector.Play();
            _isStarted = true;
        }

        public override void OnUpdate()
        {
            if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.F12))
            {
                // In debug builds F12 jumps to the end and finishes at once, without the finish
                // fade.
                PlayableDirector.time = PlayableDirector.duration;
                Finish();
                return;
            }
            
            var state = PlayableDirector.state;
            // PlayableDirector time and duration are in seconds, so this fires within the last
            // half second.
            if (PlayableDirector.duration - PlayableDirector.time < 0.5 && FadeOnFinish.Value)
            {
                StartCoroutine(SetFade(true));
            }
            if (state != PlayState.Playing && _isStarted)
            {
                if (FadeOnFinish.Value)
                {
                    StartCoroutine(SetFade(false));
                }

                Finish();
                _isStarted = false;
            }
        }

        /// <summary>
        /// Asks FadeUI for a 0.5 fade, then checks FadeUI.fadeState each frame until it leaves the
        /// matching moving state before invoking the callback.
        /// </summary>
        private IEnumerator SetFade(bool needFade, Action callBack = null)
        {
            FadeUI.me.SetFade(needFade, 0.5f);

            var isFinished = false;
            while (!isFinished)
            {
                if (needFade)
                {
                    isFinished = FadeUI.fadeState != FadeUI.FadeState.MoveToFade;
                }
                else
                {
                    isFinished = FadeUI.fadeState != FadeUI.FadeState.MoveToUnfade;
                }
                
                yield return new WaitForEndOfFrame();
            }
            
            callBack?.Invoke();
        }

        public override void OnExit()
        {
            if (DisableUiAndPlayerInput.Value)
            {
                // These fields are assigned only when the flag is set, so the same check guards
                // their use here.
                _disableGameUi.enabled = false;
                _disablePlayerInput.enabled = false;
            }

            base.OnExit();
        }

    }
}
