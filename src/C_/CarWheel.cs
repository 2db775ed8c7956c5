/*
 * Draws tire tracks, surface particles and surface sound for one car wheel on clients, and skips
 * all of it on the server or beyond 70 units from the camera. Each update, UpdateOnPhMat picks the
 * physic material the wheel is marking and ticks one OnPhMat per material met. UpdateSled then
 * reads that choice and ticks one TireSledMaterial per track material. Each TireSledMaterial owns
 * a generated mesh of quads laid along the contact point. Going far resets every effect so the
 * next drawn point starts a new track. Fix puts back the renderer's shared materials after
 * SetKilled gave it per-instance copies.
 */
using System.Collections.Generic;

using UnityEngine;

public class CarWheel : FixIt
{
	/// <summary>
	/// One track strip for a single sled material: a mesh of 32 quads used as a ring buffer, where
	/// the quad at curIndex is the one that grows with the wheel.
	/// </summary>
	private class TireSledMaterial
	{
		private struct Vertex
		{
			internal Vector3 pos;
			internal Vector2 uv;
			internal Color32 color;
			
			/// <summary>
			/// Only the color is set; position and uv are zero.
			/// </summary>
			internal Vertex(Color32 c)
			{
				this = default(Vertex);
				color = c;
			}
			internal Vertex(TireSledMaterial m, int i)
			: this()
			{
				Init(m, i);
			}
			internal void Init(TireSledMaterial m, int i)
			{
				pos = m.vertexArr[i];
				uv = m.uvArr[i];
				color = m.colorArr[i];
			}
			internal void ToBuffer(TireSledMaterial m, int i)
			{
				m.vertexArr[i] = pos;
				m.uvArr[i] = uv;
				m.colorArr[i] = color;
			}
		}
		
		/// <summary>
		/// Compared by reference with the current material to choose whether this strip is drawing
		/// or closing.
		/// </summary>
		internal Material fromMat;
		
		private CarWheel wheel;
		private Mesh mesh;

		private bool wasStarted;
		
		private Vector3 last_point;
		private Vector3 last_up_contact_pos;
		private Vector3 last_dir;

		private int segment_count;

		private int[] indexArr;
		private Vector3[] vertexArr;
		private Vector2[] uvArr;
		private Color32[] colorArr;

		private GameObject go;

