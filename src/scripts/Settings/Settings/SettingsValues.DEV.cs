/*
 * Developer toggles that write straight into static flags: the FPS overlay, the resources info
 * overlay and bonus boxes in races. GetValue reads each flag back as "true" or "false", so no
 * strValue is kept.
 */
using UnityEngine;

partial class SettingsValues : Values
{
	internal class DEV : Values
	{
		internal ShowFPS showFps;
        internal ShowResInfo refInfo;
        internal BonusBoxesInRace bonus_boxes;

		internal DEV()
		{
			showFps = new ShowFPS() { parent = this };
            refInfo = new ShowResInfo() { parent = this };
            bonus_boxes = new BonusBoxesInRace() { parent = this };
        }

		internal class ShowFPS : Value
		{
			internal override string GetValue()
			{
				return !hFPS.isVisible ? "false" : "true";
			}

			internal override void SetValue(string setVal)
			{
				hFPS.isVisible = nHelp.toBoolSafe(setVal);
			}
		}

        internal class ShowResInfo : Value
        {
            internal override string GetValue()
            {
                return !hResourcesInfo.isVisible ? "false" : "true";
            }

            internal override void SetValue(string setVal)
            {
                hResourcesInfo.isVisible = nHelp.toBoolSafe(setVal);
            }
        }

        internal class BonusBoxesInRace : Value
        {
            internal static bool use = false;
            internal override string GetValue()
            {
                return  use == false ? "false" : "true";
            }

            internal override void SetValue(string setVal)
            {
                // Turning bonus boxes off returns every BonusBox to the object cache through
                // CachObj.me.
                use = nHelp.toBoolSafe(setVal);
                if (use == false)
                    CachObj.me.AllByTypeReturnToCach<BonusBox>();
            }
        }

    }
}
