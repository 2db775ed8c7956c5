/*
 * Groups touch and mouse input settings. Its only entry, InvMouseY, keeps the inverted-Y flag in a
 * static isInvert, which GetValue reports back as "true" or "false".
 */
using UnityEngine;

partial class SettingsValues : Values
{
    internal class Touches : Values
    {
        internal InvMouseY invMouseY;

        internal Touches()
        {
            invMouseY = new InvMouseY() { parent = this };
        }

        internal class InvMouseY : Value
        {
            public static bool isInvert;

            internal InvMouseY() { strValue = "false"; }

            internal override string GetValue()
            {
                return isInvert ? "true" : "false";
            }

            internal override void SetValue(string setVal)
            {
                isInvert = nHelp.toBoolSafe(setVal);
            }
        }
    }
}
