/*
 * Base component for a menu group under the escape menu's top panel. On enable it hands itself to
 * MenuTopPanel, which can then show its label; subclasses override the virtual hooks, and the
 * defaults accept back presses and replacement.
 */
using UnityEngine;

public class MenuSetTopGroup : MonoBehaviour {

    public string set_text;

    public bool hideTopPanel = false;

    //-- Dynamic
    internal MenuSetTopGroup wasBeforeThisGropu;
    internal bool menuNowActive;

    /// <summary>
    /// Null whenever no escape menu is enabled, so OnEnable then skips the panel update.
    /// </summary>
    public MenuTopPanel top_panel { get { return (MenuEsc.me) ? MenuTopPanel.me : null; } }

    internal void OnEnable() {
        if (top_panel) top_panel.SetGropuTxt(this);
    }

    internal virtual string GetText() { return set_text; }


    internal virtual bool backPressed() {
        return true;
    }

    internal virtual bool isNeedReplaceCurMenu(MenuSetTopGroup menu) {
        return true;
    }

    internal virtual void ChangeNowActive(bool setNowActive, bool isBackPressed) {
        menuNowActive = setNowActive;
    }

    internal virtual bool IsIgnoreBackAndShowReturn2Game() { return false; }
}
