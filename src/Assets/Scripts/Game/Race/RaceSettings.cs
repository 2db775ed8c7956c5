/*
 * Holds the scene's race UI, bonus boxes and race engine list behind the static me, which is set
 * in Awake. It spawns the start and finish animations under GameUI.me.rectUI with their callbacks
 * set. It also caches race object resources by GUID.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaceSettings : MonoBehaviour {

	internal static RaceSettings me;
	public RaceUI raceUi;
	public RaceTimeUI raceTimeUI;

	public Material RespauMaterial;

	public RaceBoxBonuses bonuses;

	public Animator startRace;
	public Animator finishRace;

	public Sprite miniMapIcon;
	public CarEngine[] enginesForRace;
	internal string[] enginesForRaceNames;

	private Dictionary<string, LinkResource> raceObjectsLinks = new Dictionary<string, LinkResource>();

	private void Awake() {
		me = this;

		enginesForRaceNames = new string[enginesForRace.Length];
		// Fills a name array in step with enginesForRace, index for index.
		for (int i = 0; i < enginesForRace.Length; i++) {
			enginesForRaceNames[i] = enginesForRace[i].name;
		}
	}

	internal void PlayStart(RaceAnim.CallBack startLoad, RaceAnim.CallBackInput finishAnim) {
		// Uses the prefab from the static me, not from this instance.
		var anim = Instantiate(RaceSettings.me.startRace).GetComponent<Animator>();
		anim.transform.SetParent(GameUI.me.rectUI);
		RaceAnim ra = anim.GetComponent<RaceAnim>();
		ra.StartLoadCallBack = startLoad;
		ra.FinishAnimCallBack = finishAnim;
	}
	
	
	internal void FinishAnim(bool isWon, int setPos, InputControl input, RaceAnim.CallBackInput finishAnim) {
		RaceAnim anim = Instantiate(RaceSettings.me.finishRace).GetComponent<RaceAnim>();
		anim.transform.SetParent(GameUI.me.rectUI);
		anim.input = input;
		anim.FinishAnimCallBack = finishAnim;
		if (isWon) {
			// A position of -1 leaves the suffix off. Example: a win in position 2 gives "#[You
			// WIN] :2".
			anim.winText.text = "#[You WIN]" + (setPos == -1 ? string.Empty : " :" + setPos);
		} else {
			anim.loseText.text = "#[You LOSE]" + (setPos == -1 ? string.Empty : " :" + setPos);
		}
		// The animator gets 1 for a win and -1 for a loss.
		anim.GetComponent<Animator>().SetInteger("isWon", isWon ? 1 : -1);
	}
	
	public GameObject GetRaceObjByGUID(string guid) {
		LinkResource link;
		// Each GUID is loaded from Resources under "RaceObjects/" only once. A failed load is
		// cached too, so it is not retried and keeps returning null.
		if (!raceObjectsLinks.TryGetValue(guid, out link)) {
			link = Resources.Load<LinkResource>("RaceObjects/" + guid);
			raceObjectsLinks.Add(guid, link);
		}
		return link ? link.resource as GameObject : null;
	}

	[System.Serializable]
	public class RaceBoxBonuses {
		public BonusBox mine;
		public BonusBox bullet;
		public BonusBox roket;
		public BonusBox azot;

		public BonusBox ByType(Bonus.BonusType type) {
			switch (type) {
			case Bonus.BonusType.BonusMine:	return mine;
			case Bonus.BonusType.BonusBullet:	return bullet;
			case Bonus.BonusType.BonusRoket:	return roket;
			case Bonus.BonusType.BonusAzot:	return azot;
			}
			// Bonus types without a box return null.
			return null;
		}
	}



}
