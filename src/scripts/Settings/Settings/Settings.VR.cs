/*
 * Holds the VR option that sets XRSettings.showDeviceView. The private lastValue caches the last
 * value written, and GetValue reports that cache instead of reading XRSettings. The default is
 * true.
 */
using UnityStandardAssets.ImageEffects;
using UnityEngine;
using UnityEngine.XR;

partial class SettingsValues : Values
{
    internal class VR : Values
    {
        internal VR_ShowDeviceView DeviceView;

        internal VR()
        {
            DeviceView = new VR_ShowDeviceView() { parent = this};
        }

        internal class VR_ShowDeviceView : Value
        {
            internal override string GetValue()
            {
                return !lastValue ? "false" : "true";
            }

            internal override void SetValue(string setVal)
            {
                XRSettings.showDeviceView = lastValue = nHelp.toBoolSafe(setVal);               
            }
            internal override void ToDef()
            {
                XRSettings.showDeviceView = lastValue = true;
            }

            private bool lastValue = true;
        }
    }
}
