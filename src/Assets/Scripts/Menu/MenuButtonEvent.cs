/*
 * Clickable menu button without a stored setting: isContainValue returns false, so it never loads
 * or saves values. The first activation only focuses it unless it came from a mouse click, which
 * also fires OnClickEvent and CallBackEvent; activating it again while focused fires them, except
 * for a non-mouse press when ignoreRenturnPressed is set. SetContentActive recolours panel and
 * text for selected, hover and disabled states.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuButtonEvent : MenuButton
{
    internal delegate void CallBackEventType(MenuButtonEvent we);
    internal Color textColor = Color.white;
    internal Color panelColor;
    Graphic panel;
    public Localize text;
    public bool notHideBackGround;
    public UnityEvent OnClickEvent;
    internal CallBackEventType CallBackEvent;
    internal bool ignoreRenturnPressed;

    /// <summary>
    /// Keeps the original panel and text colours that selection swaps between; without text, white
    /// at 0.7 alpha stands in for the text colour.
    /// </summary>
    protected virtual void Awake()
    {
        panel = GetComponent<Graphic>();
        panelColor = panel.color;
        textColor = text ? text.ui.color : new Color(1, 1, 1, 0.7f);

        SetContentActive(false);
    }
    protected override bool isContainValue()
    {
        return false;
    }
    internal override void MakeActive(bool isMouseKlick)
    {
        // A disabled button ignores activation only outside the editor and debug builds.
        if (!Application.isEditor && !Debug.isDebugBuild && _nowButtonDissabe)
        {
            return;
        }

        if (focusManger && focusManger.curActive != this)
        {
            base.MakeActive(isMouseKlick);
            if (isMouseKlick)
                {
                    OnClickEvent.Invoke();
                    if (CallBackEvent != null)
                        CallBackEvent(this);
                }
        }
        else
        {
            if (OnClickEvent != null)
            {
                if (!isMouseKlick && ignoreRenturnPressed)
                {
                    return;
                }

                OnClickEvent.Invoke();
                if (CallBackEvent != null)
                    CallBackEvent(this);
            }
        }
    }
    /// <summary>
    /// Later steps override earlier ones: selection swaps panel and text colours, an unselected
    /// panel turns transparent unless notHideBackGround, hover adds 0.3 alpha, the disabled state
    /// forces grey, and UpPanelColor's hover tint and styles apply last.
    /// </summary>
    internal override void SetContentActive(bool set)
    {
        if (Application.isPlaying && canChangeColor)
        {
            if (panel)
            {
                panel.color = isSelected ? textColor : panelColor;
            }
            if (text)
            {
                text.ui.color = isSelected ? panelColor : textColor;
            }

            if (!isSelected && !notHideBackGround && panel)
            {
                panel.color = new Color(0, 0, 0, 0);
            }
            if (lastUnderMouse)
            {
                float plusFocus = 0.3f;
                panel.color = panel.color + new Color(0, 0, 0, plusFocus);
            }
            if (_nowButtonDissabe)
            {
                float greyColor = 0.4f;
                if (panel)
                {
                    panel.color = new Color(greyColor, greyColor, greyColor, 1);
                }
                if (text && text.ui)
                {
                    text.ui.color = new Color(1, 1, 1, 0.3f);
                }
            }

            UpPanelColor(panel, text ? text.ui : null);

        }
    }
}
