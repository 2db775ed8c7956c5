/*
 * Stores key bindings for keyboard and joystick, one But entry for each InputBut.But value below
 * Count. Keyboard.But keeps a KeyCode and pushes every change to all InputControl instances.
 * JoyStickS.But keeps a JoyStick.But name and remaps all JoyStick instances. JoyStickS writes a
 * version number on save and loads only data with the matching version, so joystick bindings saved
 * under another version are ignored and the defaults stay.
 */
using UnityEngine;
using System.Xml;
using System.Linq;
using System.Collections.Generic;

partial class SettingsValues : Values
{ 
    internal class Keyboard : Values 
    {
        List<But> buttons = new List<But>();

        internal Keyboard()
        {
            for(int i = 0; i < (int)InputBut.But.Count; i++)
                buttons.Add(new But((InputBut.But)i, this));
        }

        /// <summary>
        /// Linear search that returns 0, KeyCode.None, when the button has no entry.
        /// </summary>
        public KeyCode GetCode(InputBut.But but)
        {
            for (int i = 0; i < buttons.Count; i++)
                if (buttons[i].but == but) return buttons[i].curKeyCode;
            return 0;
        }

        /// <summary>
        /// True when any button is already bound to this key.
        /// </summary>
        public bool GetCodeBusy(KeyCode kode)
        {
            for (int i = 0; i < buttons.Count; i++)
                if (buttons[i].curKeyCode == kode)
                    return true;
            return false;
        }

        internal class But : Value 
        {
            internal InputBut.But but;
            internal KeyCode curKeyCode;
            
            internal But(InputBut.But setBut, Values setParent)
            {
                parent = setParent;
                but = setBut;
                curKeyCode = InputButHelps.DefKey(but);
            }

            internal override void ToDef()
            {
                SetValue(InputButHelps.DefKey(but).ToString());
            }

            internal override string GetValue()
            {
                return curKeyCode.ToString();
            }

            internal override string GetName()
            {
                return but.ToString();
            }

            /// <summary>
            /// Unparsable names and None are ignored, so a binding cannot be cleared this way. A
            /// change is copied into every InputControl's button map.
            /// </summary>
            internal override void SetValue(string setVal)
            {
                KeyCode newCode = (KeyCode)hEnum.ToEnum(setVal, KeyCode.None);

                if (curKeyCode != newCode && newCode != KeyCode.None)
					{
						curKeyCode = newCode;

						for (int i = 0; i < InputControl.inputs.Count; i++)
                        InputControl.inputs[i].buts.SetButKeyCode(but, curKeyCode);
					}
			}
        }
    }

    internal class JoyStickS : Values
    {
        List<But> buttons = new List<But>();
        /// <summary>
        /// Changing curVersion makes Load skip joystick data saved under another version.
        /// </summary>
        private const int curVersion = 2;

        internal JoyStickS(Values setParent)
        {
            parent = setParent;
            for (int i = 0; i < (int)InputBut.But.Count; i++)
                buttons.Add(new But((InputBut.But)i, this));
        }

        /// <summary>
        /// Finds the entry for the button and parses its stored name back into JoyStick.But, with
        /// Unknown as the fallback.
        /// </summary>
        public JoyStick.But GetJoyBut(InputBut.But but)
        {
			return (JoyStick.But)hEnum.ToEnum(buttons.Where(button => button.but == but).Select(button => button.GetValue()).FirstOrDefault(), JoyStick.But.Unknown);
        }

        internal override void  Save(XmlElement xml)
        {
            nHelp.SetInt(xml, "version", curVersion);
            base.Save(xml);
        }

        internal override void  Load(XmlElement xml)
        {
            if (nHelp.GetInt(xml, "version") == curVersion)
                base.Load(xml);
        }

        internal class But : Value 
        {
            internal InputBut.But but;
            
            internal But(InputBut.But setBut, Values setParent)
            {
                parent = setParent;
                but = setBut;
                strValue = InputButHelps.DefJoy(but, player: 0).ToString();               
            }

            internal override void ToDef()
            {
                SetValue(InputButHelps.DefJoy(but, player: 0).ToString());
            }

            internal override string GetName()
            {
                return but.ToString();
            }

            /// <summary>
            /// Rejects Unknown and unchanged strings; otherwise remaps the button on every JoyStick
            /// instance.
            /// </summary>
            internal override void SetValue(string setVal)
            {
                JoyStick.But newCode = (JoyStick.But)hEnum.ToEnum(setVal, JoyStick.But.Unknown);

                if (strValue != setVal && newCode != JoyStick.But.Unknown)
                {
                    strValue = setVal;
                    for (int i = 0; i < JoyStick.instances.Count; i++)
                        JoyStick.instances[i].MapButton(but, newCode);
                }
            }

            /// <summary>
            /// Parses the stored name as a KeyCode, giving None when it is not a KeyCode name.
            /// </summary>
            internal KeyCode GetKeyCode()
            {
                return (KeyCode)hEnum.ToEnum(strValue, KeyCode.None);
            }
        }
    }   
}
