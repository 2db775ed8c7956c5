/*
 * Drives an ordinary traffic car each frame by turning the steering target and pedal values from
 * CalcMoveToAndSpeed into button values on the InputControl. While the driver is alive, the car
 * follows the computed point, honks now and then when braking hard, and in crazy mode holds heavy
 * gas after a short random delay. Once the driver is dead, the car rolls on with a random steer
 * and sometimes a stuck accelerator. Attacks that do not come from cars are handled once per
 * incident: a close, head-on attacker makes the driver stop, flee on foot or get out and fight,
 * and any other attack makes the car crazy.
 */
using UnityEngine;

class AI_Car_Traffic : AI_Core
{
    internal AI_TrassaBlocks blocks;
    internal float up_time;
    public bool isCrazy;
    bool needGoOut;
    bool wasAlive;
    float gaz_pol, dead_left, whenDead_MaxTimePressGaz;
    private string _textToDebug;
    bool _wasAttacked;

    public override string TextToDebug
    {
        get
        {
            if (IsDead) return null;

            if (isCrazy)
            {
                _textToDebug = "Crazy";
            }

            return _textToDebug;
        }
    }

    InputControl input;
    CalcMoveToAndSpeed calc_move_to;

    private void Awake()
    {
        input = GetComponent<InputControl>();
        // Each traffic car gets a random aggression between 0 and 0.6 on its AI component.
        input.ai.angry_level = Random.Range(0f, 0.6f);
        calc_move_to = gameObject.AddComponent<CalcMoveToAndSpeed>();

        _textToDebug = "IamCarTraffic";
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        Destroy(calc_move_to);
        calc_move_to = null;
        input = null;
    }

    void SetDrivingParams(float gaz, float tormoz, float handBrake)
    {
        input.buts.SetValExternal(InputBut.But.Car_Gaz, gaz);
        input.buts.SetValExternal(InputBut.But.Car_Tormoz, tormoz);
        input.buts.SetValExternal(InputBut.But.Car_HandBreak, handBrake);
    }

    float _lastTimePanicDelay;
    float _randomPanicDelay = mRandom.Range(0.2f, 0.5f);
    public override void _Update()
    {
        if (enabled == false) return;

        base._Update();
        if (needGoOut || _wasAttacked) return;

        nTime.Watch prf = nTime.CurProfiler;
        // Track blocks are fetched lazily from the car traffic spawner, falling back to the police
        // car spawner; they stay null while neither spawner exists.
        if (blocks == null)
        {
            TrafficSpawner spawn = TrafficSpawner.GetByType(ControlArray.Type.Car);
            if (spawn == null)
            {
                spawn = TrafficSpawner.GetByType(ControlArray.Type.PoliceCar);
            }

            if (spawn != null) blocks = spawn.blocks;
        }

        calc_move_to.UpdateIt();

        float moveToDegreeTolerance = Mathf.Deg2Rad * 10f;
        if(input == null || input.current == null)
        {
           return;
        }

        if (input.current.isAlive)
        {
            // The target point is placed at height 0 and shifted by the global-to-local offset; 10
            // degrees is the allowed aiming tolerance.
            input.buts.SetMoveToPoint(true, nHelp.xYz(calc_move_to.move_to_global, 0) + OffsetManager.globalToLocalAdd, moveToDegreeTolerance);

            input.buts.SetValExternal(InputBut.But.Car_Left, 0f);

            SetDrivingParams(calc_move_to.up, calc_move_to.val_break, calc_move_to.hand_break);

            wasAlive = true;

            //panic code
            if(isCrazy)
            {
                // Crazy driving first waits a random 0.2–0.5 seconds. Until then the method
                // returns here, skipping the horn and the fake speed reset.
                _lastTimePanicDelay += Time.deltaTime;

                if (_lastTimePanicDelay < _randomPanicDelay) return;

                SetDrivingParams(0.9f, 0f, 0f);
            }

            if (calc_move_to.val_break > 0.5f) //если тормозим, то врубаем клаксон
            {
                CarHorEnable();
            }
            else
            {
                input.buts.SetValExternal(InputBut.But.Car_Horn, 0);
            }
        }
        else
        {
            if (wasAlive)
            {
                wasAlive = false;
                // On the first dead frame, the gas is held with 20% chance, the wheel turns to a
                // random value between -1 and 1, and a gas time limit of 2000–6000 in nTime units
                // is rolled.
                gaz_pol = mRandom.Range01() > 0.8f ? 1f : 0f;
                dead_left = mRandom.Range(-1f, 1f);
                whenDead_MaxTimePressGaz = mRandom.Range(2000, 6000);
            }

            // Once that much game time has passed since the driver's life reached zero, the gas is
            // released and the limit is cleared so this runs once.
            if (whenDead_MaxTimePressGaz > Mathf.Epsilon && nTime.GameThisFrame - input.current.timeLiveZero > whenDead_MaxTimePressGaz)
            {
                whenDead_MaxTimePressGaz = 0f;

                gaz_pol = 0f;
            }

            input.buts.SetMoveToPoint(false, new Vector3(), 0f);
            input.buts.SetValExternal(InputBut.But.Car_Left, dead_left);

            SetDrivingParams(gaz_pol, 0f, 0f);
        }

        var carControl = input.currentOrParent as CarControl;
        if (carControl)
        {
            carControl.add_fake_speed = 0f;
        }

        up_time = prf.Ms;
    }

