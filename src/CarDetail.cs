/*
 * Models a car part that hangs on two attachment points, cracks under hits and falls off. `Awake`
 * registers it with the parent car's damage points. `Damage` charges both points; a point past its
 * `power` is marked destroyed and `DoGap` runs. With one point left, `DoGap` builds a pivot node
 * pair so `FixedUpdate` can swing the mesh around the holding point, using per-axis angles from
 * body velocity. With none left, the part leaves the car; on clients a physics copy is spawned and
 * the original is hidden. `Fix` restores everything, and `CheckOnEnabled` enables the component
 * only while that swinging is needed.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// Детали на машине, которые трескаются и отваливаються
/// </summary>
public class CarDetail : FixIt, CarDamage.IPoint
{
	private CarControl car;

	public enum Type
	{
		None,
		Hood,
	}

	public Type type;

	[System.Serializable]
	public class Point
	{
		public float power = 3000f;
		public Vector3 pos = Vector3.zero;
		public Axis AxisX = new Axis();
		public Axis AxisY = new Axis();
		public Axis AxisZ = new Axis();

		/// <summary>
		/// True when at least one axis swings, which is what `CheckOnEnabled` requires from the
		/// holding point.
		/// </summary>
		internal bool isRequaredFixedUpdate { get { return AxisX.use || AxisY.use || AxisZ.use; } }

		//=========== run time

		internal bool is_destroy;
		internal float destroy_val;
		
		/// <summary>
		/// Hits at a distance of 1.5 or more, as measured by `hVec3.FastLen`, are ignored. Closer
		/// ones add `value / (1 + len)`: a 1000 hit at 0.5 adds about 667, so with the default
		/// power of 3000 the point breaks once the running total exceeds 3000.
		/// </summary>
		internal void Demage(Vector3 local_pos, float value, CarDetail detail)
		{
			if (is_destroy)
				return;
			float len = hVec3.FastLen(ref pos, ref local_pos);
			if (len >= 1.5f)
				return;
			destroy_val += value / (1f + len);
			if (destroy_val > power)
			{
				is_destroy = true;
				detail.DoGap();
			}
		}

		public void Reset()
		{
			is_destroy = false;
			destroy_val = 0f;
			AxisX.ang = AxisY.ang = AxisZ.ang = 0f;
		}
	}

	[System.Serializable]
	public class Axis
	{
		public bool use;
		public Vector2 ang_min_max;
		public Vector3 vel_of;
		public float speed_mul = 1f;
		public float ang_add;
		public bool Inertion;
		Vector3 speed_of_vec;
		float last_vel;
		internal float ang;
		float ang_speed;

		Vector3 last_vel3;

		/// <summary>
		/// Inertia mode feeds the change in velocity since the last call, bounded by ±1.5 through
		/// `hVec3`, into a damped angular speed. That speed gains 0.003 × the signed angle between
		/// the rest direction and the pushed one, and decays by 0.93 per call. Otherwise the angle
		/// moves by the change in the weighted velocity sum: with `vel_of` (0,0,2) and `speed_mul`
		/// 1, z going from 3 to 4 adds 2 degrees. The angle is then clamped, and hitting a limit
		/// cuts the speed to 10%.
		/// </summary>
		internal float GetAng(Vector3 vel, Vector3 cur_pos, Vector3 def_dir)
		{
			if (Inertion)
			{
				Vector3 speed_of = vel - last_vel3;
				last_vel3 = vel;
				float min_max = 1.5f;
				Vector3 su_min_max = new Vector3(-min_max, -min_max, -min_max);
				Vector3 min_max2 = new Vector3(min_max, min_max, min_max);
				speed_of = hVec3.GetMin(speed_of, ref su_min_max);
				speed_of = hVec3.GetMax(speed_of, ref min_max2);

				Vector2 cur_vel = GetCurVel(speed_of);
				
				Vector2 angToTest = nVec2.Rot(nHelp.xz(def_dir) * 5f, ang * Mathf.Deg2Rad);
				Vector2 from_ang_vel = (angToTest - cur_vel).normalized;
				Vector2 to_ang_vel = angToTest.normalized;
				float ang_velocity = Mathf.Acos(nHelp.Dot(from_ang_vel, to_ang_vel));
				// Rounding can push the dot product just outside [-1, 1], where `Acos` returns
				// NaN.
				if (float.IsNaN(ang_velocity)) ang_velocity = 0f;
				if (nHelp.Cross(from_ang_vel, to_ang_vel) > 0f)
					ang_velocity = -ang_velocity;

				ang_speed += ang_velocity * speed_mul * 0.003f;
				ang_speed *= 0.93f;
				ang += ang_speed * Mathf.Rad2Deg;
			}else
			{
				float val = 0f;
				bool use_x = Mathf.Abs(vel_of.x) > Mathf.Epsilon;
				bool use_y = Mathf.Abs(vel_of.y) > Mathf.Epsilon;
				bool use_z = Mathf.Abs(vel_of.z) > Mathf.Epsilon;
				if (use_x) val += vel.x * vel_of.x;
				if (use_y) val += vel.y * vel_of.y;
				if (use_z) val += vel.z * vel_of.z;
				ang += (val - last_vel) * speed_mul;
				last_vel = val;
			}
	
			if (ang < ang_min_max.x)
			{
				ang = ang_min_max.x;
				ang_speed *= 0.1f;
			}
			if (ang > ang_min_max.y)
			{
				ang = ang_min_max.y;
				ang_speed *= 0.1f;
			}

			return ang_add + ang;
		}

		/// <summary>
		/// Uses the first pair of non-zero weights in the order xy, yz, xz; with fewer than two,
		/// the result is zero.
		/// </summary>
		private Vector2 GetCurVel(Vector3 v)
		{
			Vector2 speed_of = new Vector2();
			bool use_x = Mathf.Abs(vel_of.x) > Mathf.Epsilon;
			bool use_y = Mathf.Abs(vel_of.y) > Mathf.Epsilon;
			bool use_z = Mathf.Abs(vel_of.z) > Mathf.Epsilon;

			if (use_x & use_y)
			{
				speed_of = new Vector2(v.x * vel_of.x, v.y * vel_of.y);
			}
			else if (use_y & use_z)
			{
				speed_of = new Vector2(v.y * vel_of.y, v.z * vel_of.z);
			}
			else if (use_x & use_z)
			{
				speed_of = new Vector2(v.x * vel_of.x, v.z * vel_of.z);
			}
			return speed_of;
		}
	}




	public Point first = new Point();
	public Point second = new Point();
	internal bool isOnCar = true;
	nNode rotate_node, view_mesh_pos_node;
	Quaternion baseRot;

	void Awake()
	{
		if (NetManagerTools.isCommandLineArgBatchmode())
		{
			// В батчмоде оставляем только сеть, выключаем рендер, чтобы не жрать больше ресурсов.
			enabled = false;
			return;
		}

		car = GetComponentInParent<CarControl>();
		car.damage.points.Add(this);
		baseRot = transform.localRotation;
		first.Reset();
		second.Reset();
		CheckOnEnabled();
	}

	void OnDestroy()
	{
		first = second = null;
		if (rotate_node != null)
			rotate_node.DestoroyIt();
		rotate_node = view_mesh_pos_node = null;
	}

	/// <summary>
	/// Runs only while enabled, and `CheckOnEnabled` allows that only when exactly one point holds,
	/// so `DoGap` has already built the nodes. `valid` is the holding point. The node is reset to
	/// identity every step because `GetAng` returns an accumulated, absolute angle.
	/// </summary>
	void FixedUpdate()
	{
		if (!car.is_view_visibled_in_cam) return;
		Point valid = first.is_destroy ? second : first;
		Point attach = first.is_destroy ? first : second;
		Vector3 car_point_world_pos = valid.pos;

		Vector3 body_world_point = car.body_pos + car.body_rot * car_point_world_pos;
		// The velocity at the holding point is turned into body-local space, matching the local
		// point positions the axes work with.
		Vector3 PointOfVelocity = car.body_rot_inv * car.GetBodyVelocityAtPointW(body_world_point);
		Vector3 def_dir = (valid.pos - attach.pos).normalized;
		def_dir.z *= -1f;
		rotate_node.SetRot(Quaternion.identity);
		if (valid.AxisX.use)
			rotate_node.SetPitch(valid.AxisX.GetAng(PointOfVelocity, body_world_point, def_dir), nNode.TransformSpace.TS_LOCAL);
		if (valid.AxisY.use)
			rotate_node.SetYaw(valid.AxisY.GetAng(PointOfVelocity, body_world_point, def_dir), nNode.TransformSpace.TS_LOCAL);
		if (valid.AxisZ.use)
			rotate_node.SetRoll(valid.AxisZ.GetAng(PointOfVelocity, body_world_point, def_dir), nNode.TransformSpace.TS_LOCAL);
		
		// The view node sits at -pos under a rotate node at pos: for pos (0.8,0,0) with identity
		// rotation it lands at the origin, so any rotation turns the mesh about the holding point.
		transform.localRotation = view_mesh_pos_node.GetRotW();
		transform.localPosition = view_mesh_pos_node.GetPosW();

		if (type == Type.Hood)
		{
			// When a user is inside and the camera is first-person, both points are marked
			// destroyed, so `DoGap` sees none fixed and detaches the hood.
			if (car.isContainUser())
				if (Cam.me.isFirstPerson)
				{
					first.is_destroy = second.is_destroy = true;
					DoGap();
				}
		}
	}

	/// <summary>
	/// Only the first point's yaw is read and written; `CarDoor` uses it as the door opening angle.
	/// </summary>
	internal float GetYaw()
	{
		return first.AxisY.ang;
	}

	internal void SetYaw(float set)
	{
		first.AxisY.ang = set;
	}

	/// <summary>
	/// Повреждение детали в точке удара
	/// </summary>
	/// <param name="pos"></param>
	/// <param name="local_pos"></param>
	/// <param name="dir"></param>
	/// <param name="value"></param>
	/// <param name="type"></param>
	public void Damage(Vector3 pos, Vector3 local_pos, Vector3 dir, float value, CarDamageMeshs.CarDamageType type)
	{
		if (!isOnCar)
			return;
		// Damage other than collision or mine is cut to 10%, and halved again once one point has
		// gone: 1000 becomes 100, then 50.
		float val = value;
		if (type != CarDamageMeshs.CarDamageType.cdt_Collision && type != CarDamageMeshs.CarDamageType.cdt_Mine)
		{
			val *= 0.1f;
			if (CountFixed() == 1)
				val /= 2f;
		}
			
		first.Demage(local_pos, val, this);
		second.Demage(local_pos, val, this);
	}

	public void Deform(Vector3 local_pos, float value, Vector3 point_to_dir, Vector3 coll_dir)
	{
	}

	/// <summary>
	/// Открепить деталь машины, теперь она ведёт себя как отдельный объект
	/// </summary>
	private void DoGap()
	{
		// Runs after a point has been flagged. If both were flagged before the call, this goes
		// straight to detaching. On the server, detaching only clears `isOnCar` and the part stays
		// active.
		if (CountFixed() == 1)
		{
			Vector3 pos = first.is_destroy ? second.pos : first.pos;
			rotate_node = new nNode();
			rotate_node.SetPos(pos);
			view_mesh_pos_node = new nNode();
			view_mesh_pos_node.SetParentNode(rotate_node);
			view_mesh_pos_node.SetPos(-pos);
		}
		else
		{
			isOnCar = false;
			if (!NetManager.isServer)
			{
				GameObject gap = new GameObject("Dettached " + transform.name);
				gap.AddComponent<DetachedDetailCar>().Init(gameObject);
				SetVisibleDetail(false);
			}
		}
		CheckOnEnabled();
	}

	private void SetVisibleDetail(bool setVisible)
	{
		gameObject.SetActive(setVisible);
	}

	private int CountFixed()
	{
		int ret = 0;
		if (!first.is_destroy) ret++;
		if (!second.is_destroy) ret++;
		return ret;
	}

	public void SetStateNormal()
	{
		Fix(false);
	}

	/// <summary>
	/// Unparents the view node and drops both nodes, then restores the part's pose and visibility;
	/// `CheckOnEnabled` then disables the component because both points are intact again.
	/// </summary>
	internal override void Fix(bool isNowAppear)
	{
		isOnCar = true;
		first.Reset();
		second.Reset();
		if (view_mesh_pos_node != null)
			view_mesh_pos_node.SetParentNode(null);
		rotate_node = view_mesh_pos_node = null;
		transform.localPosition = Vector3.zero;
		transform.localRotation = baseRot;
		SetVisibleDetail(true);
		CheckOnEnabled();
	}

	/// <summary>
	/// Requires the car to be near the camera, the last role not to be server, and exactly one
	/// holding point with a used axis.
	/// </summary>
	public void CheckOnEnabled()
	{
		bool need = false;
		if (car && car.Dist2CamType == Control.DistType2Cam.Near && !NetManager.lastWasServer)
		{
			if (first.is_destroy && !second.is_destroy && second.isRequaredFixedUpdate)
			{
				need = true;
			}
			else if (second.is_destroy && !first.is_destroy && first.isRequaredFixedUpdate)
			{
				need = true;
			}
		}
		if (enabled != need)
			enabled = need;
	}

	void CarDamage.IPoint.SetKilled()
	{
		// Draws 0 to 9. Values 7–9 free both points, 3–6 only the second, and 0–2 neither. Freeing
		// both calls `DoGap` twice: first it builds the pivot, then it detaches.
		int rand = mRandom.Range(0, 10);

		if (!first.is_destroy && rand >= 7)
		{
			first.is_destroy = true;
			DoGap();
		}

		if (!second.is_destroy && rand > 2)
		{
			second.is_destroy = true;
			DoGap();
		}
	}

	public void ForceDetachFirst()
	{
		if (!first.is_destroy)
		{
			first.is_destroy = true;
			DoGap();
		}
	}

	public void ForceDetachSecond()
	{
		if (!second.is_destroy)
		{
			second.is_destroy = true;
			DoGap();
		}
	}

	class DetachedDetailCar : MonoBehaviour
	{
		int skipCount;
		Transform tr;

		/// <summary>
		/// Copies the world pose, renderer and mesh, then adds a 10 kg body and a box collider at
		/// 85% of the mesh bounds.
		/// </summary>
		internal void Init(GameObject from)
		{
			tr = transform;
			tr.position = from.transform.position;
			tr.rotation = from.transform.rotation;
			tr.SetParent(Created.me.carDetached);
			MeshFilter mf = from.GetComponent<MeshFilter>();
			nHelp.AddComponent(gameObject, from.GetComponent<MeshRenderer>());
			nHelp.AddComponent(gameObject, mf);
			Rigidbody rig = gameObject.AddComponent<Rigidbody>();
			rig.mass = 10f;
			BoxCollider coll = gameObject.AddComponent<BoxCollider>();
			coll.size = mf.sharedMesh.bounds.size * 0.85f;
			coll.gameObject.layer = hPhysics.layer_Wheels_Ignore;
		}

		void Update()
		{
			// The first check happens on the first frame; after that, one check every 301 frames.
			// The part is removed beyond 150 units in a race and 50 otherwise.
			if(--skipCount < 0)
			{
				skipCount = 300;
				float dist = Race.cur ? 150 : 50;
				Vector3 pos = tr.position;
				if (hCamera.GetMinDist(ref pos) > dist)
					Destroy(gameObject);
			}
		}
	}
}
