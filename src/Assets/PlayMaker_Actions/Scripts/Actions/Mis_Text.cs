/*
 * Shows each showText string in turn, then finishes the state. If autoCloseTime is above
 * Mathf.Epsilon, each string becomes a timed GameUI popup and OnUpdate calls ShowTxt again when
 * the time is up. Otherwise Mis_Message.Show is passed ShowTxt as its callback, which chains to
 * the next string. OnEnter can set Nuligine.me.isPaused and OnExit clears it.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [Tooltip("Show Text in game, with button")]
    [ActionCategory(ActionCategory.Audio)]
    public class Mis_Text : FsmStateAction
    {
        [Tooltip("If AutoClose is more then 0")]
        public FsmBool IsShowInBottom = false;

        [Tooltip("Pause while text's showing")]
        public FsmBool PauseGame = false;
        [Tooltip("Freezee Player car while text's showing")]
        public FsmBool FreezePlayerCar = true;
        [Tooltip("Show text for player")]
        public FsmString[] showText;

        [Tooltip("Use Auto close after time")]
        public FsmFloat autoCloseTime;

        /// <summary>
        /// Index of the next string to show; OnExit sets it back to zero so a re-entered state
        /// starts from the first string.
        /// </summary>
        int cur_index = 0;

        public override void Reset()
        {

            showText = new FsmString[]{"text 1"};

            cur_index = 0;
        }

        public override void OnEnter()
        {

            if (PauseGame.Value)
            {
                Nuligine.me.isPaused = true;
            }
            ShowTxt();


        }

        void ShowTxt()
        {
            // Once past the last string, or with an empty array, the action finishes.
            if (cur_index >= showText.Length)
            {
                Finish();
                return;
            } 
            if(autoCloseTime.Value > Mathf.Epsilon)
            {
                GameUI.me.ShowPopup(showText[cur_index].Value, autoCloseTime.Value, IsShowInBottom.Value);
                cur_index++;
                last_time_show = nTime.GameThisFrame;
            }else
            {
                Mis_Message.Show(showText[cur_index].Value, ShowTxt);
                cur_index++;
            }


        }

        float last_time_show = 0;
        public override void OnUpdate()
        {

            if(FreezePlayerCar.Value && InputControl.firstUser && InputControl.firstUser.currentOrParent is CarControl)
            {
                InputControl.firstUser.currentOrParent.ToCar().FrezeeMoveByXZ(0.93f, 0.1f);
            }

            // Stays zero until a timed popup is shown, so the message path never triggers the
            // timer.
            if(last_time_show < Mathf.Epsilon)
            {
                return;
            }

            // The difference is divided by 1000 first, so a difference of 3000 with autoCloseTime
            // 3 shows the next string.
            if( (nTime.GameThisFrame -last_time_show) / 1000f >= autoCloseTime.Value)
            {
                ShowTxt();
            }
        }


        public override void OnExit()
        {
            base.OnExit();

            cur_index = 0;
            if (PauseGame.Value)
            {
                Nuligine.me.isPaused = false;
            }
        }

    }
}
