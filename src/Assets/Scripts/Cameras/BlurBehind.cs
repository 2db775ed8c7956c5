using UnityEngine;

// A blur of the scene behind a menu. One that turns off the render settings while it shows
// (the last one enabled) lets the cameras keep their full far clip under the menu podium.
public class BlurBehind : MonoBehaviour
{
    internal static BlurBehind lastAddedDisabler_RenderSettings;
    public bool disableRenderSettings;

    void OnEnable()
    {
        if (disableRenderSettings)
            lastAddedDisabler_RenderSettings = this;
    }

    void OnDisable()
    {
        if (lastAddedDisabler_RenderSettings == this)
            lastAddedDisabler_RenderSettings = null;
    }
}
