/*
 * Drives a character's ranged and melee attacks by writing the camera direction and the fire
 * button into its InputControl. GivePlayerWeapon selects or creates the weapon and rolls a random
 * shooting range and burst timing for its weapon family. AttackTarget, called every frame, aims at
 * the target and hands over to Shoot, which fires in bursts of 1/_fireRate seconds separated by
 * pauses of _fireWait seconds. GetOutTargetFromCar separately sends the character to the target's
 * car door through the player's enter-to logic. The player is cached from the core's input at
 * construction, so that input must already be set.
 */
using UnityEngine;

[System.Serializable]
public class AI_Attack_System
{
    public float ClosestMovementDistance; //distance to movement close to target
    public Weapone.Type CurrWeapon { get; private set; } // weapon which is cirrently on ai

    private PlayerControl _player;
    private Vector3 _localPoint;
    private Vector3 _nearPointVector;
    private AI_Core _aiCore;
    private float _lastTimeIdle = 0f;

    [SerializeField] private float _fireRate;
    public float fireTime;
    [SerializeField] private float _fireWait;

    public float distToShoot = 20f; //distance to target when ai can shoot
    public float offset = 0.2f; // shooting offset
    private float _lastTimeFire = 2f;

    public AI_Attack_System(AI_Core core)
    {
        _aiCore = core;
        // With the default range of 20 the closest movement distance is 10. Until GivePlayerWeapon
        // runs, the fire rate stays at float.MaxValue, so 1/_fireRate is about zero and Shoot
        // never presses fire.
        ClosestMovementDistance = distToShoot / 2;
        _player = _aiCore.Input.currentPlayer;
        fireTime = float.MaxValue;
        _fireRate = float.MaxValue;
    }

    /// <summary>
    /// Некоторые события могут заставить агента сесть в машину, общая функция конкретно для высаживания игрока из машины
    /// когда вызывается эта функция, агент приближается к двери, и выходит из машины
    /// </summary>
    public void GetOutTargetFromCar(bool isNeedToSit)
    {
        var moveSys = _aiCore.GetMovementSystem();

        if (moveSys == null) return;

        CarControl car = null;
        // Only a target that sits inside a car can be pulled out; otherwise the method does
        // nothing.
        if(_aiCore.AiTarget.HasControl)
            car = _aiCore.AiTarget.m_control as CarControl;

        if (car == null) return;
        
        //начинаем планировать путь к двери. Путь планируется по navmesh
        _player.enterTo.SetUpAgent(moveSys.NavMeshObject);

        StopShooting();

        foreach (var sit in car.sitdowns)
        {
            // The whole loop stops if the target no longer has a player control.
            if (!_aiCore.AiTarget.GetPlayerControl) return;

            if (sit.who_sit_here == _aiCore.AiTarget.GetPlayerControl)
            {
                // The matching seat is the one the target occupies; its seat id tells the door
                // approach which door to walk to.
                _player.enterTo.InitSitDataForControl(new Control.SetParentData { control = car, sitID = sit.sitID });

                //если не надо садиться в машину, то ставим флаг
                _player.enterTo.stopEnterCar_WhenWeDropOut_WhoSitHere = !isNeedToSit;

                //ускоряемся
                _player.enterTo.moveSpeedToDoor = 18f;
                _player.enterTo.enter_to_control = car;

                break;
            }
        }
    }

    /// <summary>
    /// put weapon in player hands
    /// </summary>
    /// <param name="type"> weapon type </param>
    /// <param name="bulletsCount"> how much bullets for weapon </param>
    public void GivePlayerWeapon(Weapone.Type type, int bulletsCount = 1000)
    {
        if(_player.selectWeapone.type != type)
        {
            var isFind = false;

            for (int weaponeIndex = 0; weaponeIndex < _player.weapones.Count; weaponeIndex++) //first find weapone in player weapones
            {
                if (_player.weapones[weaponeIndex].type == type)
                {
                    _player.SetSelectWeapone(_player.weapones[weaponeIndex]);

                    CurrWeapon = type;
                    isFind = true;
                    break;
                }
            }

            // A weapon missing from the inventory is created with the given bullet count and
            // selected.
            if (!isFind) // if not find weapon - generate new
            {
                _player.SetSelectWeapone(_player.TakeGun(type, bulletsCount));
            }

            // Bare hands are selected again explicitly after the branches above.
            if (type == Weapone.Type.Player_Hand) // if player want use hands - delete actual weapon
            {
                _player.SetSelectWeapone(Weapone.Type.Player_Hand, false);
                CurrWeapon = type;
            }
        }
        
        //set attack parameters by your weapon
        switch (type)
        {
            // Each weapon family rolls its own shooting range, burst rate and pause. For example,
            // an AK47 roll of distToShoot 22 gives a ClosestMovementDistance of 11 below.
            case Weapone.Type.Player_Ak47:
            case Weapone.Type.Player_M4A1:
            case Weapone.Type.Player_Famas:
                
                distToShoot = mRandom.Range(20f, 25f);
                fireTime = mRandom.Range(2f, 7f);

                _fireRate = mRandom.Range(0.4f, 0.6f);
                _fireWait = mRandom.Range(0.5f, 1.5f);

                break;
            case Weapone.Type.Player_Uzi:
            case Weapone.Type.Player_MP5:
            case Weapone.Type.Player_Bison:

                distToShoot = mRandom.Range(17f, 22f);
                fireTime = mRandom.Range(2f, 5f);

                _fireRate = mRandom.Range(0.6f, 0.8f);
                _fireWait = mRandom.Range(0.5f, 1.5f);

                break;
            case Weapone.Type.Player_Pistol:
            case Weapone.Type.Player_Deagle:
            case Weapone.Type.Player_Usp:

                distToShoot = mRandom.Range(12f, 17f);
                fireTime = mRandom.Range(2f, 5f);

                _fireRate = mRandom.Range(0.6f, 1.2f);
                _fireWait = mRandom.Range(0.5f, 1.5f);

                break;
            case Weapone.Type.Player_Hand:

                distToShoot = 1.5f;
                fireTime = 5f;
                _fireRate = mRandom.Range(1f, 1.5f);
                _fireWait = mRandom.Range(2f, 3f);

                break;
            default:
                Debug.LogError("Can't define weapon for attacking system. There are default params for shooting");

                distToShoot = 1.5f;
                fireTime = 1f;
                _fireRate = 1.5f;
                _fireWait = 2f;

                break;
        }

        // The character closes in to half of its shooting range.
        ClosestMovementDistance = this.distToShoot / 2;
    }

