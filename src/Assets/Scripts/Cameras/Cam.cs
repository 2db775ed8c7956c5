using System;
using System.Collections.Generic;
using UnityEngine;

public class Cam : MonoBehaviour
{
	public Slot cur_slot;
	private float last_add_cam;
	internal float last_time_touch;
	private bool look_on_bak;
	private bool look_on_bak_user;
	private float touch_speed_yaw;
	private float touch_speed_pitch;
	private float jolt;
	private bool last_look_back;
	internal float last_pitch;
	private float need_joy_ange;
	internal float last_time_joy;
	private float alpha_touch;
	private float alpha_joy;
	private bool is_freeze;
	private bool is_init_freeze;
	private float add_freeze_fov;
	private float freeze_init_fov;
	private float last_use_freeze_time;
	internal bool is_need_camera_align_to_horizon;
	private Control camSetupForControl;
	private CamFirstPerson FirstPerson;

	internal void Awake()
	{
		me = this;
		unityCam.eventMask = 0;
		FirstPerson = gameObject.AddComponent<CamFirstPerson>();
		pitch_node.SetParentNode(root_node);
		cam_pos_node.SetParentNode(pitch_node);
		hCamera.InitStartPose();
	}

	internal void Apply(Vector3 b_pos, Quaternion b_rot, Control control, bool is_forse_rotate)
	{
        if (isNeedUpSlots_editorTests)
        {
            isNeedUpSlots_editorTests = false;
            FromObject(control);
        }

        UpJolt();
		if(MoveCamUpWhenDead())
			return;

		if (cur_slot != null)
		{
			b_pos += b_rot * cur_slot.rootOffset;
		}

		if (isFirstPersonNow)
		{
			FirstPerson.Apply(b_pos, b_rot, control, is_forse_rotate);
		} else
		{
			update(control, b_pos, b_rot, 2.3f, is_forse_rotate);
			world.Roll(turnRoll);
			nNode.mTr out_tr = world.GetGlobalTransform();
			out_tr.pos += out_tr.rot * new Vector3(jolt_random.x, jolt_random.y, 0);

			last_set_tr.tr = out_tr;
			last_set_tr.fov_y = use_fovy;
		}
	}

	internal void ApplyToRealCam()
	{
		Camera main_cam = currentForPlayer.unityCam;
		Transform main_tr = main_cam.transform;
		main_tr.position = last_set_tr.tr.pos;
		main_tr.rotation = last_set_tr.tr.rot;
		main_cam.fieldOfView = last_set_tr.fov_y;

		if (isFirstPerson)
		{
			FirstPerson.LateUpdateManual();
		}

        Transform my_tr = ParentTr;
        CamCurrent curView = CamCurrent.curView;
        if (curView)
        {
            main_tr = curView.unityCam.transform;
            my_tr.SetPositionAndRotation(main_tr.position, main_tr.rotation);
            unityCam.fieldOfView = curView.unityCam.fieldOfView;
            if (hVR.isVrNoVirtualScreen)
            {
                // If player camera mode uses orientation changes, need add player rotation from sensor
                my_tr.eulerAngles = new Vector3(0, last_set_tr.tr.rot.eulerAngles.y, 0);
            }
            hCamera.UpdateCamerasInfo();
        }
	}

	private void UpFovY(Vector3 body_linear_vel, CarControl car)
	{
		if (car)
        {
			float add_fov_by_speed = car.cam_add_fov * 15f;
			float fovy = Mathf.Abs(body_linear_vel.magnitude * 0.8f);
			fovy += add_fov_by_speed;
			float step = Mathf.Abs(fovy - cam_fov_y) * 0.9f;
			if (fovy > cam_fov_y)
			{
				if (cam_fov_y + step < fovy)
				{
					cam_fov_y += step;
				}
				else
				{
					cam_fov_y = fovy;
				}
			}
			else
			{
				float step2 = 0.1f + step * 0.03f;
				if (cam_fov_y - step2 > fovy)
				{
					cam_fov_y -= step2;
				}
				else
				{
					cam_fov_y = fovy;
				}
			}
        }else
        {
			cam_fov_y = System.Math.Max(0, cam_fov_y - 1.0f);
        }

		use_fovy = 0;

		if (is_freeze)
		{
			use_fovy = freeze_init_fov - add_freeze_fov * 0.3f;
			return;
		}

		if (IsStatikCurSlot())
		{
			use_fovy = cur_slot.fovy + cam_fov_y * 0.5f;
		}
        else
		{
			use_fovy = cur_slot.fovy + cam_fov_y;
			world.SetPos(world.GetPosW() + world.GetRotW() * new Vector3(0, 0, (cam_fov_y - cur_slot.fovy) * 0.01f));
		}
	}

