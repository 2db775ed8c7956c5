/*
 * Spawns a weapon prefab once under the owning Control's view transform, or under itself, copies
 * this object's local transform onto it and initializes it. In the editor with ForceInitInGame it
 * spawns at Start with infinite items and a full fill.
 */
using UnityEngine;

public class WeaponeSetup : MonoBehaviour
{
	public Weapone	SelectPrefab;
	public bool ForceInitInGame;

	internal Weapone	created;
	void Start()
	{
		if (ForceInitInGame == true  &&  Application.isEditor)
		{
			Create();
		}
	}

	public Weapone Create()
	{
		if (SelectPrefab != null  &&   !created)
		{
			// Gun prefabs are never spawned from here; the call returns null.
			if (SelectPrefab.GetComponent<Weapone>() is WeaponeGun1)
				return null;

			Control control = GetComponentInParent<Control>();
			created			= (Weapone)Instantiate(SelectPrefab, control ? control.tr_view : transform);
			if (Application.isEditor)
				created.InfinityItems	= ForceInitInGame;

			nHelp.SetLocalTr  (created.transform, transform);

			Weapone weapone					= created.GetComponent<Weapone>();
			if (weapone)
				weapone.Init(this);

			if (Application.isEditor && ForceInitInGame)
			{
				weapone.FillFull();
			}
		}

		return created;
	}
}
