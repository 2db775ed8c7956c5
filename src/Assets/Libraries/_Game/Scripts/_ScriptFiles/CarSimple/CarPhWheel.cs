/*
 * Simulates one raycast wheel of a CarPh body and feeds its suspension and tire forces back into
 * the rigidbody. Each step needs DoPhysicsRayCast first, which rebuilds the wheel's world pose and
 * either raycasts the ground or keeps the cached contact. Calculate then turns that contact into
 * suspension force, tire friction from how far the contact point drifted from a ground anchor, and
 * a body-space force. ApplyImpulses adds that force at the contact point. resultPosForView and
 * GetFinalRotForView carry the result to the visible wheel.
 */
using System;
using System.Linq;
using UnityEngine;
public class CarPhWheel : MonoBehaviour
{
    CarPh car_ph;
    public ParamWheel wheelParams;

	public float Radius_cm = 32;

	public float Width_cm = 29;

	// cache info
	internal ContactInfo contactInfo = new ContactInfo();
	// info
	bool is_enable = true;
	public bool is_leading = false;
	public bool is_steering = false;

	Vector3 lastRayCastPos;
	Plane planeContact = new Plane();
	private float m_suspensionLengthLast = 0;

	internal bool IsLeft = false;
	internal bool IsBack = false;

	internal Vector3 create_pos;
	Quaternion create_rot;

	float rotate = 0;

	Vector3 pos_WS;

	internal Vector3 resultPosForView;
	Quaternion word_rotation;
	Quaternion local_rotation;
	Quaternion vcs_plus_stering = Quaternion.identity;

	Vector3 mPosWithOffsetWs;
	Vector3 mSuspensionDir;
	internal Vector3 mContactNormalWs;
	internal Vector3 mContactPointWs;
	float m_suspensionLength;
	float m_SuspensionDenominator;
	internal float m_SuspensionForce;

	Vector3 m_DirX;
	Vector3 m_DirY;

	float rot_speed;
	internal float m_frictionSlip;

	Vector3 m_RayCastXOffsetWS;
	float mass_engine_on_wheel;

	Vector3 mContactPointWs_last;
	Vector3 tire_friction;
	Vector3 last_offset;
	float friction_curve;
	internal float velocity_squared;
	bool wasMovedNeedResetForces;

	// результаты вычислений, которые надо обязательно сохранить
	bool isNeedApplyImpulce = false;



	Vector3 result_impulce;
	Vector3 force_local_point;


	/// <summary>
	/// Counts steps that reused the cached contact; once it passes a distance-dependent limit, a
	/// new raycast is forced.
	/// </summary>
	int skip_ray_cast_count = 0;


	internal void Init(CarPh setCar)
    {
		if(wheelParams == null)
        {
			// Without its own ParamWheel, the wheel uses the car object's ParamWheel, adding one
			// if absent.
			wheelParams = setCar.gameObject.GetOrAddComponent<ParamWheel>();
        }
		car_ph = setCar;
		create_pos = transform.localPosition;
		create_rot = transform.localRotation;
		resultPosForView = create_pos;
		// Side and axle come from the mount position: negative local x means left, and negative z
		// means rear.
		IsLeft = create_pos.x < -0;
		IsBack = create_pos.z < -0;
		float new_add_size_mm = 0.0f;

		// Sizes are divided by 100, so these _mm fields hold metres: Radius_cm 32 gives 0.32.
		// Suspension is floored at 0.001, which keeps the division in UpdateSuspension finite.
		suspension_mm = (Math.Max(wheelParams.susp_cm / 100, 0.001f));
		width_mm = this.Width_cm / 100;

		radius_mm = this.Radius_cm / 100;

		radius_with_tire_mm = (Math.Max(Math.Abs(new_add_size_mm + radius_mm), 0.001f));
		UpViewRad();
	}

    internal void Reset()
    {
		resultPosForView = create_pos;
	}

	public void UpViewRad()
	{
		var sc = 0.03f;
		// The visual scale is 0.03 per centimetre: Width_cm 29 and Radius_cm 32 give (0.87, 0.96,
		// 0.96).
		transform.localScale = new Vector3(Width_cm * sc, Radius_cm * sc, Radius_cm * sc);
	}