		internal TireSledMaterial(CarWheel setWheel, Material setFromMat)
		{
			wheel = setWheel;
			segment_count = 0;
			fromMat = setFromMat;
			
			go = new GameObject("Sled");
			go.transform.SetParent(Created.me.Sleds);
			go.layer = LayerMask.NameToLayer("Static");
			
			mesh = new Mesh();
			mesh.name = "TireSled(Generated)";
			
			go.AddComponent<MeshFilter>().mesh = mesh;
			go.AddComponent<GRenderer>().m_Material = fromMat;
			
			// 32 quads give 128 vertices and 192 indices; with corners laid out as sketched below,
			// each quad is the triangles 2-0-1 and 2-1-3.
			int count = 32;
			indexArr = new int[count * 6];
			vertexArr = new Vector3[count * 4];
			uvArr = new Vector2[count * 4];
			colorArr = new Color32[count * 4];
			
			Vector3[] normalsArr = new Vector3[count * 4];
			Vector4[] tangentsArr = new Vector4[count * 4];
			
			// 0 1
			// 2 3
			for (int i = 0; i < count; i++)
			{
				int index_index = i * 6;
				int vertex_index = i * 4;

				indexArr[index_index++] = vertex_index + 2;
				indexArr[index_index++] = vertex_index + 0;
				indexArr[index_index++] = vertex_index + 1;

				indexArr[index_index++] = vertex_index + 2;
				indexArr[index_index++] = vertex_index + 1;
				indexArr[index_index++] = vertex_index + 3;
			}
			
			// All vertices start at the origin with zero area, so unused quads draw nothing.
			// Triangles, normals and tangents are sent only here, because later updates re-send
			// only positions, colors and uvs.
			for (int i = 0; i < vertexArr.Length; i++)
			{
				vertexArr[i] = Vector3.zero;
				uvArr[i] = Vector2.zero;
				colorArr[i] = Color.black;
				normalsArr[i] = Vector3.up;
				tangentsArr[i] = new Vector4(1, 0, 0, 1);
			}
			
			mesh.vertices = vertexArr;
			mesh.uv = uvArr;
			mesh.colors32 = colorArr;
			mesh.triangles = indexArr;
			
			mesh.normals = normalsArr;
			mesh.tangents = tangentsArr;
			
			wasStarted = false;
		}
		internal void DestorySelf()
		{
			GameObject.Destroy(go);
			wheel = null;
			mesh = null;
			fromMat = null;
			vertexArr = null;
			uvArr = null;
			colorArr = null;
			go = null;
		}
		/// <summary>
		/// Makes the next drawn point begin a new strip instead of bridging from the old last
		/// point.
		/// </summary>
		public void NowFar()
		{
			wasStarted = false;
		}
		internal void Update(Material curOnMat, Vector3 mContactPointWs)
		{
			bool isNeedRegenMesh = false;
			bool drawTire = false;
			if (wasStarted)
			{
				Vector3 delta_from_last_up_to_cur = mContactPointWs - last_up_contact_pos;
				float need_shift = delta_from_last_up_to_cur.magnitude;
				// The skip distance grows with camera distance: at distToCam 30, the contact must
				// move 0.3 units from the last sampled contact before anything changes.
				if (need_shift < (wheel.car.distToCam * 0.01f))
				{
					return;
				}
			
				drawTire = (curOnMat != fromMat);
				
				Vector3 delta_from_last = mContactPointWs - last_point;
				float need_move = delta_from_last.magnitude;

				last_up_contact_pos = mContactPointWs;
				// A jump of more than one unit ends the strip.
				if (need_shift > 1.0)
				{
					wasStarted = false;
				}
				else
				{
					// A new quad starts when the heading turns. For example, need_move 2 gives err
					// 0.02, so the threshold is 0.97 and a quad starts once |dot| of old and new
					// direction drops below it.
					if (need_move > 0.5f)
					{
						float err = need_move * 0.01f;
						Vector3 cur_dir = delta_from_last / need_move;
						float angle = Mathf.Abs(Vector3.Dot(last_dir, cur_dir) );
						if ((1.0f - 0.05f + err) > angle || segment_count == 1)
						{
							drawTire = true;
						}
					}
				}
			}
			else
			{
				// An idle strip starts only while the wheel is on this strip's own material.
				drawTire = (curOnMat == fromMat);
			}

			if (drawTire)
			{
				// On a restart the points snap to the contact, so MoveLast sees a zero-length
				// segment.
				if (!wasStarted)
				{
					segment_count = 0;
					last_point = last_up_contact_pos = wheel.ph_wheel.mContactPointWs;
				}
				
				// AddStrip must come first: it advances curIndex to the quad that MoveLast then
				// shapes.
				AddStrip();
				MoveLast();

				last_point = last_up_contact_pos = wheel.ph_wheel.mContactPointWs;
				
				// If the wheel just left the material, this is the closing quad. Blackening colors
				// curIndex to curIndex+4 fades its end, and wasStarted false makes the next
				// contact start anew.
				wasStarted = curOnMat == fromMat;
				
				if (!wasStarted)
				{
					for (uint i = 0; i < 5; i++)
					{
						colorArr[curIndex + i] = Color.black;
					}
				}
				
				isNeedRegenMesh = true;
			}
			else if (wasStarted)
			{
				MoveLast();
				isNeedRegenMesh = true;
			}
			
			if (isNeedRegenMesh)
			{
				mesh.vertices = vertexArr;
				mesh.colors32 = colorArr;
				mesh.uv = uvArr;
				mesh.RecalculateBounds();
			}
		}
		/// <summary>
		/// First vertex of the quad being drawn: a multiple of 4 from 0 to 120.
		/// </summary>
		int curIndex;
		/// <summary>
		/// Rebuilds the current quad. Vertices 2 and 3 are the leading edge at the contact point,
		/// and 0 and 1 are the trailing edge.
		/// </summary>
		private void MoveLast()
		{
			Vertex last_vs = new Vertex(this, curIndex);
			Vertex last_ve = new Vertex(this, curIndex + 1);
			Vertex cur_vs = new Vertex(this, curIndex + 2);
			Vertex cur_ve = new Vertex(this, curIndex + 3);
			
			Vector3 normal = wheel.ph_wheel.mContactNormalWs;
			
			// dir points backward along travel, from the contact to the last point, or along the
			// wheel's back when no strip is running.
			Vector3 dir;
			if (wasStarted)
			{
				dir = (last_point - wheel.ph_wheel.mContactPointWs).normalized;
			}
			else
			{
				dir = wheel.transform.rotation * Vector3.back;
			}
			
			Vector3 dir2 = Vector3.Cross(normal, dir);
			
			Quaternion Rot = nHelp.FromAxes(dir2, normal, dir);
			
			PhysicMaterialData mat = wheel.ph_wheel.contactInfo.phMatData;
			// The width grows by the SledAddWidth fraction: width_mm 0.2 with SledAddWidth 0.5
			// gives 0.3.
			float add_width = mat != null ? mat.wheel.SledAddWidth : 0f; 
			float each_width = wheel.ph_wheel.width_mm + wheel.ph_wheel.width_mm * add_width;
			
			// A left wheel's edge spans -width to 0 on the side axis and a right wheel's spans 0
			// to +width. The heights 0.03 and 0.035 lift the edge above the surface.
			float vs_x = 0f;
			if (!wheel.ph_wheel.IsLeft)
			{
				vs_x = -each_width;
				each_width = 0F;
			}
			
			cur_vs.pos = wheel.ph_wheel.mContactPointWs + Rot * new Vector3(-each_width, 0.03f, 0f);
			cur_ve.pos = wheel.ph_wheel.mContactPointWs + Rot * new Vector3(-vs_x, 0.035f, 0f);
			
			if (wasStarted)
			{
				// v drops by twice the distance travelled, so the texture repeats every 0.5 units;
				// moving 0.25 units shifts v by 0.5.
				float mov = hVec3.FastLen(ref last_point, ref wheel.ph_wheel.mContactPointWs) * 2f;
				
				cur_vs.uv = new Vector2(0f, last_vs.uv.y - mov);
				cur_ve.uv = new Vector2(1f, last_ve.uv.y - mov);
				
				if (segment_count == 1)
				{
					last_vs.pos = last_point + Rot * new Vector3(+each_width, 0.03f, 0f);
					last_ve.pos = last_point + Rot * new Vector3(+vs_x, 0.035f, 0f);
				}
			}
			else
			{
				// A fresh strip has both edges on the contact and a black start, so its first quad
				// has zero area.
				cur_vs.uv = new Vector2(0f, 0f);
				cur_ve.uv = new Vector2(1f, 0f);
				last_vs = cur_vs;
				last_ve = cur_ve;
				last_ve.color = last_vs.color = Color.black;
			}
			last_vs.ToBuffer(this, curIndex);
			last_ve.ToBuffer(this, curIndex + 1);
			cur_vs.ToBuffer(this, curIndex + 2);
			cur_ve.ToBuffer(this, curIndex + 3);
		}
		private void AddStrip()
		{
			// The red channel is pow(clamp01(force + 0.2), 0.4): force 0.3 gives 0.5^0.4 ≈ 0.76,
			// about 193 in Color32.
			Color32 c = new Color(
				Mathf.Pow(Mathf.Clamp01(wheel.ph_wheel.m_SuspensionForce + 0.2f), 0.4f),
				0f, 0f, 0f);
			
			Vertex next_vs = new Vertex(c);
			Vertex next_ve = new Vertex(c);

			// When the strip continues, Init copies the previous leading edge (position, uv and
			// color) so the new quad joins without a gap. last_dir feeds the turn test in Update.
			if (wasStarted)
			{
				last_dir = (last_point - wheel.ph_wheel.mContactPointWs).normalized;

				next_vs.Init(this, curIndex + 2);
				next_ve.Init(this, curIndex + 3);
			}
			else
			{
				last_dir = wheel.transform.rotation * Vector3.forward;
			}
			
			// After the quad at 120, the index wraps to 0 and overwrites the oldest quad.
			curIndex += 4;
			if (curIndex > vertexArr.Length - 5)
			{
				curIndex = 0;
			}
			// All four corners sit on one edge until MoveLast moves the leading pair.
			next_vs.ToBuffer(this, curIndex);
			next_ve.ToBuffer(this, curIndex + 1);
			next_vs.ToBuffer(this, curIndex + 2);
			next_ve.ToBuffer(this, curIndex + 3);
		}
	}

