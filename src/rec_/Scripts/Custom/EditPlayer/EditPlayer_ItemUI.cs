/*
 * A category button in the player editor. It passes its list of skin types to the parent
 * EditPlayer_UI, and it shows its nowSelect marker only when the editor's current type list
 * matches its own.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class EditPlayer_ItemUI : MonoBehaviour
{
	public List<PlayerSkin.Type>    curTypes = new List<PlayerSkin.Type>();
	public Text                     countTxt;
	int                             curIdx;
	public Text 				    cost;
	public GameObject			    costDiamonds;
	public GameObject			    costCoins;
	public Sprite				    sellSprite;
	public GameObject   		    nowSelect;

	void Awake()
	{
		if(nowSelect)
			nowSelect.SetActive(false);
		if(cost)
			cost.gameObject.SetActive(false);
	}
	
	public void MakeGroupSelect()
	{
		base.GetComponentInParent<EditPlayer_UI>().SetCurType(curTypes);
	}

	public void SetNowSelectType(List<PlayerSkin.Type> setType)
	{
		// Lists match only when they have equal length and the same types in the same order. A
		// list holding the same types in another order clears the marker.
		bool is_It_ItemEdit = setType.Count == curTypes.Count;
		for(int i=0;is_It_ItemEdit && i<setType.Count;i++)
			if(setType[i] != curTypes[i])
				is_It_ItemEdit = false;

		if(nowSelect)
			nowSelect.SetActive(is_It_ItemEdit);
	}


}
