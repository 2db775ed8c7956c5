using UnityEngine;
using UnityEngine.UI;

// A further colour style of a menu button: its MenuButton applies `style` to the `applyFor` graphic with its own state.
public class MenuButtonStyle : MonoBehaviour
{
    public MenuStyle style;
    public Graphic applyFor;

    void Awake()
    {
        MenuButton button = GetComponentInParent<MenuButton>();
        if (button)
            button.styles.Add(this);
    }
}