	/// <summary>
	/// Particles and looping sound for one physic material. It borrows a pooled CachParticles item
	/// only while the effect is audible or visible.
	/// </summary>
	class OnPhMat
	{
		private float opacity;
		private	Vector3 init_velocity;
		
		internal PhysicMaterialData phMatData;
		internal CarWheel wheel;
		
		internal Vector3 last_pos;
		
		private float rate;
		private float value;
		private float time_alpha;
		private float volume;
		private bool isSkipedFirstFrame;
		
		private	CachParticles.Item item;

		private int canMove2CachFramesCount;

		internal OnPhMat(CarWheel setWheel, PhysicMaterialData setPhMatData)
		{
			wheel = setWheel;
			phMatData = setPhMatData;
		}

		/// <summary>
		/// Borrows an item lazily, silences it and marks it busy so the pool keeps it for this
		/// wheel.
		/// </summary>
		private void InitItem_PartilcesAndSound()
		{
			if(item == null)
			{
				item = CachParticles.me.Get(phMatData.wheel.particlesAndSound);
				ResetItemData();
				item.isBusy = true;
			}
		}
		
		private void ResetItemData()
		{
			if(item == null)
			{
				return;
			}
			
			for(int k = 0; k < item.systesm.Length; k++)
			{
				var em = item.systesm[k].emission;
				em.enabled = false;
			}

			if(item.sound)
			{
				item.sound.volume = volume = 0f;
				item.sound.Stop();
				item.sound.enabled = false;
			}
		}
		
