/*
 * Controls one car lamp: its halo mesh, its Light component, and a _Data colour in the damage
 * mesh's property block. State changes (On, OnLow, Def, Dead) set a target brightness. FixedUpdate
 * fades toward that target and switches the lamp's objects and script off once it has faded out.
 * The lamp registers as a damage point on its car, so a strong, close hit or SetKilled puts it in
 * the Dead state.
 */
using UnityEngine;

public class CarLight : FixIt, CarDamage.IPoint
{
	public enum State
	{
		Unknown,
		Def,
		On,
		OnLow,
		Dead
	}

	public CarControl car;

	public bool IsBack;

	public Color UseColor = Color.white;

	private static int dataID = Shader.PropertyToID("_Data");

	private Color curColor = Color.black;

	public State curState;

	private MeshRenderer oreol;

	private Light useLight;

	private float needAlpha;

	private float curAlpha;

	private float useRange;

	private float lightDefRange;

	public CarDamageMesh damageMesh;

	private void Awake()
	{
		// Disabled in batch mode or with no car assigned, so none of the registration below
		// happens.
		if (NetManagerTools.isCommandLineArgBatchmode() || !car)
		{
			base.enabled = false;
			return;
		}
		car.damage.points.Add(this);
		UseColor = (IsBack ? Color.red : Color.white);
		SetMatsColor(curColor);
		if (base.transform.childCount > 0)
		{
			oreol = base.transform.GetChild(0).GetComponent<MeshRenderer>();
		}
		if (oreol != null)
		{
			oreol.material.color = Color.black;
		}
		// The light's starting range is saved so that SetUserInCar can scale from it.
		useLight = GetComponentInChildren<Light>(includeInactive: true);
		if (useLight)
		{
			useRange = (lightDefRange = useLight.range);
			useLight.color = UseColor;
		}
		// Starts switched off. FixedUpdate does not run until SetNeedAlpha enables the script.
		Enabled(setEnabled: false);
	}

	private void SetMatsColor(Color setColor)
	{
		if (damageMesh)
		{
			MaterialPropertyBlock block = damageMesh.GetBlock();
			if (block != null)
			{
				block.SetColor(dataID, setColor);
				damageMesh.BlockUpdated();
			}
		}
	}

	public void CheckOnEnabled()
	{
	}

	private void FixedUpdate()
	{
		// Steps are +0.25 up and −0.15 down, and stepping stops within 0.1 of the target. For
		// example, fading from 1 toward 0 ends near 0.1, and then the lamp is switched off.
		if (Mathf.Abs(curAlpha - needAlpha) > 0.1f)
		{
			curAlpha += ((needAlpha > curAlpha) ? 0.25f : (-0.15f));
			curAlpha = Mathf.Clamp(curAlpha, 0f, 1f);
			UseColor.a = curAlpha;
			if (oreol != null)
			{
				oreol.material.color = UseColor;
			}
			// Only the red channel is written here, so the green set for Dead stays on the
			// material.
			curColor.r = curAlpha;
			SetMatsColor(curColor);
			if (useLight)
			{
				useLight.range = useRange * curAlpha;
			}
		}
		else if (needAlpha <= Mathf.Epsilon)
		{
			Enabled(setEnabled: false);
		}
	}

	private void Enabled(bool setEnabled)
	{
		if (NetManagerTools.isCommandLineArgBatchmode())
		{
			setEnabled = false;
		}
		if (oreol)
		{
			oreol.gameObject.SetActive(setEnabled);
		}
		if (useLight)
		{
			useLight.gameObject.SetActive(setEnabled);
		}
		base.enabled = setEnabled;
	}

	internal void SetUserInCar(bool isInputFromUser)
	{
		// Front lamps get double range while the user drives; back lamps keep their default range.
		useRange = lightDefRange * ((!IsBack & isInputFromUser) ? 2f : 1f);
		curAlpha -= 0.005f;
	}

	internal void SetNeedAlpha(float set)
	{
		if (Mathf.Abs(set - needAlpha) > Mathf.Epsilon)
		{
			needAlpha = set;
			Enabled(setEnabled: true);
			// Applies one fade step immediately instead of waiting for the next physics tick.
			FixedUpdate();
		}
	}

	internal void UpEnabled(bool isEnableBack, bool isEnableFront)
	{
		// Dead lamps and cars too far away to be seen ignore on/off requests.
		if (curState == State.Dead || car.Dist2CamType == Control.DistType2Cam.Far_Unvisible)
		{
			return;
		}
		if (IsBack)
		{
			SetEnable(isEnableBack);
		}
		else
		{
			SetEnable(isEnableFront);
		}
	}

	internal void SetState(State set)
	{
		if (curState != set)
		{
			curState = set;
			float num = 0f;
			if (curState != State.Unknown && curState != State.Def)
			{
				// On and OnLow both target full brightness. Def, Unknown and Dead target 0, and
				// Dead also tints the material green.
				if (curState == State.On || curState == State.OnLow)
				{
					num = 1f;
				}
				else if (curState == State.Dead)
				{
					curColor = Color.green;
					SetMatsColor(curColor);
				}
			}
			SetNeedAlpha(num);
		}
	}

	internal void SetEnable(bool set)
	{
		if (curState != State.Dead && !car.isDead)
		{
			SetState((!set) ? State.Def : State.On);
		}
	}

	internal void SetEnableLow(bool set)
	{
		if (curState != State.Dead && !car.isDead)
		{
			SetState((!set) ? State.Def : State.OnLow);
		}
	}

	public void Damage(Vector3 wPos, Vector3 local_pos, Vector3 dir, float value, CarDamageMeshs.CarDamageType type)
	{
		if (curState != State.Dead && oreol != null)
		{
			Vector3 position = oreol.transform.position;
			float num = hVec3.FastLen(ref wPos, ref position);
			float num2 = 1f;
			// Only hits within 1 of the halo count, and the value is divided by that distance.
			// Example: 1000 at 0.4 gives 2500, which is above 2000, so the lamp dies. Lamps
			// without a halo ignore Damage.
			if (num < num2)
			{
				num = value / num;
				if (num > 2000f)
				{
					SetState(State.Dead);
				}
			}
		}
	}

	public void Deform(Vector3 local_pos, float value, Vector3 point_to_dir, Vector3 coll_dir)
	{
	}

	public void SetKilled()
	{
		SetState(State.Dead);
	}

	internal override void Fix(bool isNowAppear)
	{
		// Resets the lamp to black and the Def state, which also clears the Dead tint.
		curColor = Color.black;
		SetMatsColor(curColor);
		SetState(State.Def);
	}
}
