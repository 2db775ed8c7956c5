/*
 * A pickup that, when the player or a racing AI drives through its trigger, grants an effect
 * chosen by its type, then hides and later fades back in. Each instance is in a shared static list
 * from Awake until destroyed while playing. FixedUpdate spins it while it can be collected, drives
 * the hidden and fading phases from game time, and on the final lap switches it off once the
 * player has passed it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bonus : MonoBehaviour
{
	public enum BonusType
	{
		BonusMine,
		BonusRoket,
		BonusBullet,
		BonusKey,
		BonusBron,
		BonusAzot
	}

	public Bonus.BonusType type;

	internal static List<Bonus> bonuses = new List<Bonus>();

	public float rotateSpeed;

	public ParticleSystem TakeParticles;

	private Vector3 g_pos;

	internal Vector2 pos;

	internal float dist_to_start;

	internal float time_hide;

	internal float temp_value_need;

	private Color color;

	internal float dist_to_wanted;

	private float start_hide_time;

	private float start_show_time;

	/// <summary>
	/// Counts down once per physics step; starting at 300 delays the first final-lap check by that
	/// many steps.
	/// </summary>
	private int skipUpFrames = 300;

	private Collider useCollider;

	private float baseLightRange;

	private Light useLight;

	private DistanceViewLight distanceLight;

	private Material mat;

	private MeshRenderer meshRenderer;

	private Quaternion rot;

	private float distToStart = -1f;

	private void Awake()
	{
		this.g_pos = base.transform.position;
		this.pos = nHelp.xz(this.g_pos);
		// Awake expects a Collider, Light, DistanceViewLight and MeshRenderer on this object;
		// reading material gives this renderer its own copy, so alpha changes affect only this
		// pickup.
		this.useCollider = base.GetComponent<Collider>();
		this.useLight = base.GetComponent<Light>();
		this.distanceLight = base.GetComponent<DistanceViewLight>();
		this.baseLightRange = this.useLight.range;
		this.meshRenderer = base.GetComponent<MeshRenderer>();
		this.mat = this.meshRenderer.material;
		Bonus.bonuses.Add(this);
		this.rot = Quaternion.Euler(0f, 4f, 0f);
		this.color = this.useLight.color;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Bonus.bonuses.Remove(this);
		}
	}

	private void SetAlpha(float setAlpha)
	{
		Color color = this.mat.color;
		color.a = setAlpha;
		this.mat.color = color;
		// Light range scales with alpha, e.g. 0.5 with a base range of 10 gives 5; the mesh,
		// collider and distance light are on only while alpha is above Epsilon.
		this.useLight.range = this.baseLightRange * setAlpha;
		DistanceViewLight distanceViewLight = this.distanceLight;
		bool flag = this.meshRenderer.enabled = (this.useCollider.enabled = (setAlpha > Mathf.Epsilon));
		distanceViewLight.canEnabled = flag;
	}

	private void OnTriggerEnter(Collider col)
	{
		InputControl inputControl = hPhysics.TryGetHandleInput(col, -1f);
		// Only the human player or an AI that is racing can collect it.
		if (!inputControl || !inputControl.isUser() && !inputControl.ai.isAiRacing())
		{
			return;
		}
		if (this.type == Bonus.BonusType.BonusKey)
		{
			inputControl.currentOrParent.AddLive(30);
		}
		else if (this.type == Bonus.BonusType.BonusBron)
		{
			this.Bron(inputControl.currentOrParent);
		}
		else
		{
			this.PlusOne(inputControl.currentOrParent);
		}
		if (inputControl.isUser())
		{
			GameUI.me.ShowBonus(this.color);
		}
		// Records when it was taken; SetAlpha(0) also turns the collider off, which sends
		// FixedUpdate into its hidden branch.
		this.start_hide_time = (this.time_hide = nTime.Game);
		this.start_show_time = 0f;
		this.SetAlpha(0f);
		if (this.TakeParticles != null && !NetManager.isServer)
		{
			CachParticles.me.PlayAll(base.transform, this.TakeParticles.gameObject);
		}
	}

	private void Bron(Control toControl)
	{
		CarControl carControl = toControl.ToCar();
		if (carControl == null)
		{
			return;
		}
		if (carControl.bron == null)
		{
			// Found once, inactive children included, and cached on the car.
			carControl.bron = carControl.GetComponentInChildren<CarBron>(true);
		}
		if (carControl.bron)
		{
			carControl.bron.Use();
		}
	}

	private void FixedUpdate()
	{
		Bonus bonus = this;
		int num = bonus.skipUpFrames - 1;
		bonus.skipUpFrames = num;
		// After the countdown this runs every 60 steps; the first pass only measures this pickup's
		// track distance and zeroes the counter so the comparison runs next step. At distance 500,
		// progress 650 gives 550 > 500, so it is switched off.
		if (num < 0 && Race.isFinalLap && Race.cur)
		{
			this.skipUpFrames = 60;
			if (this.distToStart == -1f)
			{
				this.skipUpFrames = 0;
				this.distToStart = Race.cur.trassa_select.blocks.GetDistByPos(nHelp.xz(base.transform.position), true);
			}
			else if (Race.complite_player_CurLap - 100f > this.distToStart)
			{
				base.gameObject.SetActive(false);
				return;
			}
		}
		if (this.useCollider.enabled)
		{
			base.transform.rotation *= this.rot;
		}
		if (!this.useCollider.enabled)
		{
			float game = nTime.GameThisFrame;
			if (this.start_hide_time > 0f)
			{
				this.start_hide_time = 0f;
				return;
			}
			if (this.start_show_time > 0f)
			{
				float single = game - this.start_show_time;
				float single1 = 800f;
				if (single < single1)
				{
					// Alpha is elapsed time over 800, e.g. 400 elapsed gives 0.5.
					this.SetAlpha(single / single1);
					return;
				}
				this.start_show_time = 0f;
				this.SetAlpha(1f);
				this.useCollider.enabled = true;
				return;
			}
			// After more than 5000 units hidden, the fade-in starts.
			if (game - this.time_hide > 5000f)
			{
				this.start_hide_time = 0f;
				this.time_hide = 0f;
				this.start_show_time = nTime.GameThisFrame;
			}
		}
	}

	private bool PlusOne(Control c)
	{
		// Only the first weapon matching this type gets the extra one.
		for (int i = 0; i < c.weapones.Count; i++)
		{
			Weapone item = c.weapones[i];
			if (item.isType(this.type))
			{
				return item.AddOne();
			}
		}
		return false;
	}

	public void InitForRace()
	{
		this.start_show_time = nTime.GameThisFrame;
		base.gameObject.SetActive(true);
		this.SetAlpha(0f);
	}
}