	public void SetVisible(bool visible)
    {
		enabled = visible;
    }

    internal void ApplyImpulses(Control control)
    {
		if (isNeedApplyImpulce)
        {
			// The stored force and point are in body space, so they are placed with the given
			// control's pose rather than the car_ph pose used to compute them.
			car_ph.body.AddForceAtPosition(control.body_rot * result_impulce, control.body_pos + control.body_rot * force_local_point);
		}
	}

	private void CaclImpulce()
	{
		isNeedApplyImpulce = contactInfo.isInContact;
		if (isNeedApplyImpulce)
		{
			// With body_mass 1000, force_mass is 60000: the normal part is suspension force times
			// 30000, and the tire parts are friction times 60000.
			float force_mass = (car_ph.body_mass * (1) * 60);


			result_impulce = mContactNormalWs * m_SuspensionForce * (force_mass / 2);
			result_impulce.x += tire_friction.x * force_mass;
			result_impulce.z += tire_friction.z * force_mass;

			result_impulce = car_ph.body_rot_inv * result_impulce;
			force_local_point = car_ph.body_rot_inv * (mContactPointWs - car_ph.body_pos);
		}

		// Spin accumulates in turns, at most 0.113 turn per step either way, and restarts at zero
		// past 1000 turns or while in the menu.
		float rot = rot_speed;
		var maxVal = 0.113f;
		if (Mathf.Abs(rot) > maxVal)
			rot = rot_speed > 0 ? maxVal : -maxVal;
		rotate += rot;
		if (Mathf.Abs(rotate) > 1000 || car_ph.in_menu)
			rotate = 0;
	}

	internal void DrawDebug2()
    {
		// A green line means contact and red means none; the blue line runs along the wheel's
		// outer side axis.
		Debug.DrawLine(mPosWithOffsetWs, mContactPointWs,
			new Color(contactInfo.isInContact ? 0 : 1, contactInfo.isInContact ? 1 : 0, 0));
		Debug.DrawLine(mPosWithOffsetWs, mPosWithOffsetWs + ((word_rotation * new Vector3(IsLeft ? -1 : 1, 0, 0))),
			new Color(0, 0, 1));
	}

	internal void Calculate()
    {
		// The order matters: RayCast sets suspension length and force, friction scales with that
		// force, and CaclImpulce combines both into one force.
		RayCast();
		UpdateTireFriction();
		CaclImpulce();

		// This steering is read by the next DoPhysicsRayCast, so steering trails the body pose by
		// one step.
		vcs_plus_stering = Quaternion.Euler(0, -(car_ph.val_ang_vsc + car_ph.val_ang), 0);
	}