		/// <summary>
		/// Returns the item to the pool silenced and not busy, and zeroes the idle counter.
		/// </summary>
		private void Move2CahcePartilcesAndSound()
		{
			canMove2CachFramesCount = 0;
			
			if(item == null)
			{
				return;
			}

			ResetItemData();
			
			item.isBusy = false;
			item = null;
		}

		internal void Destroy()
		{
			Move2CahcePartilcesAndSound();
			phMatData = null;
		}
		internal void Update()
		{
			// Because of &&, a material without sound or particles neither ticks that effect nor
			// counts it as active.
			var sound_upadted = phMatData.wheel.isHaveSound && UpdateSound();
			
			var partilces_upadted = phMatData.wheel.isHavePartilces && UpdateParticles();

			if(item == null)
			{
				return;
			}
			
			item.transform.position = wheel.tr.position;
			
			// The item goes back once more than five idle updates have built up; the counter is
			// zeroed only when an item is returned.
			if(!sound_upadted && !partilces_upadted )
			{
				if(++canMove2CachFramesCount > 5)
				{
					Move2CahcePartilcesAndSound();
				}
			}
		}
		
		public void NowFar()
		{
			opacity = 0f;
			volume = 0f;
			Move2CahcePartilcesAndSound();
		}
		private bool UpdateSound()
		{
			bool wasDone = false;
			
			if(wheel.car.distToCam < phMatData.wheel.soundMaxDistance * 1.3f)
			{
				float addVol = 0f;
				
				//если сейчас в том же материале значит делаем звук
				if(wheel.curPhMatData == phMatData)
				{
					const float max_speed_for_vol = 0.015f;
					
					addVol = Mathf.Clamp(wheel.ph_wheel.velocity_squared, 0.0001f, max_speed_for_vol) / max_speed_for_vol;
				}

				// On the material, volume settles near 0.296 at full speed (v = 0.75v + 0.074).
				// Off it, volume loses a quarter plus 0.001 per update until it reaches zero.
				volume = Mathf.Clamp01( ((volume + addVol * 0.1f) * 0.75f) - 0.001f);
				
				float result_volume = volume * phMatData.wheel.soundBaseVolume;
				wasDone = result_volume > 0.0001f;
				
				if(wasDone)
				{
					InitItem_PartilcesAndSound();
					item.sound.volume = result_volume;
					if(!item.sound.enabled)
					{
						item.sound.enabled = true;
					}
					if(!item.sound.isPlaying)
					{
						item.sound.Play();
					}
				}
			}
			
			// When silent or out of range, the sound is disabled but the item is kept; Update
			// decides when to return it.
			if(!wasDone)
			{
				if(item != null && item.sound.enabled)
				{
					item.sound.enabled = false;
					item.sound.volume = volume = 0f;
				}
			}
			
			return wasDone;
		}
		private bool UpdateParticles()
		{
			// Opacity is capped at 2 and then scaled by 0.97, so it never exceeds 1.94. Off the
			// material it decays 5% per update and snaps to 0 below 0.15.
			if(wheel.curPhMatData == phMatData)
			{
				opacity += Mathf.Min(wheel.ph_wheel.velocity_squared, 0.2f);
				
				float need_move = hVec3.FastLen(ref last_pos, ref wheel.ph_wheel.resultPosForView);
				if(phMatData.wheel.SledAllTimePaint)
				{
					opacity += need_move * 2f;
				}

				opacity = Mathf.Min(opacity, 2f);
				
				opacity *= 0.97f;
			}
			else if(opacity > 0f)
			{
				opacity *= 0.95f;
				
				if(opacity < 0.15f)
				{
					opacity = 0f;
				}
			}
			
			// last_pos updates on every call, so the measured movement is always the distance
			// since the previous update.
			last_pos = wheel.ph_wheel.resultPosForView;
			
			Color result_color = phMatData.wheel.partilesStartColor;
			result_color.a *= opacity;
			
			bool wasDone_new = result_color.a > 0.1f;
			
			if(wasDone_new)
			{
				InitItem_PartilcesAndSound();
			}
			
			int pc = 0;
			
			if(item != null)
			{
				ParticleSystem ps = item.systesm[0];
				
				pc = ps.particleCount;
				
				var em = ps.emission;
				// Emission changes only on a toggle; switching it on repositions the item and
				// restarts the system.
				if(wasDone_new != em.enabled)
				{
					item.transform.position = wheel.tr.position;
					
					em.enabled = wasDone_new;
					
					if(wasDone_new)
					{
						item.systesm[0].Simulate(0f, false);
						item.systesm[0].Play(false);
					}
				}
				
				var main = ps.main;
				
				var sc = main.startColor;
				sc.color = result_color;
				main.startColor = sc;
			}

			// The effect stays active while particles are still alive, so the item is not returned
			// mid-effect.
			return wasDone_new || pc > 0;
		}
	}

