/*
 * Shows fading red arrows that point toward where hits on the local player came from, reusing
 * clones of baseHit through a used/cached pool. AddHit takes a pooled or new Hit, initializes it
 * and re-enables the component. Update re-aims every active arrow against the camera's direction
 * to the player, returns expired arrows to the pool, and disables itself when none remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_PlayerHitDirection : MonoBehaviour
{
	private float lastTestHit;

	public static UI_PlayerHitDirection me;

	public RectTransform baseHit;

	public List<Hit> used = new List<Hit>();
	public List<Hit> cached = new List<Hit>();

	[Serializable]
	public class Hit
	{
		public RectTransform rect;
		public float timeCreated;
		public Vector3 fromPos;
		public float liveTime;
		public float hit;

		internal Hit(RectTransform setRect)
		{
			rect = setRect;
			img = rect.transform.GetChild(0).GetComponent<Image>();
		}

		public Image img;

		public void Init(Vector3 setFromPos, float setHit)
		{
			fromPos = setFromPos;
			hit = setHit;
			// Bigger hits last longer, e.g. a hit of 10 lives 600. Scale runs from 0.6 at 0 up to
			// 1.0 at 100 or more.
			liveTime = 400 + hit * 20;
			timeCreated = nTime.GameThisFrame;
			float scaleTo = 0.60f + Mathf.Clamp(setHit, 0, 100) / 100f * 0.4f;
			img.transform.localScale = new Vector3(scaleTo, scaleTo, 1f);

			PlayerControl curPlyaer = PlayerControl.curPlyaer;
			if (curPlyaer)
			{
				rect.gameObject.SetActive(true);
				Vector3 playerPos = curPlyaer.body_pos;
				Vector2 dirToPlayer = (hCamera.firstCamPos - playerPos).xz().normalized;
				Update(dirToPlayer, playerPos);
			}
		}

		public bool Update(Vector2 dirToPlayer, Vector3 playerPos)
		{
			Vector2 dirHit = (playerPos - fromPos).xz().normalized;

			float a = Vector2.Angle(dirToPlayer, dirHit);
			// Angle is unsigned, so the sign of the cross product decides which way the arrow
			// turns.
			if (dirToPlayer.Cross(dirHit) > 0) a = -a;
			rect.localRotation = Quaternion.Euler(0, 0, -a);

			float maxA = 0.9f;
			var dt = nTime.GameThisFrame - timeCreated;
			float per = dt / liveTime;
			// Alpha fades linearly from 0.9 to 0 over liveTime; returning true means the hit has
			// expired.
			img.color = new Color(1, 0f, 0f, maxA - Mathf.Clamp01(per) * maxA);
			return per > 1;
		}
	}

	public static void AddHit(Vector3 pos, float damage)
	{
		if (!me) return;
		// Server instances show no indicators.
		if (NetManager.isServer) return;
		me.AddHitM(pos, damage);
	}

	void Awake()
	{
		me = this;
		baseHit.gameObject.SetActive(false);
	}

	void Update()
	{
		PlayerControl curPlyaer = PlayerControl.curPlyaer;
		Vector3 playerPos = curPlyaer ? curPlyaer.body_pos : Vector3.zero;
		Vector2 dirToPlayer = (hCamera.firstCamPos - playerPos).xz().normalized;

		for (int i = 0; i < used.Count; i++)
		{
			var hit = used[i];
			if (hit.Update(dirToPlayer, playerPos))
			{
				// Stepping i back keeps the next hit from being skipped after the removal.
				used.RemoveAt(i); i--;
				cached.Add(hit);
				hit.rect.gameObject.SetActive(false);
			}
		}

		CheckEnabled();
	}

	void CheckEnabled()
	{
		enabled = used.NotEmpty();
	}

	private void AddHitM(Vector3 pos, float damage)
	{
		Hit hit = null;
		if (cached.NotEmpty())
		{
			hit = cached[cached.Count - 1];
			cached.RemoveAt(cached.Count - 1);
		}
		if (hit == null) hit = new Hit(GameObject.Instantiate(baseHit, baseHit.transform.parent));
		hit.Init(pos, damage);
		used.Add(hit);

		CheckEnabled();
	}
}