	internal void DoPhysicsRayCast(float dist_to_cam)
	{
		pos_WS = car_ph.body_pos + car_ph.body_rot * create_pos;
		word_rotation = car_ph.body_rot * create_rot;
		local_rotation = create_rot;
		if(is_steering)
        {
			word_rotation = word_rotation * vcs_plus_stering;
			local_rotation = local_rotation * vcs_plus_stering;
		}

		// offsetX is plus half the width on left wheels. The ray start lands on the tire edge
		// facing the car's centre in wheel space, one radius above the hub.
		float offsetX = width_mm / 2 * (IsLeft ? 1 : -1);

		float bias = radius_with_tire_mm;

		mPosWithOffsetWs = pos_WS + word_rotation * new Vector3(-offsetX, bias, 0);
		m_RayCastXOffsetWS = word_rotation * new Vector3(offsetX * 2, 0, 0);
		mSuspensionDir = word_rotation * hVec3.down;
		if (!is_enable)
		{
			contactInfo.Reset();
			return;
		}

		// Nearer cars refresh more often: under 6 units, a move of 0.5 or 30 skipped steps
		// triggers a raycast; under 15 units it takes 1 or 60; otherwise 1.5 or 80.
		float p_size = 1.5f;
		int skip_count = 80;
		if (dist_to_cam < 6)
        {
			p_size = 0.5f;
			skip_count = 30;
		}
		else if (dist_to_cam < 15)
        {
			p_size = 1f;
			skip_count = 60;
		}

		float dist = Vector3.Distance(lastRayCastPos, pos_WS);
		// A grounded wheel that moved less than 0.05 keeps its cached contact, and GetContactPoint
		// slides that contact along the stored plane.
		if (dist < 0.05f && contactInfo.isInContact)
		{
			skip_ray_cast_count += 1;
			return;
		}

		if (!contactInfo.isInContact || dist > p_size || skip_ray_cast_count>skip_count)
		{
			skip_ray_cast_count = 0;
			lastRayCastPos = pos_WS;
			// The ray spans twice radius plus suspension: radius 0.32 and suspension 0.2 give
			// 1.04.
			float ray_length = (radius_with_tire_mm + suspension_mm) * 2;
			Vector3 full_pos = mPosWithOffsetWs + m_RayCastXOffsetWS;
			if (hPhysics.RaycastWheel(ref full_pos, ref mSuspensionDir, ref hit, ray_length, car_ph.body))
			{
				contactInfo.SetHit(ref hit);
                mContactPointWs = (hit.point);
                mContactNormalWs = hit.normal;
                planeContact.SetNormalAndPosition(mContactNormalWs, mContactPointWs);
            }
            else
            {
				contactInfo.Reset();
				mContactPointWs = (pos_WS - word_rotation * new Vector3(0, ray_length, 0));
			}
		}
		else
        {
			skip_ray_cast_count += 1;
		}
    }

    private void GetContactPoint()
    {
        if (!contactInfo.isInContact)
        {
            return;
        }

        var ray = new Ray(mPosWithOffsetWs, mSuspensionDir);
        float d;
        // The cached plane is reused only while the wheel's up axis is within about 72 degrees of
        // the normal (dot above 0.3); the point then lies straight below mPosWithOffsetWs.
        if (planeContact.Raycast(ray, out d) &&
            Vector3.Dot(m_DirY, mContactNormalWs) > 0.3f)
        {
            mContactPointWs = mPosWithOffsetWs - (word_rotation * new Vector3(0, d, 0));
        }
        else
        {
            // Плоскость не пересекается, так что
            // будем использовать результат Raycast()
            mContactPointWs += m_RayCastXOffsetWS;
        }
    }


	public void RayCast()
	{
		float bias = radius_with_tire_mm;

		float length2 = bias;

        float offsetX = width_mm / 2 * (IsLeft ? 1 : -1);

        mPosWithOffsetWs = pos_WS + word_rotation * new Vector3(-offsetX, bias, 0);
		m_DirX = word_rotation * new Vector3(1, 0, 0);
        m_DirY = word_rotation * new Vector3(0, 1, 0);

        GetContactPoint();


        if (contactInfo.isInContact)
        {
            // The distance starts one radius above the hub, so subtracting two radii leaves the
            // travel: distance 0.9 with radius 0.32 gives 0.26. Anything beyond suspension_mm
            // means the wheel has left the ground.
            m_suspensionLength = Vector3.Distance(mPosWithOffsetWs, mContactPointWs) - bias - length2;
            if (m_suspensionLength > suspension_mm)
            {
                contactInfo.Reset();
            }
            else
            {
                m_SuspensionDenominator = 1.0f;

                // Noramlの向きによってサスペンションの圧縮率を弱める
                float normalValue = 1.0f - Mathf.Abs(Vector3.Dot(mContactNormalWs, m_DirX));
                float lr = 0;

                if (lr > 0.3f || (lr > 0.0f && normalValue < 0.25f))
                {
                    m_SuspensionDenominator *= normalValue;
                }
            }
        }

        if (!contactInfo.isInContact)
        {
            m_suspensionLength = suspension_mm;
        }

        // The hub drops by the travel in world space, and the view position drops by the same
        // amount along the mount's local y.
        pos_WS -= word_rotation * new Vector3(0, m_suspensionLength, 0);

        UpdateSuspension();

        Vector3 pos = create_pos;
        pos.y -= m_suspensionLength;
        resultPosForView = pos;

    }