	public bool is_leading = true;
	
	/// <summary>
	/// Track strips are kept one per distinct sled material, and phMats one per distinct physic
	/// material data, until the wheel is destroyed.
	/// </summary>
	List<TireSledMaterial> mats = new List<TireSledMaterial>();

	List<OnPhMat> phMats = new List<OnPhMat>();
	
	public CarPhWheel ph_wheel;
	
	internal PhysicMaterialData curPhMatData;

	private CarControl car;
	
	private bool isWasFar;
	
	private Transform tr;

	void Awake()
	{
		tr = transform;
	}
	
	/// <summary>
	/// Must run before UpdateFromCarControl, which dereferences car.
	/// </summary>
	internal void Init(CarControl setCar)
	{
		tr = transform;
		
		ph_wheel = nHelp.GetOrAddComponent<CarPhWheel>(gameObject);
		ph_wheel.is_leading = is_leading;
		car = setCar;
		ph_wheel.Init(car.ph_car);
	}
	
	void Start()
	{
		mr = GetComponent<MeshRenderer>();
		if(mr != null)
		{
			InitSharedMaterials(mr);
		}
	}
	
	void OnDestroy()
	{
		for (int i = 0; i < (phMats.Count); i++)
		{
			phMats[i].Destroy();
		}

		phMats.Clear();
		
		for (int i = 0; i < (mats.Count); i++)
		{
			mats[i].DestorySelf();
		}

		mats.Clear();
		mats = null;
		curPhMatData = null;
		phMats = null;
		
		car = null;
		
		ph_wheel = null;

		Destroy(this);
	}
	
	internal void UpdateFromCarControl()
	{
		if(NetManager.lastWasServer)
		{
			return;
		}
		
		// NowFar runs only on the near-to-far change, not on every far update.
		bool far = car.distToCam > 70f;
		if(isWasFar != far)
		{
			isWasFar = far;
			
			if(isWasFar)
			{
				NowFar();
			}
		}
		
		if(!far)
		{
			UpdateOnPhMat();
			
			// Must follow UpdateOnPhMat, which sets the curPhMatData this reads.
			if(Settings.objects_dencity > 20 && Settings.isActualDefferedRendering)
			{
				UpdateSled();
			}
		}
	}