	private void Blend()
	{
		if (blend.time > Mathf.Epsilon)
		{
			float t = (nTime.GameThisFrame - blend.time) / blend_time;

			if (t > 1)
			{
				blend.time = 0;
				return;
			}

			nNode.mTr out_tr = blend.tr.Blend(t, world.GetGlobalTransform());
			if (blend.is_pos)
			{
				world.SetPos(out_tr.pos);
			}

			if (blend.is_rot)
			{
				world.SetRot(out_tr.rot);
			}

			use_fovy = use_fovy * t + blend.fov_y * (1.0f - t);
		}
	}

	private void update(Control control, Vector3 to_pos, Quaternion to_rot, float _min_dist, bool is_force_rot)
	{
		is_auto_rotate_by_speed = !control.selectWeapone || control.selectWeapone.CanCameraAutoRotateByMoveSpeed();

		if (camSetupForControl != control)
		{
			camSetupForControl = control;
			is_auto_yaw_rotate = true;
			FromObject(control);
		}

		this.to_pos = to_pos;
		this.to_rot = to_rot;

		CarControl car = control.ToCar();
		is_freeze = car != null && car.kill != null;

		if (!UpFreeze() && !UpStaik())
        {
            touch_speed_yaw *= 0.9f;
            touch_speed_pitch *= 0.8f;
			to_pos.y = last_pos.y + (to_pos.y - last_pos.y) * 0.25f;
			speed_vec = last_pos - to_pos;
			last_pos = to_pos;
			UpAlphaJoyAndTouch();
			if (Touchs.me && Touchs.me.UpCamPitchAndYaw(this))
			{
				// Camera rotates by Touch
			} else
			{
				UpYaw(is_force_rot);
				UpPitch(control);
			}
            UpWorldPos();
        }
        if (last_use_freeze_time > 0)
        {
            UpFreezeInterpolate();
        }
        UpFovY(control.body_linear, car);
        Blend();
        if (!is_freeze)
        {
            RayCast(control);
        }
	}
    public float add_pitch;
	private bool MoveCamUpWhenDead()
	{
		PlayerControl player = input.currentPlayer;
		if (player && player.isDead)
		{
			Quaternion saveQuat = world.GetRotW();
			world.SetLookAt(input.current.body_pos, nNode.TransformSpace.TS_WORLD, Vector3.forward);
			world.SetRotW(Quaternion.Slerp(saveQuat, world.GetRotW(), 0.05f));
			world.SetPosW(world.GetPosW() + new Vector3(0, 0.02f, 0));
			last_set_tr.tr = world.GetGlobalTransform();
			return true;
		}
		return false;
	}

	private void UpYaw(bool is_force_rot)
	{
		if (is_auto_yaw_rotate == false)
		{
			return;
		}

		if (is_auto_rotate_by_speed)
		{
			root_node.SetYaw(touch_speed_yaw, nNode.TransformSpace.TS_LOCAL);
		}

		Quaternion current_rot = root_node.GetRot();

		if (!is_auto_rotate_by_speed)
		{
			if (alpha_joy > 0)
			{
				Quaternion target_rot2 = to_rot * nNode.FromAngleAxis(need_joy_ange * Mathf.Deg2Rad, Vector3.up);
				float alpha2 = alpha_joy * 0.1f;
                current_rot = Quaternion.Slerp(current_rot, target_rot2, alpha2);
                current_rot = nNode.FromAngleAxis(current_rot.eulerAngles.y * Mathf.Deg2Rad, Vector3.up);
			}
		} else
		{
			Quaternion target_rot = to_rot;
			float alpha = Mathf.Abs(Quaternion.Dot(target_rot, current_rot)) * 0.025f;
			alpha += speed_vec.magnitude * 0.1f;

			if (speed_vec.magnitude < 0.01f)
			{
				alpha = 0;
			}

			if (is_force_rot || last_use_freeze_time > 0)
			{
				alpha = 1;
			}

			if (alpha_joy > 0)
			{
				target_rot = to_rot * nNode.FromAngleAxis(need_joy_ange * Mathf.Deg2Rad, Vector3.up);
				alpha = alpha_joy * 0.1f;
			}

			current_rot = Quaternion.Slerp(current_rot, target_rot, alpha * alpha_touch);
			current_rot = nNode.FromAngleAxis(current_rot.eulerAngles.y * Mathf.Deg2Rad, Vector3.up);
		}

		root_node.SetRot(current_rot);
	}
    
