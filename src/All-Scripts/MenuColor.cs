using UnityEngine;
using UnityEngine.UI;

// A colour setting of a menu: a swatch button holding a colour with its metallic and gloss values.
// Pressing it (a click, or Enter once it has the focus) opens the colour picker, which edits those values while it is open.
public class MenuColor : MenuButton
{
    public MenuColorPicker picker;
    public Graphic colorView;
    public bool withMettalic = true;

    Color color = Color.white;
    float mettalic;
    float gloss;

    protected override bool isContainValue() { return false; }

    internal Color GetColor() { return color; }
    internal float GetMettalic() { return mettalic; }
    internal float GetGloss() { return gloss; }

    internal void SetColor(Color setColor)
    {
        color = setColor;
        UpView();
    }

    internal void SetMettalic(float setMettalic)
    {
        mettalic = setMettalic;
        UpView();
    }

    internal void SetGloss(float setGloss)
    {
        gloss = setGloss;
        UpView();
    }

    internal override void MakeActive(bool isMouseKlick)
    {
        bool open = isMouseKlick || focusManger.curActive == this;
        base.MakeActive(isMouseKlick);
        if (!open || !picker)
            return;
        picker.gameObject.SetActive(true);
        picker.eventUp = null;
        if (withMettalic)
            picker.SetMettalicEdit(true);
        else
            picker.SetAlphaEdit(true);
        picker.SetColor(color);
        picker.mettalic.SetCur(mettalic);
        picker.gloss.SetCur(gloss);
        picker.eventUp = PickerChanged;
    }

    void PickerChanged()
    {
        color = picker.GetColor();
        if (withMettalic)
        {
            mettalic = picker.mettalic.GetCur();
            gloss = picker.gloss.GetCur();
        }
        UpView();
    }

    void UpView()
    {
        if (colorView)
            colorView.color = color;
    }
}