    private void UpdateSuspension()
    {
        m_SuspensionForce = 0;

        if (contactInfo.isInContact)
        {
            float sforce = 0;
            // x0 is the compression ratio: a length of 0.05 out of 0.2 gives 0.75, and 1 means
            // fully compressed.
            float x0 = 1.0f - m_suspensionLength / suspension_mm;
            sforce = x0 * wheelParams.stiffness * m_SuspensionDenominator;

            float damper = 0;
            float diff = m_suspensionLength - m_suspensionLengthLast;
            m_suspensionLengthLast = m_suspensionLength;

            // Damping grows with compression and by another half near the bottom. Extension since
            // the last step lowers the force; compression raises it.
            damper = wheelParams.damper * (1 + x0 * 0.5f);
            if (x0 > 0.98f)
                damper *= 1.5f;
            sforce -= damper * 30 * diff;


            if (sforce < 0)
            {
                sforce = 0;
            }


            // Because the force was zeroed on entry, this caps it at 0.35. An sforce of 0.8 yields
            // 0.35 and turns on the damper sound, since 0.8 exceeds 0.7 within 100 units of the
            // camera; an sforce of 0.2 passes through.
            float allow_add = 0.35f;
            if (sforce > (m_SuspensionForce + allow_add))
            {
                m_SuspensionForce += allow_add;
                car_ph.car.sound.SetEnableDamperSound(sforce > (m_SuspensionForce + allow_add) && (car_ph.car.distToCam < 100));
            }
            else
                m_SuspensionForce = sforce;

            var velAt = car_ph.GetBodyVelocityAtPointW(mContactPointWs);

            // verticalSpeed is positive when the contact point moves down along body up. Above 3,
            // it replaces the force: a speed of 4 gives 4 * 0.12 = 0.48.
            float verticalSpeed = -Vector3.Dot(car_ph.body_rot * new Vector3(0, 1, 0), velAt);
            float verticalMomentum = verticalSpeed * car_ph.body_mass;

            var setVal = car_ph.body_mass * 3;
            if (verticalMomentum > setVal)
            {
                float set_x = 0.1f + Mathf.Abs(verticalSpeed) * 0.005f;
                m_SuspensionForce = verticalSpeed * set_x;
            }

            // A force of zero or less drops the contact, so this wheel applies no force this step.
            if (m_SuspensionForce <= 0)
            {
                m_SuspensionForce = 0;

                contactInfo.Reset();
            }
        }
    }

    /// <summary>
    /// Shrinks val toward zero by minVal when val is larger, otherwise returns 0: (0.05, 0.02)
    /// gives 0.03, and (0.01, 0.02) gives 0.
    /// </summary>
    float DontSlide(float val, float minVal)
    {
        if (Mathf.Abs(val) > Mathf.Abs(minVal))
            return val - minVal;
        return 0;
    }

    /// <summary>
    /// The anchor stays put while the wheel drifts inside a dead zone, so the drift keeps producing
    /// friction; only movement beyond the zone drags the anchor. The zone is dist_cm / 100 shrunk
    /// by slip, and x gets the smaller-to-larger friction ratio: x 0.02 and z 0.1 split it about
    /// 0.2 to 0.8.
    /// </summary>
    private Vector3 SavePosVithOffset(Vector3 localOffset, Vector3 frict, ref float onRotateWheel, Quaternion rot)
    {
        if (contactInfo.isInContact && car_ph.paramCar.antySlide.is_enabled)
        {
            float dist_cm = car_ph.paramCar.antySlide.dist_cm * 0.01f;
            dist_cm *= (1 - m_frictionSlip);

            frict.x = Mathf.Abs(frict.x) + 0.0001f;
            frict.z = Mathf.Abs(frict.z) + 0.0001f;

            var mulVal = frict.x > frict.z ? frict.z / frict.x : frict.x / frict.z;

            if (frict.x + frict.z < 0.1f)
                mulVal = 0.5f;

            var offsetX = mulVal * dist_cm * (localOffset.x < 0 ? -1 : 1);
            var offsetZ = (1 - mulVal) * dist_cm * (localOffset.z < 0 ? -1 : 1);

            localOffset.x = DontSlide(localOffset.x, offsetX);
            localOffset.z = DontSlide(localOffset.z, offsetZ);
            onRotateWheel = DontSlide(onRotateWheel, -offsetZ);

            var full_offset = rot * localOffset;
            mContactPointWs_last += full_offset;
        }
        else
        {
            mContactPointWs_last = mContactPointWs;
        }
        return localOffset;
    }