	private void UpPitch(Control control)
	{
		pitch_node.SetRot(cur_slot.rotPitch);
		Vector3 norm_dir = (to_rot * Vector3.forward).normalized;
		Vector3 pitch2_norm_dir = Vector3.Scale(norm_dir, new Vector3(1, 0, 1)).normalized;
		float need_pitch = Mathf.Acos(Vector3.Dot(norm_dir, pitch2_norm_dir)) * 60;
		if (float.IsNaN(need_pitch))
		{
			need_pitch = 0;
		}
		if (norm_dir.y > 0)
		{
			need_pitch = -need_pitch;
		}

		Vector3 cur_dir = Vector3.Scale(root_node.GetRotW() * Vector3.forward, new Vector3(1, 0, 1));
		float dot = Vector3.Dot(pitch2_norm_dir, cur_dir);
		if (float.IsNaN(dot))
		{
			dot = 0;
		}

		if (dot > 0)
		{
			need_pitch *= dot;
		} else
		{
			need_pitch = -need_pitch * Mathf.Abs(dot);
		}

		need_pitch += add_pitch;

		if (is_auto_rotate_by_speed)
		{
			float step = speed_vec.magnitude * 0.1f;
			last_pitch = nuBase.FloatStep(last_pitch, need_pitch, Mathf.Abs(last_pitch - need_pitch) * step * alpha_touch);
		}
		
		if (is_auto_rotate_by_speed)
		{
			last_pitch += touch_speed_pitch;
		}

		if (float.IsNaN(last_pitch))
		{
			last_pitch = 0;
		}

		SetPitch(last_pitch);
	}

	public void SetPitch(float setPitch)
	{
		last_pitch = setPitch;
		ClampPitch();

		pitch_node.SetRot(cur_slot.rotPitch);
		pitch_node.SetPitch(last_pitch, nNode.TransformSpace.TS_LOCAL);
	}

	public void ClampPitch()
	{
        last_pitch = Mathf.Clamp(last_pitch, cur_slot.clamp_pitch.x, cur_slot.clamp_pitch.y);
    }

	internal static void CheckCanRot(bool isNeedHideMouse)
	{
		canRotCam = isNeedHideMouse && !WeaponeSelect.isStartSelect;
	}