    internal void CurrentChanged()
    {
        if (input == null || input.isUser()) //вышли из своей машины (input: null while Awake has not run, on an object switched off)
        {
            return;
        }

        // If the character is no longer in a car, a living, enabled pedestrian switches to human
        // traffic, which destroys this component; anything else drops all behaviours.
        Control my = input.currentOrParent;
        if (!(my as CarControl))
        {
            if (my as PlayerControl && my.enabled)
            {
                input.ai.InitAiHumanTraffic();
            }
            else
            {
                input.ai.DeInitAll();
            }
        }
    }

    void CarHorEnable()
    {
        // Honks on roughly 1.5% of the calls.
        if (mRandom.Range01() > 0.985f)
        {
            input.buts.SetValExternal(InputBut.But.Car_Horn, calc_move_to.hand_break);
        }
    }

    public override void LiveChanged(bool nowDead, WhoKill who)
    {
        //если нас задела машина, то не реагируем
        if (who.control && who.control as CarControl) return;

        //если мы уже сумасшедшие, то не реагируем
        if (isCrazy) return;

        if (nowDead) IsDead = true;

        // Only a hit from the user while there are no wanted stars yet is reported to the police
        // manager.
        if (PoliceManager.me.Stars < 1 && who.control && who.control.isInputFromUserOrCarHandleByUser())
        {
            PoliceManager.me.TrafficAttacked(BodyPos);
        }

        if (who.input == null) return;


        // _wasAttacked blocks re-entry until an outcome clears it, and it stays set during the
        // wait coroutine.
        if (_wasAttacked) return;//attacked corutine already start
        _wasAttacked = true;
        
        HandleCarAttacked(who);
    }

    private void HandleCarAttacked(WhoKill who)
    {
        if (IsDead)
        {
            return;
        }

        var dist = (who.input.current.body_pos - BodyPos).magnitude;
        Vector3 its_dir = who.input.currentOrParent.body_dir;
        Vector3 my_dir = input.currentOrParent.body_dir;

        // Reacts only to an attacker within 15 units whose heading is nearly opposite, with a dot
        // product under -0.8, which is roughly 143 degrees or more apart.
        if (Vector3.Dot(its_dir, my_dir) < -0.8f && dist < 15f)
        {
            int angry = mRandom.Range(0, 20); //это рандом рассчитывает резкость агента

            //75% шанс того, что он испугается и остановится
            if (angry < 15)
            {
                _textToDebug = "IamAfraid"; 
                StartCoroutine(WaitForMakeDecision(who, 2.5f));
            }
            else
            //20% шанс того, что он выйдет и запаникует
            if (angry < 19)
            {
                
                // The stored attacker is used by InitAiHumanTraffic, which starts the panic once
                // the driver is on foot.
                input.ai.NeedSpawnPanicHuman(who.control);

                needGoOut = true;

                input.currentPlayer.ExitFromParent();
                _wasAttacked = false;
            }
            else
            //5% шанс того, что он выйдет и нападет
            {
                needGoOut = true;

                input.currentPlayer.ExitFromParent();

                // _wasAttacked is left set in this branch, so further hits are ignored while the
                // driver gets out to fight.
                input.ai.NeedAttack(who);
            }

            return;
        }

        // Any attack that is not close and head-on makes the car crazy. _wasAttacked is cleared,
        // but the isCrazy check in LiveChanged ignores any further hits.
        isCrazy = true;
        _wasAttacked = false;
    }

    /// <summary>
    /// Holds the hand brake for secToWait seconds, then re-evaluates the same attacker. The driver
    /// may roll again if still close and facing it, or turn crazy otherwise.
    /// </summary>
    System.Collections.IEnumerator WaitForMakeDecision(WhoKill whoKill, float secToWait)
    {
        SetDrivingParams(0, 0, 1);
        yield return new WaitForSeconds(secToWait);

        HandleCarAttacked(whoKill);
    }

    /// <summary>
    /// An inspector button that forces crazy driving.
    /// </summary>
    void OnInspectorGUI()
    {
        if(GUILayout.Button("PANIC!"))
        {
            isCrazy = true;
        }
    }

}