    public void AttackTarget()
    {
        var dir = GetDit2AimPoint();

        var nextAngle = Quaternion.LookRotation(dir.normalized);

        // The camera turns toward the aim point on every call, even when there is no weapon or the
        // character is jumping.
        _player.SetCamDir(nextAngle);

        if (!_player.selectWeapone) return;//no weapon

        //if jumping we can't shoot
        if (_player.player_Jump.isJumping) return;

        Shoot();
    }

    private Vector3 GetDit2AimPoint()
    {
        // Aiming starts 1.5 above the body position and ends at the target's aim position.
        var myPos = _aiCore.BodyPos + new Vector3(0, 1.5f, 0);

        // The vertical offset is normally 0.2. When the police manager asks for offset shooting it
        // becomes 0.2 - 2 = -1.8, which pulls the shot down.
        var off = PoliceManager.me.needOffsetShooting ? offset - 2 : offset;

        return _aiCore.AiTarget.AimPosition - myPos + Vector3.up * off;
    }

    private void Shoot()
    {
        if (!_player.selectWeapone || _aiCore.Dist2Target > distToShoot) return; //no weapon or no in max dist

        // Fire is pressed only while the character stands nearly still, with horizontal speed
        // under 0.15; otherwise fire is released.
        if (nHelp.xz(_player.body_linear).magnitude < 0.15f) //if player not moving
        {
            // Burst timing example: with _fireRate 0.5, fire is held while _lastTimeFire adds up
            // to 2 seconds. The else branch then releases fire for _fireWait seconds and resets
            // _lastTimeFire to 0, starting the next burst. Because _lastTimeFire starts at 2, the
            // first burst begins at once when 1/_fireRate is above 2; otherwise it begins after
            // one reset.
            if (_lastTimeFire < 1f / _fireRate)
            {
                var weapHand = _player.selectWeapone as PlayerWeaponeHand;
                if (weapHand)
                {
                    // A police character more than 2 away from its target lets the police
                    // component update its weapon.
                    if (_aiCore.Input.ai.isPolice && _aiCore.AiTarget.GetDistToTarget(_player.body_pos) > 2)
                    {
                        var pol = _aiCore.Input.ai.GetAIPolice();

                        if (pol)
                        {
                            pol.UpdateWeapon();
                        }
                    }

                    weapHand.SetTarget(_aiCore.AiTarget.GetPlayerControl);

                    // The camera yaw eases 30% of the way toward the target direction on each call
                    // instead of snapping to it.
                    var destCamDir = nNode.FromAngleAxis(nVec2.GetAngeInRadiansXZ(_aiCore.Dir2Target), Vector3.up);
                    _player.SetCamDir(Quaternion.Slerp(_player.cur_cam_dir, destCamDir, 0.3f));
                }

                _aiCore.Input.buts.SetValExternal(InputBut.But.Human_Fire, 1);

                // With hands, fire is pressed and released in the same call, giving single presses
                // rather than a held trigger.
                if (weapHand)
                {
                    _aiCore.Input.buts.SetValExternal(InputBut.But.Human_Fire, 0);
                }

                _lastTimeFire += Time.deltaTime;
                // Every firing frame re-arms the pause, so the full _fireWait always follows the
                // last frame of a burst.
                _lastTimeIdle = _fireWait;
            }
            else
            {
                if (_lastTimeIdle > 0f)
                {
                    _aiCore.Input.buts.SetValExternal(InputBut.But.Human_Fire, 0);

                    _lastTimeIdle -= Time.deltaTime;
                    return;
                }

                _lastTimeFire = 0f;
            }
        }
        else
        {
            _aiCore.Input.buts.SetValExternal(InputBut.But.Human_Fire, 0);
        }

    }

    public void StopShooting()
    {
        _aiCore.Input.buts.SetValExternal(InputBut.But.Human_Fire, 0);
    }
}