	internal void turn(float add_speed_yaw, float speed_pitch, bool from_joy)
	{
		if (ignoreTurn)
		{
			return;
		}

		float mul = 15.0f;

		add_speed_yaw *= mul;
		speed_pitch *= mul;

		if (nHelp.NotEmpty(hCursor.overrideGUI) || !canRotCam)
		{
			return;
		}

		if (isFirstPersonNow)
		{
			FirstPerson.turn(add_speed_yaw, speed_pitch, from_joy);
			return;
		}

		if (ignore_input_rotate.startTime > 0)
		{
			float t = (nTime.GameThisFrame - ignore_input_rotate.startTime) / ignore_input_rotate.timeLengthMs;
			if (t >= 1)
			{
				ignore_input_rotate.startTime = 0;
			} else
			{
				add_speed_yaw *= t;
				speed_pitch *= t;
			}
		}

		add_speed_yaw *= 5f * SettingsValues.User.MouseSenc.curAlpha;
		speed_pitch *= 5f * SettingsValues.User.MouseSenc.curAlpha;

		if (Mathf.Abs(add_speed_yaw) + Mathf.Abs(speed_pitch) > 0.0001f)
		{
			if (from_joy)
			{
				Vector2 v = new Vector2(add_speed_yaw, -speed_pitch);
				if (v.magnitude > 0.3f)
				{
					v = v.normalized;
					need_joy_ange = Mathf.Acos(nHelp.Dot(v, new Vector2(0, 1))) * Mathf.Rad2Deg;
					if (nHelp.Cross(new Vector2(0, 1), v) > 0)
					{
						need_joy_ange = -need_joy_ange;
					}
					last_time_joy = nTime.GameThisFrame;
					last_time_touch = 0;
				}
			} else
			{
				if (Mathf.Abs(add_speed_yaw) + Mathf.Abs(speed_pitch) > 10)
				{
					last_time_touch = nTime.GameThisFrame;
				}

				last_time_joy = 0;
				float sensetive = 0.015f * rotMul;

				if (!is_auto_rotate_by_speed)
				{
					sensetive *= 2.0f;
				}

				SetPitch(last_pitch + speed_pitch * sensetive);
				root_node.SetYaw(add_speed_yaw * sensetive, nNode.TransformSpace.TS_LOCAL);
				touch_speed_yaw = add_speed_yaw * 0.025f * inertialMul;
				touch_speed_pitch = speed_pitch * 0.05f * inertialMul;
			}
		}
	}
    public InputControl input
    {
        get
        {
            return InputControl.GetFirstUser();
        }
    }
	internal void NextSlot()
    {
        Debug.Log("Netw slot cam " + nTime.Ms);
        List<Type> typeForAll = new List<Type>();
        if (!Application.isEditor)
        {
            typeForAll.Add(Type.Cam_Wheel);
        }
        int findcounter = 0;
        int curType = cur_slot != null ? (int)cur_slot.type : 0;

        while (findcounter < 99)
        {
            findcounter++;
            curType = curType + 1 >= (int)Type.Count ? 0 : curType + 1;
            bool isExistType = false;
            for (int i = 0; i < slots.Count; i++)
            {
                if(slots[i].type == (Type)curType)
                {
                    isExistType = true;
                    break;
                }
            }
            if (isExistType && typeForAll.IndexOf((Type)curType) == -1)
            {
                break;
            }
        }
        SelectSlotByType((Type)curType);
    }
	private void clearSlots()
	{
		cur_slot = null;
		slots.Clear();
		current_slot = -1;
	}
	internal void setSlot(int _i)
	{
		if ((_i >= 0) && (_i < slots.Count) && (slots.Count > 0))
		{
			current_slot = _i;
			cur_slot = slots[current_slot];
			cam_pos_node_pos = cur_slot.pos;
			cam_pos_node.SetPos(cur_slot.pos);
			cam_pos_node.SetRot(cur_slot.rot);
		}
	}

	internal void SelectSlotByType(Type type)
	{
		bool prevFP = FirstPerson.enabled;
		for (int i = 0; i < slots.Count; i++)
		{
			if (slots[i].type == type)
			{
				setSlot(i);
				break;
			}
		}

        FirstPerson.enabled =type == Type.Cam_FirstPerson;
        if (prevFP && PlayerControl.curPlyaer)
        {
            PlayerControl.curPlyaer.UpUserCamera();
        }
    }
    [SerializeField] public class IgnoreInputRotate {
		public float startTime;
		public float timeLengthMs = 1000;
    }
	public IgnoreInputRotate ignore_input_rotate = new IgnoreInputRotate();
	internal void SetJolt(float val)
	{
		jolt += val * 0.05f * (1.0f - jolt * 0.01f);
	}

	private void UpAlphaJoyAndTouch()
	{
		alpha_touch = nTime.GameThisFrame - last_time_touch;

		if (alpha_touch < 2000)
		{
			alpha_touch = 0;
		} else
		{
			alpha_touch = 1;
		}

		alpha_joy = nTime.GameThisFrame - last_time_joy;
		if (alpha_joy > 300)
		{
			alpha_joy = 300;
		}
		alpha_joy = 1.0f - alpha_joy / 300;
	}