	private void UpdateOnPhMat()
	{
		// A material counts only while in contact, and only if it always paints or friction slip
		// exceeds 0.30.
		curPhMatData = null;
		if(ph_wheel.contactInfo.isInContact)
		{
			PhysicMaterialData p = ph_wheel.contactInfo.phMatData;
			
			if(p != null )
			{
				if(p.wheel.SledAllTimePaint || ph_wheel.m_frictionSlip > 0.30f)
				{
					curPhMatData = p;
				}
			}
		}
		
		bool need_create = false;
		
		// Every entry is ticked, not just the current one, so effects of materials just left can
		// fade. need_create ends true when an entry already exists, which blocks adding a
		// duplicate.
		for (int i = 0; i < (phMats.Count); i++)
		{
			var m = phMats[i];

			if(m.phMatData == curPhMatData)
			{
				need_create = true;
			}
			
			m.Update();
		}
		
		if(!need_create && curPhMatData != null)
		{
			phMats.Add(new OnPhMat(this, curPhMatData));
		}

		if(!NetManager.lastWasServer && !car.isDead && !car.isBodySleep && car.ph_car.speed > 2.5f && !car.ph_car.is_fly &&
			car.hadnle_sit.who_sit_here != null && curPhMatData != null && curPhMatData.DirtSoundPlay && car.distToCam < 100f)
		{
			car.sound.SetEnableDirtSound(true);
		}
		else
		{
			car.sound.SetEnableDirtSound(false);
		}
	}
	
	private void UpdateSled()
	{
		Material curOnMat = null;
		
		if(curPhMatData != null)
		{
			// When no track is being marked, curOnMat is null, and every strip closes its end.
			if(curPhMatData.wheel.SledAllTimePaint || ph_wheel.m_frictionSlip > 0.30f)
			{
				curOnMat = curPhMatData.wheel.SledMat;
			}
		}
		
		bool need_create = true;
		
		Vector3 world_p = ph_wheel.mContactPointWs;

		for (int i = 0; i < (mats.Count); i++)
		{
			TireSledMaterial m = mats[i];

			if(m.fromMat == curOnMat)
			{
				need_create = false;
			}
			
			m.Update(curOnMat, world_p);
		}
		
		// A new strip is updated in the same frame so its first point is laid at once.
		if(need_create && curOnMat != null)
		{
			TireSledMaterial newSledMat = new TireSledMaterial(this, curOnMat);
			
			mats.Add(newSledMat);
			newSledMat.Update(curOnMat, world_p);
		}
	}
	private void InitSharedMaterials(MeshRenderer mr)
	{
		mr.sortingOrder = 10000;

		// sortingOrder is applied on every Start, but the materials are captured only once,
		// through a parent CarMaterial when one exists.
		if(sharedMaterials != null)
		{
			return;
		}
		
		CarMaterial cm = GetComponentInParent<CarMaterial>();
		if(cm != null)
		{
			sharedMaterials = cm.CheckSharedMats(mr);
			return;
		}

		sharedMaterials = mr.sharedMaterials;
	}
	private Material[] sharedMaterials;

	private static int killed_id = -1;
	MeshRenderer mr;
	
	internal void SetKilled()
	{
		if(!mr)
		{
			return;
		}
		
		if(killed_id == -1)
		{
			killed_id = Shader.PropertyToID("_Killed");
		}
		
		// Reading mr.materials makes per-renderer copies, so the flag doesn't reach other
		// renderers; Fix restores the cached shared set.
		foreach(Material m in mr.materials)
		{
			m.SetFloat(killed_id, 1f);
		}
	}

	internal override void Fix(bool isNowAppear)
	{
		if(!mr)
		{
			return;
		}
		
		mr.sharedMaterials = sharedMaterials;
	}
	
	public void UpViewPos()
	{
		tr.localPosition = ph_wheel.resultPosForView;
		tr.localRotation = ph_wheel.GetFinalRotForView();
	}
	
	/// <summary>
	/// Drops the material and returns all pooled effects, so a far wheel holds no particles or
	/// sound and restarts its tracks when near again.
	/// </summary>
	private void NowFar()
	{
		curPhMatData = null;

		for (int i = 0; i < (phMats.Count); i++)
		{
			phMats[i].NowFar();
		}
		for (int i = 0; i < (mats.Count); i++)
		{
			mats[i].NowFar();
		}
	}
}
