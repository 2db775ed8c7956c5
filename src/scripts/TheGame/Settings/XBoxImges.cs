using UnityEngine;

// The XBox pad's button pictures, one per JoyStick.But (in its order), shown for pad bindings in the settings menu.
public class XBoxImges : MonoBehaviour {
	static XBoxImges me;
	public Sprite[] sprites;
	private void Awake(){
		me = this;
	}
	private void OnDestroy(){
		if(me == this)
			me = null;
	}
	internal static Sprite Get(JoyStick.But but){
		if(!me || me.sprites == null || (int)but <= 0 || (int)but >= me.sprites.Length)
			return null;
		return me.sprites[(int)but];
	}
}