	private bool UpFreeze() // Control after kill. MoveToExplodePos
	{
		if (is_freeze)
		{
			if (!is_init_freeze)
			{
				is_init_freeze = true;
				freeze_pos = world.GetPos();
				freeze_init_fov = last_set_tr.fov_y;
			}

			freeze_pos -= speed_vec * 0.5f;
			freeze_pos.y += 0.025f;

			speed_vec *= 0.99f;

			add_freeze_fov = hVec3.FastLen(ref freeze_pos, ref to_pos);
			float jolt_alpha_by_freeze = 1.0f / (1.0f + hVec3.FastLen(ref freeze_pos, ref to_pos) * 0.01f);

            // Crash camera start
            world.SetLookAt(to_pos, nNode.TransformSpace.TS_WORLD, Vector3.forward);
			freeze_quat = world.GetRotW();
			// Crash camera end

			world.SetPos(freeze_pos + world.GetRotW() * new Vector3(jolt_random.x, jolt_random.y, 0) * 0.1f * jolt_alpha_by_freeze);
			last_use_freeze_time = nTime.GameThisFrame;
			return true;
		} else
		{
			is_init_freeze = false;
			return false;
		}
	}
	private bool UpStaik()
	{
		if ((cur_slot != null) && cur_slot.is_statik)
		{
			Quaternion rot = cur_slot.rot;
			Vector3 offset = cur_slot.pos;
			world.SetPos(to_pos + to_rot * offset);
			world.SetRot(to_rot * rot);
			return true;
		} else
		{
			return false;
		}
	}

	private void UpFreezeInterpolate()
	{
		float t = nTime.GameThisFrame - last_use_freeze_time;
		float max_val = 600.0f;
		if (t <= max_val)
		{
			float alpha = t / max_val;
			world.SetPos(world.GetPos() * alpha + freeze_pos * (1.0f - alpha));
            world.SetRot(Quaternion.Slerp(freeze_quat, world.GetRot(), alpha));
        }
        else
		{
			last_use_freeze_time = 0;
		}
	}

    private void UpWorldPos()
	{
		root_node.SetPos(last_pos);
		cam_pos_node.SetPos(cam_pos_node_pos);
		world.SetPos(cam_pos_node.GetPosW());
		world.SetRot(cam_pos_node.GetRotW());
	}
    private void UpJolt()
	{
		jolt *= 0.9f;
		jolt_random.x = mRandom.Range(-jolt, jolt);
		jolt_random.y = mRandom.Range(-jolt, jolt);
	}

	private float rayCastOffset;
	private float nextTimeRayCast;
	private void RayCast(Control control)
	{
		//-- Cam correct (Hide from walls) start
		Quaternion cam_rot = world.GetRotW();
		Vector3 d2_pos = world.GetPosW();
		Vector3 d2_start_norm = nHelp.Mul(cam_rot * Vector3.forward, new Vector3(1, 0, 1)).normalized;

		Plane plan = new Plane(d2_start_norm, to_pos);
		Vector3 ray_dir2 = cam_rot * Vector3.forward;
		Ray loc_ray2 = new Ray(d2_pos, ray_dir2);
		float dist2;
		float ray_height_pos = 0;

		if (plan.Raycast(loc_ray2, out dist2))
		{
			Vector3 point2 = loc_ray2.GetPoint(dist2);
			float max_dist = (point2 - d2_pos).magnitude + 0.5f;
			Ray ray3 = new Ray(point2, cam_rot * Vector3.back);

			RaycastHit hit = default(RaycastHit);
			if (hPhysics.CamRayCast(ray3, ref hit, max_dist, control.transform, control.parent_control ? control.parent_control.transform : null))
			{
				float normal_alpha = 1.0f - Mathf.Abs(Vector3.Dot(hit.normal, ray_dir2));
				Vector3 hit_pos = hit.point + OffsetManager.globalAdd + ray_dir2 * normal_alpha;
				ray_height_pos = (d2_pos - hit_pos).magnitude;
				nextTimeRayCast = 0;
			}
		}
		rayCastOffset = nuBase.FloatStep(rayCastOffset, ray_height_pos, 0.07f, ray_height_pos > rayCastOffset ? 0.2f : 0.05f);
		if (rayCastOffset > Mathf.Epsilon)
		{
			world.SetPos(d2_pos + ray_dir2 * rayCastOffset);
		}
		//-- Cam correct (Hide from walls) end
	}
	private Cam.SwithControlData blend = new Cam.SwithControlData();

