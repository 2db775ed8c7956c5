/*
 * Base menu button that ties an item to a MenuFocusManager found in its parents and to a MenuGroup
 * listing the group's buttons. On Start a button loads its saved setting into itself through
 * SetValue; when a subclass reports a change through ValChanged, the value is written back, saved,
 * and every button in the group reruns Start. MakeActive moves focus between buttons and toggles
 * their content, and MoveFocus picks the nearest group button in a keyboard direction and hands it
 * to the group as needPressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : MenuPress
{
    public MenuStyle style;
    internal MenuFocusManager _focusManger;
    /// <summary>
    /// Looked up from the parents on first use and cached; a missing manager is looked up again on
    /// each access.
    /// </summary>
    internal MenuFocusManager focusManger
    {
        get
        {
            if (_focusManger)
                return _focusManger;
            return _focusManger = GetComponentInParent<MenuFocusManager>();
        }
    }
    protected bool isSelected
    {
        get
        {
            MenuFocusManager m = focusManger;
            if (!m)
                return false;
            return m.curActive == this;
        }
    }

    public bool isSkipSaves;
    protected bool isInitParent;
    public bool isStaickPos;
    /// <summary>
    /// Adds this button to the nearest parent MenuGroup; the flag stops repeated registration.
    /// </summary>
    internal virtual void InitParent()
    {
        if (!isInitParent)
        {
            isInitParent = true;

            MenuGroup mGroup = GetComponentInParent<MenuGroup>();
            if (mGroup != null)
                mGroup.buttons.AddIfNotExits(this);
        }
    }

    /// <summary>
    /// isSkipSaves is raised while the loaded value is applied, so a ValChanged triggered by
    /// SetValue does not write it back; a button with isSkipSaves already set never loads.
    /// </summary>
    internal virtual void Start()
    {
        if (isContainValue() && GetSettingValuesFrom() != null && !isSkipSaves)
        {
            isSkipSaves = true;
            var v = GetSettingValue();
            if (v != null)
            {
                v.Init(this);
                SetValue(v.GetValue());
            }
            else
                Debug.LogError("GetSettingsValue return null, name " + name, this);
            isSkipSaves = false;
        }
        isUnderMouseChanget();
    }
    /// <summary>
    /// Clears the manager's focus so it does not keep pointing at a destroyed button.
    /// </summary>
    void OnDestroy()
    {
        if(isSelected)
        {
            focusManger.curActive = null;

        }
    }
    protected virtual bool isContainValue() { return true; }
    internal virtual void SetValue(string setValue) { }
    internal virtual string GetValue() { return ""; }
    /// <summary>
    /// After saving, rerunning Start on each group button makes them all reload from the saved
    /// values.
    /// </summary>
    protected void ValChanged()
    {
        if (isContainValue() && !isSkipSaves && GetSettingValuesFrom() != null)
        {
            GetSettingValue().SetValue(GetValue());
            SettingsValues.me.Save();

            var arrButton = GetComponentInParent<MenuGroup>().buttons;
            for (int i = 0; i < arrButton.Count; i++)
                arrButton[i].Start();
        }
    }
    protected virtual Values GetSettingValuesFrom()
    {
        return focusManger.saveSettingsTo;
    }
    Values.Value GetSettingValue()
    {
        var v = GetSettingValuesFrom().FindValue(this);
        if (v == null)
            Debug.Log("GetSettingValue by name == null, " + name);
        return v;
    }
    /// <summary>
    /// Acts only when focus changes: the previous button's content goes off, this one's on, then
    /// the escape menu's selection path is refreshed.
    /// </summary>
    internal override void MakeActive(bool isMouseKlick)
    {
        if (focusManger.curActive != this)
        {
            MenuButton last = focusManger.curActive;
            focusManger.curActive = this;
            if (last)
                last.SetContentActive(false);

            SetContentActive(true);
            {
                if (MenuEsc.me)
                    MenuEsc.me.UpdateSelectPath();
            }
        }
    }
    internal void SetActive(bool set)
    {
        gameObject.SetActive(set);
    }
    internal System.Collections.Generic.List<MenuButtonStyle> styles = new System.Collections.Generic.List<MenuButtonStyle>();

    internal virtual void FailMove(Vector2 dir) { }
    internal override void isUnderMouseChanget()
    {
        SetContentActive(isSelected);
    }
    /// <summary>
    /// While under the mouse every channel, alpha included, gains 0.3; then the button style, its
    /// text style and each extra style apply in order.
    /// </summary>
    protected void UpPanelColor(Graphic panel, Graphic text = null)
    {
        if (lastUnderMouse)
        {
            float plusFocus = 0.3f;
            panel.color = panel.color + new Color(plusFocus, plusFocus, plusFocus, plusFocus);
        }

        if (style)
        {
            style.Apply(panel, this);
            if (text != null && style.styleForText)
                style.styleForText.Apply(text, this);
        }
        for (int i = 0; i < styles.Count; i++)
        {
            MenuButtonStyle s = styles[i];
            if (s)
            {
                s.style.Apply(s.applyFor, this);
            }
        }
    }
    /// <summary>
    /// Among active group buttons allowed for keyboard focus, picks the one in the given direction
    /// with the smallest centre distance; if none qualifies, FailMove gets the direction.
    /// </summary>
    internal void MoveFocus(Vector2 by_dir)
    {
        MenuButton select = null;
        float curDist = 0;

        var l = GetComponentInParent<MenuGroup>().buttons;
        for (int i = 0; i < l.Count; i++)
        {
            var b = l[i];
            if (b == this)
                continue;
            if (!b.gameObject.activeSelf || !b.CanUseForFocusKeyBoard())
                continue;
            float dist = 0;
            if (isIntersect(b, by_dir, out dist))
            {
                if (curDist > dist || select == null)
                {
                    curDist = dist;
                    select = b;
                }
            }
        }

        if (select != null)
        {
            var grp = GetComponentInParent<MenuGroup>();
            grp.needPressed = select;
        }
        else
            FailMove(by_dir);
    }
    /// <summary>
    /// This rect shrinks by 2 on each side across the move axis so buttons that only touch edges do
    /// not overlap. Components are truncated to int, so a diagonal like (0.7, 0.7) matches no case.
    /// Vertical moves compare centres, horizontal ones edges with a 10-unit allowance, then overlap
    /// on the other axis is required.
    /// </summary>
    bool isIntersect(MenuButton but, Vector2 dir, out float ret_dist)
    {
        Geom a = new Geom(GetComponent<RectTransform>());
        Geom b = new Geom(but.GetComponent<RectTransform>());
        float minIndent = 10;
        if ((int)Mathf.Abs(dir.x) == 1)
        {
            a.y += 2;
            a.h -= 4;
        }
        else if ((int)Mathf.Abs(dir.y) == 1)
        {
            a.x += 2;
            a.w -= 4;
        }


        bool found = false;
        if ((int)dir.y == 1 && a.GetCenterVertical() < b.GetCenterVertical())
            found = a.intersectsX(b);
        if ((int)dir.y == -1 && a.GetCenterVertical() > b.GetCenterVertical())
            found = a.intersectsX(b);

        if ((int)dir.x == 1 && a.GetLeft() + minIndent > b.GetRight())
            found = a.intersectsY(b);

        if ((int)dir.x == -1 && a.GetRight() - minIndent < b.GetLeft())
            found = a.intersectsY(b);

        if (found)
        {
            ret_dist = (a.GetCenter() - b.GetCenter()).magnitude;
            return true;
        }

        ret_dist = 0;
        return false;
    }

}
