/*
 * Tracks one car window's glass state, moving from Normal to Damaget to Destroed. The state is
 * shown through the _CarWindowState color (black, red or green) on the damage mesh's property
 * block. Alpha is 0.6 when the car holds the user in first-person view, otherwise 1. Blast damage,
 * bullet hits counted by ShotIt, and random breaking on SetKilled all drive the state. Glass
 * decals come from a static pool, and returning to Normal or breaking sends them back. In batch
 * mode the component disables itself.
 */
using System.Collections.Generic;

using UnityEngine;

public class CarWindow : FixIt, CarDamage.IPoint
{
	public enum State
	{
		Normal,
		Damaget,
		Destroed,
	}
	
	public bool isDrawDebug;

	public float strength = 1f;
	
	public CarControl car;

	private State state = State.Normal;
	
	public AABB aabb;
	
	private bool isFront;
	
	private float matAlpha;
	
	private int shotsCount;
	private int needShotCount;
	
	List<Transform> decals;

	static Cache<Transform> free_decals = new Cache<Transform>();

	public CarDamageMesh damageMesh;

	void OnEnable()
	{
		if(NetManagerTools.isCommandLineArgBatchmode())
		{
			return;
		}
		
		SetMatColor(Color.black);
		
		// Re-applies the current state as an initial one, so no break particles play.
		SetState(state, true, true);
	}

	void SetMatColor(Color setColor)
	{
		lastSetColor = setColor;
		
		if(!damageMesh)
		{
			return;
		}
		
		var block = damageMesh.GetBlock();
		if(block != null)
		{
			block.SetColor("_CarWindowState", setColor);
			damageMesh.BlockUpdated();
		}
	}
	
	void Awake()
	{
		if(NetManagerTools.isCommandLineArgBatchmode())
		{
			enabled = false;
			return;
		}
		
		aabb.SetMinMax(aabb.mMinimum, aabb.mMaximum);
		
		OnEnable();
		
		// A window is front when its center is past z 0.2 and its radius exceeds 0.5.
		// needShotCount example: half size (0.6, 0.3, 0.05) has magnitude about 0.67, giving 5
		// shots.
		isFront = aabb.GetCenter().z > 0.2f && aabb.GetRadius() > 0.5f;
		
		CheckCameraInside();
		
		needShotCount = (int)(aabb.GetHalfSize().magnitude * 8f);
	}
	void OnDestroy()
	{
		ReturnDecalsBack();
	}
	
	private Color lastSetColor = Color.black;
	
	public void CheckOnEnabled()
	{
	}
	
	void FakeDiform()
	{
		if(state == State.Destroed)
		{
			return;
		}
		// With strength 1, 160 exceeds 120 and destroys a normal window. On a damaged window, 60
		// passes no threshold that still applies.
		Damage(state == State.Normal ? 160 : 60);
	}
	public void Damage(Vector3 wPos, Vector3 local_pos, Vector3 dir, float value, CarDamageMeshs.CarDamageType type)
	{
		if(state == State.Destroed)
		{
			return;
		}
		
		float air_wave_damage = 1f;
		
		// Damage counts only if a radius-1 sphere around the hit touches the window's box.
		if(aabb.intersectSphere(local_pos, air_wave_damage))
		{
			Damage(value);
		}
	}
	
	public void Deform(Vector3 local_pos, float value, Vector3 point_to_dir, Vector3 coll_dir)
	{
		//do nothing
	}
	
	public void SetKilled()
	{
		if(state == State.Destroed)
		{
			return;
		}

		if(mRandom.Range(0, 10) > 5)
		{
			SetState(State.Destroed);
		}
	}
	public void SetState(State set, bool isInitLive = false, bool canReSet = false)
	{
		// canReSet forces the state to be applied again even when unchanged; isInitLive suppresses
		// the break particles.
		if(state != set || canReSet)
		{
			state = set;
			
			if(state == State.Normal )
			{
				shotsCount = 0;
				SetMatColor(Color.black);
				
				ReturnDecalsBack();
			}
			else if(state == State.Damaget)
			{
				SetMatColor(Color.red);
			}
			else if(state == State.Destroed)
			{
				SetMatColor(Color.green);
				
				if(!NetManager.isServer)
				{
					float radius = aabb.GetRadius();
					
					if(!isInitLive && radius > 0.3f && Application.isPlaying)
					{
						Nuligine.DestructionCarWindows param = Nuligine.me.destruction.CrashCarWindows;

						ParticleSystem particle = radius > 0.6f ? param.big : param.medium;
						
						Transform tr = transform;
						Vector3 w_pos = tr.position + tr.rotation * aabb.GetCenter();
						if(particle != null)
						{
							CachParticles.me.PlayAll(w_pos, tr.rotation, particle.gameObject);
						}
					}
					
					ReturnDecalsBack();
				}
			}
			
			// This overrides the alpha of the color just set.
			CheckCameraInside();
		}
	}

	internal override void Fix(bool isNowAppear)
	{
		SetState(State.Normal);
	}
	
	//Если возвращает false, то отмена шота
	internal bool ShotIt()
	{
		if(state == State.Destroed)
		{
			return false;
		}
		
		// With needShotCount 5, the 5th shot damages the window and the 10th destroys it;
		// destroying shots return false.
		++shotsCount;
		if(shotsCount >= needShotCount)
		{
			shotsCount = 0;
			SetState(state == State.Normal ? State.Damaget : State.Destroed);
		}
		
		if(state == State.Destroed)
		{
			return false;
		}

		return true;
	}
	
	internal void CreateGlassDecal(ref hPhysics.RayShotResult shot)
	{
		if(!shot.phMatGlass || NetManager.isServer)
		{
			return;
		}
		
		PhysicMaterialData dt = PhysicMaterialData.Get(shot.phMatGlass);
		
		if(!dt)
		{
			return;
		}
		
		// Shots that hit a player leave a random red tint.
		Color shotColor = shot.isShotInPlyaer()
			? new Color(mRandom.Range(0.8f, 1f), 0f, 0f, 1f)
			: Color.black;
		Transform trr = dt.CreateImpactDecal(ref shot.glassDecalPos, ref shot.glassDecalNormal, shotColor, 0, free_decals);
		trr.SetParent(transform);
		
		if(decals == null)
		{
			decals = new List<Transform>();
		}
		decals.Add(trr);
	}

	private void Damage(float value)
	{
		if(value > 120f * strength)
		{
			SetState(State.Destroed);
			return;
		}
		if(state == State.Normal && value > 50f * strength)
		{
			SetState(State.Damaget);
		}
	}
	
	public void DestroyIfFront()
	{
		if(isFront)
		{
			SetState(State.Destroed);
		}
	}
	
	internal void CheckCameraInside()
	{
		lastSetColor.a = 1f;
		
		if(car && car.isContainUser() && Cam.me.isFirstPerson)
		{
			lastSetColor.a = 0.6f;
		}
		SetMatColor(lastSetColor);
	}
	
	/// <summary>
	/// Decals go back to the pool disabled and reparented to the shared container, and the list is
	/// dropped.
	/// </summary>
	private void ReturnDecalsBack()
	{
		if(decals != null)
		{
			for (int i = 0; i < (decals.Count); i++)
			{
				free_decals.ToCache(decals[i]);
				decals[i].gameObject.SetActive(false);
				decals[i].SetParent(Created.me.decalsShots);
			}
			decals.Clear();
		}
		decals = null;
	}
}