	internal SwithControlData last_set_tr = new SwithControlData();

	internal void ResetBlend()
	{
		blend.time = blend_time = 0;
	}

	private float blend_time;
	internal void ApplyBlend(float set_blend_time, bool is_pos = true, bool is_rot = true)
	{
		blend = last_set_tr.Clone();
		blend.time = nTime.GameThisFrame;
		blend.is_pos = is_pos;
		blend.is_rot = is_rot;
		blend_time = set_blend_time;
	}

	private float use_fovy;
	internal bool touch_press;

	private Vector3 to_pos = Vector3.zero;
	private Quaternion to_rot = Quaternion.identity;
	internal float cam_fov_y = 60.0f;
	internal nNode root_node = new nNode();
	internal nNode pitch_node = new nNode();
	private nNode cam_pos_node = new nNode();
	private nNode world = new nNode();
	internal List<Slot> slots = new List<Slot>();
	private int current_slot = -1;
	private Vector3 last_pos = Vector3.zero;
	private Vector3 cam_pos_node_pos = Vector3.zero;
	private Vector3 speed_vec = Vector3.zero;
	private Vector3 freeze_pos = Vector3.zero;
	private Quaternion freeze_quat = Quaternion.identity;
    internal bool is_auto_rotate_by_speed = true;
	internal bool is_auto_yaw_rotate = true;
    public float rotMul = 1;
    public float inertialMul = 1;
    internal class SwithControlData
	{
		internal nNode.mTr tr;
		internal float time;
		internal float fov_y = 60;
		internal bool is_pos = true;
		internal bool is_rot = true;
		internal SwithControlData()
		{
			tr.Reset();
		}

		public SwithControlData Clone()
		{
			return new SwithControlData { tr = tr, fov_y = fov_y, is_pos = is_pos, is_rot = is_rot, time = time };
		}
	}
	internal enum Type
    {
		Cam_BackLow, Cam_BackHi, Cam_Hood, Bumper, Cam_Wheel, Cam_FirstPerson, Count
	}
	[System.Serializable]
	public class Slot
	{
		internal Type type;
        internal bool is_statik;
		internal Vector3 pos;
        internal Vector3 rootOffset;
        internal Quaternion rot = Quaternion.identity;
        internal Quaternion rotPitch = Quaternion.identity;
		internal float fovy;
        internal Vector2 clamp_pitch = new Vector2(-38, 38);

        internal void CopyFrom(Slot copyFrom)
        {
            pos = copyFrom.pos;
            rootOffset = copyFrom.rootOffset;
            rot = copyFrom.rot;
            rotPitch = copyFrom.rotPitch;
            fovy = copyFrom.fovy;
            clamp_pitch = copyFrom.clamp_pitch;
        }

        internal void LerpFromAB(Slot a,Slot b,float t)
        {
            pos = Vector3.Lerp(a.pos, b.pos, t);
            rootOffset = Vector3.Lerp(a.rootOffset, b.rootOffset, t);
            rot = Quaternion.Lerp(a.rot, b.rot, t);
            rotPitch = Quaternion.Lerp(a.rotPitch, b.rotPitch, t);
            fovy = Mathf.Lerp(a.fovy, b.fovy, t);
            clamp_pitch = Vector2.Lerp(a.clamp_pitch, b.clamp_pitch, t);
        }
    }