    float GetEngineForce(ref float breakValue)
    {
        // Only leading wheels push. The brake is spent first: a push of 0.5 against a brake of 0.2
        // gives 0.3, while 0.1 against 0.3 gives 0 and leaves 0.2.
        var toPush = is_leading ? (car_ph.val_up * 0.035f * 4 * car_ph.leadingWheelsMul) : 0;
        float abs = Mathf.Abs(toPush);
        float result = 0;
        if (abs > 0)
        {
            if (abs > breakValue)
            {
                float left_prc = 1 - (breakValue / abs);
                result = toPush * left_prc;
                breakValue = 0;
            }
            else
            {
                if (breakValue > abs)
                {
                    breakValue = breakValue * (1 - (abs / breakValue));
                }
            }
        }
        return result;
    }

    Vector3 CalculateFriction(Vector3 byFriction)
    {
        byFriction.y = 0;
        // Grip is 0.8 without surface data; otherwise the surface curve is sampled at the planar
        // friction length, and the result then scales with suspension load.
        float currentFriction = 0.8f;
        if (contactInfo.phMatData != null)
        {
            friction_curve = byFriction.magnitude;
            currentFriction = contactInfo.phMatData.wheel.Friction.Evaluate(friction_curve);
        }

        float forceFriction = m_SuspensionForce * wheelParams.friction * 0.5f;
        currentFriction *= forceFriction;
        currentFriction = FloatStep2(currentFriction, currentFriction, 0.01f, 0.05f);

        // The planar vector is clamped to the grip length, and slip records the cut: (0.3, 0.4)
        // with grip 0.25 becomes (0.15, 0.2) with slip 0.5.
        float maxFrint = currentFriction * currentFriction;
        velocity_squared = Mathf.Abs(byFriction.x * byFriction.x) + Mathf.Abs(byFriction.z * byFriction.z);
        if (velocity_squared > maxFrint)
        {
            float k = currentFriction / Mathf.Sqrt(velocity_squared);
            byFriction.x *= k;
            byFriction.z *= k;
            m_frictionSlip = 1 - k;
        }
        else
        {
            m_frictionSlip = 0;
        }

        return byFriction;
    }

    float GetGroundForce(ref float breakValue, Vector3 friction, ref float onRotateWheel)
    {
        var sumVal = CalculateFriction(friction).z;
        float abs = Mathf.Abs(sumVal);
        if (abs > 0)
        {
            float result = 0;
            // With ABS on and no handbrake, a brake stronger than grip is cut to a fifth of grip,
            // so the brake falls below grip and the wheel keeps rolling.
            if (breakValue > abs && car_ph.use_break_abs && car_ph.user_input.v_hadbreak < 0.01f)
            {
                breakValue = abs * 0.2f;
            }
            // A brake below grip is used up, and the wheel rolls with the ground. A stronger brake
            // holds at grip and passes the rest to the engine. Equal values give 0.
            if (breakValue < abs)
            {
                result = breakValue;
                breakValue = 0;
                onRotateWheel = sumVal;
            }
            else
            {
                if (breakValue > abs)
                {
                    result = abs;
                    breakValue = Mathf.Max(breakValue - abs, 0);
                }
            }
            // Raw longitudinal friction is scaled by the share the brake holds: grip 0.4, raw 0.6
            // and brake 0.1 give 0.15.
            float prc = Mathf.Abs(result) / Mathf.Abs(sumVal);
            return friction.z * prc;
        }
        return 0;
    }

    /// <summary>
    /// Adds 0.75 of the change since last step and stores the current value: 1.0 after 0.6 gives
    /// 1.3.
    /// </summary>
    float DamperFriction(float cur, ref float last)
    {
        var dif = cur - last;
        last = cur;
        var damper = 0.75f;
        return cur + damper * dif;
    }

