/*
 * Base class for a phone app, holding a stack of sub-screens above mainScreen. The top of the
 * stack is the current screen, or mainScreen when the stack is empty. GamePhone calls BackPressed
 * and uses the current screen for colour and scale.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamePhone_App : MonoBehaviour {

    internal GamePhone findPhone { get { return GetComponentInParent<GamePhone>(); } }

    public GamePhone_AppScreen mainScreen;


    internal GamePhone_AppScreen curScreen {
        get {
            if (nHelp.NotEmpty(screenStack))
                return nHelp.Last_NoAlloc(screenStack);
            else return mainScreen;
        }
    }

    internal List<GamePhone_AppScreen> screenStack = new List<GamePhone_AppScreen>();

    public void OpenSubScreen(GamePhone_AppScreen screen) {
        // Opening the screen that is already current is ignored. Otherwise the current screen is
        // hidden and the new one is pushed.
        if (curScreen == screen) return;
        Debug.Log("App " + name + " select sub screen " + screen.name);
        if (curScreen) curScreen.gameObject.SetActive(false);
        screenStack.Add(screen);
        screen.gameObject.SetActive(true);
        GetComponentInParent<GamePhone>().UpScreenColor();
    }

    /// <summary>
    /// Pops the top sub-screen and shows the one beneath. Returns false when nothing was stacked,
    /// which lets GamePhone go home. The background colour is refreshed by GamePhone.PressBack.
    /// </summary>
    internal virtual bool BackPressed(GamePhone phone) {
        if (nHelp.NotEmpty(screenStack)) {
            curScreen.gameObject.SetActive(false);

            screenStack.RemoveAt(screenStack.Count - 1);
            if (curScreen) {
                curScreen.gameObject.SetActive(true);
            }

            return true;
        } else {
            return false;
        }
    }
}