	internal void FromObject(Control control)
	{
        if (!control)
        {
            return;
        }

        if (slots.Count > 0 && Vector3.Distance(control.body_pos, last_set_tr.tr.pos) < 10)
		{
			ApplyBlend(1200); // Do blend only if need it
		} else
		{
			root_node.SetRot(Quaternion.identity);
			pitch_node.SetRot(Quaternion.identity);
		}

		clearSlots();

        if (control is PlayerControl)
        {
            camPlayerLimits.Init();
        }
        else
        {
            camPlayerLimits.enabled = false;
        }

        control.InitCameras(this);

		foreach (Camera cam in control.GetComponentsInChildren<Camera>(true))
		{
			cam.enabled = false;

			Type type = hEnum.Parse<Type>(cam.name);
			if (type == Type.Cam_BackLow
                || type == Type.Cam_BackHi)
			{
				Debug.LogError("obj " + control.name + " exists cam slot: " + type);
				continue;
			}

			Slot slot = new Slot();
            slot.pos = Vector3.Scale(cam.transform.parent.localScale,cam.transform.localPosition);
            slot.rot = cam.transform.localRotation;
            slot.type = type;
			slot.fovy = cam.fieldOfView;
			slot.is_statik = slot.type != Type.Cam_BackLow
                            && slot.type != Type.Cam_BackHi;
            slots.Add(slot);
			if (slot.type == Type.Cam_BackLow)
			{
				setSlot(slots.Count - 1);
			}
		}

		CarControl car = control.ToCar();
		if (car)
		{
			ApplyCamCar(car);
		}

        slots.Add(new Slot { type = Type.Cam_FirstPerson });

        if (cur_slot == null)
		{
			setSlot(0);
		}
    }

	internal static AABB getAABBFromCar(Rigidbody carBody)
	{
		MeshCollider[] mcs = carBody.GetComponents<MeshCollider>();
		AABB aabb = new AABB();

		foreach (MeshCollider mc in mcs)
		{
			if (mc.sharedMesh)
			{
				aabb.Merge(new AABB(mc.sharedMesh.bounds));
			}
		}
		return aabb;
	}

	private void ApplyCamCar(CarControl car)
	{
		//-- Find view box start
		AABB aabb = getAABBFromCar(car.body);

		Slot slot = GetOrCreateSlotByType(Type.Cam_BackLow);
		Slot slot2 = GetOrCreateSlotByType(Type.Cam_BackHi);

		if (car.CamViewBox)
		{
			Vector3 cam_box_size = car.CamViewBox.localScale * 0.5f;
			aabb.SetMinMax(car.CamViewBox.localPosition - cam_box_size, car.CamViewBox.localPosition + cam_box_size);
			slot.pos = new Vector3(0, aabb.mMaximum.y + 0.7f, aabb.mMinimum.z * 1.6f - aabb.mMaximum.y);
		}
		//-- Find view box end
		slot.pos = new Vector3(0, aabb.mMaximum.y + 0.7f, aabb.mMinimum.z * 1.6f - aabb.mMaximum.y);
		slot.rot = Quaternion.Euler(12, 0, 0);
		slot.fovy = 45;
		slot2.pos = slot.pos * 1.2f;
		slot2.rot = slot.rot;
		slot2.fovy = 50;

		SelectSlotByType(Type.Cam_BackLow);
	}

	private Slot GetOrCreateSlotByType(Type t)
	{
		for (int i = 0; i < slots.Count; i++)
		{
			Slot item = slots[i];
			if (item.type == t)
			{
				return item;
			}
		}
		//else create
		{
			Slot newSlot = new Slot();
			newSlot.type = t;
			slots.Add(newSlot);
			return newSlot;
		}
	}

	private bool IsStatikCurSlot()
	{
		return cur_slot != null ? cur_slot.is_statik : false;
	}

	public void ResetRotation(Quaternion curRot)
	{
		root_node.SetRot(nNode.FromAngleAxis(curRot.eulerAngles.y * Mathf.Deg2Rad, Vector3.up));
		pitch_node.SetRot(Quaternion.identity);
	}

	public Quaternion GetCamDir()
	{
		if (isFirstPersonNow)
		{
			return FirstPerson.cam_rot;
		}
		else
		{
			return last_set_tr.tr.rot;
		}
	}

	internal void LateUpdateFromRagDoll()
	{
	}

	public bool isFirstPerson
	{
		get
		{
			return isFirstPersonNow;
		}
	}

	internal bool isFirstPersonNow
	{
		get
		{
			return FirstPerson != null && FirstPerson.enabled;
		}
	}