    private void UpdateTireFriction()
    {
        float circle_mm = radius_with_tire_mm * 2 * Mathf.PI;

        // After a move is flagged, the anchor jumps to the contact point, so the old gap produces
        // no force.
        if (wasMovedNeedResetForces)
        {
            wasMovedNeedResetForces = false;
            mContactPointWs_last = mContactPointWs;
        }

        Vector3 full_speed = mContactPointWs - mContactPointWs_last;
        Vector3 moveVectorLocal;
        moveVectorLocal = Quaternion.Inverse(word_rotation) * full_speed;

        Vector3 friction = -moveVectorLocal;

        // The brake budget is 0.001, plus 0.1 on rear wheels under the handbrake, plus half of
        // val_break.
        bool isBack = IsBack && car_ph.user_input.v_hadbreak > (0);
        float valBreak = 0.001f + 0.1f * (isBack ? 1 : 0);
        valBreak += car_ph.val_break * 0.5f;
        float rotWheel = 0;
        float groundFroceResult = GetGroundForce(ref valBreak, friction, ref rotWheel);
        float engineForce = GetEngineForce(ref valBreak);
        friction.z = groundFroceResult + engineForce;

        friction = CalculateFriction(friction);

        moveVectorLocal = SavePosVithOffset(moveVectorLocal, friction, ref rotWheel, word_rotation);
        // Spin per step in turns is net drive over circumference: 0.2 over 2.01 (radius 0.32) is
        // about 0.1.
        rot_speed = (engineForce - rotWheel) / circle_mm;
        friction.x = DamperFriction(friction.x, ref last_offset.x);
        friction.z = DamperFriction(friction.z, ref last_offset.z);

        if (!contactInfo.isInContact)
        {
            friction = new Vector3(0, 0, 0);
        }
        tire_friction = word_rotation * friction;
    }

	void CalcTwoSuspesion(float allSize, float curSize, float force1, float length1, float force2, float length2, ref float ret1, ref float ret2)
	{
		var curPrc = 1 - curSize / allSize;
		force1 = force1 / length1;
		force2 = force2 / length2;

		var fSumm = force1 + force2;
		ret1 = length1 - allSize * curPrc * (force2 / fSumm);
		ret2 = length2 - allSize * curPrc * (force1 / fSumm);

		if (ret1 < 0)
			ret1 = 0;
		if (ret2 < 0)
			ret2 = 0;

		if (ret1 > curSize)
			ret1 = curSize;
		if (ret2 > curSize)
			ret2 = curSize;
	}

	/// <summary>
	/// Moves val_from toward val_to by step plus mul_dist times the gap, never past it: 0 toward 1
	/// with 0.01 and 0.05 gives 0.06.
	/// </summary>
	public static float FloatStep2(float val_from, float val_to, float step, float mul_dist)
	{
		if (mul_dist > 0)
		{
			step += Mathf.Abs(val_from - val_to) * mul_dist;
		}
		if (val_to > val_from)
		{
			return val_from + Mathf.Min(val_to - val_from, step);
		}
		else if (val_from > val_to)
		{
			return val_from - Mathf.Min(val_from - val_to, step);
		}
		else
			return val_to;

	}

	UnityEngine.RaycastHit hit;

	internal Quaternion GetFinalRotForView()
    {
		// rotate counts turns, so 0.25 gives 90 degrees about x after the mount and steering
		// rotation.
		return local_rotation * Quaternion.Euler(rotate * Mathf.PI * 2f * Mathf.Rad2Deg, 0, 0);
	}

	public void WasMovedResetForces()
    {
		wasMovedNeedResetForces = true;
    }

	public void ResetCacheData()
    {
		// A far-away last position makes the next DoPhysicsRayCast exceed its threshold and
		// raycast again.
		lastRayCastPos = new Vector3(0, -99999, 0);
	}

	internal float radius_mm;
	internal float radius_with_tire_mm;
	internal float width_mm;
	internal float suspension_mm;
}
