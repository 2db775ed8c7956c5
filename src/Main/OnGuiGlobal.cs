/*
 * Runs immediate-mode GUI only while some registered IOnGuiNeed item wants it. A hidden child
 * component does the drawing, and this component and that child hand control back and forth so
 * that only one of them is enabled. LateUpdate polls the items and wakes the child, and the
 * child's OnGUI disables itself once no item needs drawing. A built-in checker offers buttons that
 * activate the map and traffic objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnGuiGlobal : MonoBehaviour
{
	internal static OnGuiGlobal me;

	public interface IOnGuiNeed
	{
		bool isNeedOnGUI();
		void OnGUI_Manual();
	}

	public static List<IOnGuiNeed> items = new List<IOnGuiNeed>();
	OnGUI_Print on_gui;
	CheckSomeEnable someEnable;
	public GameObject traffic;
	internal GameObject mapGo;

	void Awake()
	{
		me = this;

		GameObject childGO = new GameObject("OnGUI_Gloal");
		childGO.hideFlags = HideFlags.HideAndDontSave;
		on_gui = childGO.AddComponent<OnGUI_Print>();
		on_gui.parent_class = this;
		
		// Starts disabled because the newly added child is enabled, and its first OnGUI hands
		// control back if nothing needs drawing.
		enabled = false;
		CheckMapEnabledL ();
	}
	
	internal static void CheckMapAndTraficEnabled()
	{
		if (me) {
			me.CheckMapEnabledL ();
		}
	}

	void CheckMapEnabledL()
	{
		// The checker is registered at most once, and only if the map or traffic object was
		// inactive at the moment of the check.
		if (someEnable != null) 
		{
			return;
		}

		MapProLoader mapProLoader = Nuligine.me.map;
		mapGo = mapProLoader.gameObject;
		if (!mapGo.activeSelf || !traffic.activeSelf) 
		{
			someEnable = new CheckSomeEnable ();
			someEnable.onGUI = this;
			items.Add (someEnable);
		}
	}
	
	void OnDestroy()
	{
		items.Remove (someEnable);

		GameObject.Destroy(on_gui.gameObject);
		on_gui = null;
		if (me == this) 
		{
			me = null;
		}
	}

	void LateUpdate()
	{
		for (int i=0; i<items.Count; i++) 
		{
			if (items[i].isNeedOnGUI()) 
			{
				on_gui.enabled = true;
				enabled = !on_gui.enabled;
			}
		}
	}

	class OnGUI_Print : MonoBehaviour
	{
		public OnGuiGlobal parent_class;

		void OnGUI()
		{
			bool isNeedPrint = false;
			for (int i=0; i<items.Count; i++) 
			{
				IOnGuiNeed t = items[i];
				if (t.isNeedOnGUI ()) 
				{
					isNeedPrint = true;
					t.OnGUI_Manual ();
				}
			}

			enabled = isNeedPrint;
			parent_class.enabled = !enabled;
		}
	}

	class CheckSomeEnable : IOnGuiNeed
	{
		internal OnGuiGlobal onGUI;
		internal GameObject mapGo;

		public bool isNeedOnGUI(){
			return !onGUI.mapGo.activeSelf || !onGUI.traffic.activeSelf;
		}

		public void OnGUI_Manual()
		{
			Rect r = new Rect(300, 50, 300, 50);
			if (!onGUI.mapGo.activeSelf) 
			{
				if (GUI.Button(r, "Enable Map")) 
				{
					onGUI.mapGo.gameObject.SetActive(true);
				}
				r.y += 70;
			}
			
			if (!onGUI.traffic.activeSelf) 
			{
				if (GUI.Button(r, "Enable Traffic")) 
				{
					onGUI.traffic.gameObject.SetActive(true);
				}
				r.y += 70;
			}
		}
	}
}