	internal static bool canRotCam = true;
	internal void ApplyCam(Control current, InputBut input, Vector3 pos, Quaternion rot, bool isReset)
	{
		touch_press = true;
		nTime.Watch t = nTime.Cur;
		Vector3 weaponeTarget = Vector3.zero;

		if (current && current.selectWeapone && current.selectWeapone.RotateCamOnTarget(ref weaponeTarget))
		{
			LookAtTaget(current, weaponeTarget);
		}

		Apply(pos, rot, current, isReset);

		Statistics.time_cam += t.Ms;
	}
	internal void ManualUpdate()
	{
		InputControl inp = InputControl.firstUser;
		if (inp)
		{
			turn(inp.buts.GetAxis(true), -inp.buts.GetAxis(false), false);
		}
	}

	private void LookAtTaget(Control current, Vector3 targetPos)
	{
		Vector3 norm_dir = current.body_pos;
		targetPos.y = norm_dir.y = 0;
		Vector3 toTarget = targetPos - norm_dir;
		Quaternion look = Quaternion.LookRotation(toTarget);

		if (isFirstPerson)
		{
			Vector2 toTarget2 = toTarget.xz();
			Vector3 cur_dir = current.body_rot * Vector3.forward;

			float fok = Vector2.Angle(toTarget2, cur_dir);
			if (nHelp.Cross(toTarget2, cur_dir) > 0)
			{
				fok = -fok;
			}
            Debug.Log("Need Angle: " + fok);
		}
		else
		{
			root_node.SetRot(Quaternion.Slerp(root_node.GetRot(), look, 0.2f));
		}
	}

	public void InitCams()
	{
#if UNITY_EDITOR
		Debug.LogWarning("InitCams will Error in Editor!");
#endif
        unityCam.gameObject.tag = "Untagged";

        GameObject goUI = new GameObject("Cam UI");
		goUI.transform.SetParent(transform);
		goUI.transform.ResetLocal();
		cameraForUI = goUI.AddComponent<Camera>();
		cameraForUI.cullingMask = 1 << LayerMask.NameToLayer("UI");
		cameraForUI.clearFlags = CameraClearFlags.Depth;
		cameraForUI.renderingPath = RenderingPath.Forward;
		cameraForUI.depthTextureMode = DepthTextureMode.None;
        cameraForUI.useOcclusionCulling = false;
		cameraForUI.allowHDR = false;
		cameraForUI.eventMask = 0;
		cameraForUI.gameObject.SetActive(false);
	}

	internal Camera cameraForUI;
	public Transform ParentTr;

	public Vector3 WorldToScreenPointScreen01(Vector3 p)
	{
		if (!unityCam)
		{
			return Vector3.zero;
		}
		Vector3 screen = unityCam.WorldToScreenPoint(p);
		screen.x = screen.x / unityCam.pixelWidth;
		screen.y = screen.y / unityCam.pixelHeight;
		return screen;
	}
    public Camera unityCam;

	public void CheckUnityCamState()
	{
		bool newCamState = !Ads.nowVisible;
		if (unityCam.enabled != newCamState)
		{
			unityCam.enabled = newCamState;
			if (newCamState)
			{
				GameUI.me.UpResolution();
			}
		}
	}

	public static void FixedUpdate()
	{
		InputControl first = InputControl.GetFirstUser();
		if (!first)
		{
			return;
		}

		PlayerControl player = first.currentPlayer;
		if (player)
		{
			player.UpUserCamera();
		}
		else if (first.netInput && first.netInput.netControl)
		{
			Vector3 netPos = first.netInput.netControl.getPosForMiniMap;
			me.currentForPlayer.transform.position = netPos;
		}
	}

	public static Cam me;
	public CamCurrent currentForPlayer;

	public void SetPosRotFovY(Vector3 setPos, Quaternion setRot, float setFovY = -1)
	{
		last_set_tr.tr.pos = setPos;
		last_set_tr.tr.rot = setRot;
		if (setFovY > 0)
		{
			last_set_tr.fov_y = setFovY;
		}
		ApplyToRealCam();
	}

    internal Vector2 jolt_random = Vector2.zero;

    public CamPlayerLimits camPlayerLimits;
    public bool isNeedUpSlots_editorTests;
    public float turnRoll;
    public static bool ignoreTurn;
}
