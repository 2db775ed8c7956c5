/*
 * Runs a pedestrian NPC through walking, panic and fighting. _Update refreshes the body position
 * and the CalcMoveToAndSpeed target, then hands control to attacking, panic handling or plain
 * walking, in that priority. _FixedUpdate turns the camera toward the target point so the body
 * walks there. LiveChanged and NearShooting react to damage and nearby gunfire by starting panic
 * or a fight. The attack and movement systems are created lazily on first need. pw holds a status
 * text shown by the debug label.
 */
using System;
using UnityEngine;

class AI_Human_Traffic : AI_Core {
    public bool isPanic = false;
    public bool isMisionPanic = false;

    [SerializeField]
    float startMoveSpeed = 0.7f;
    [SerializeField]
    float moveSpeed = 0.7f;

    internal AI_TrassaBlocks blocks = null;

    [SerializeField]
    bool justStay;

    public override string TextToDebug {
        get {
            if (IsDead) { return null; }
            return pw;
        }            
    }

    Vector3 _lastPosition = Vector3.zero;
    Vector3 panicEscapePoint;

    bool _isAttacking;
    /// <summary>
    /// Starting the timer at float.MaxValue in StartPanic makes the first HandlePanic call compute
    /// an escape point at once.
    /// </summary>
    float _lastTimeUpdateEscapePoint = 1;
    bool _goingToGetInCar;
    Weapone.Type _weapon;
    float _timerChecNeedRotate;
    float shootDist;

    float _lastTimeChangeMisDir;
    AudioSource _audioSource;

    CalcMoveToAndSpeed calc_move_to;

    private void Awake() {
        Input = base.GetComponent<InputControl>();
        Input.ai.angry_level = UnityEngine.Random.Range(0f, 0.2f);
        AiTarget = new AI_Target();
        calc_move_to = base.gameObject.AddComponent<CalcMoveToAndSpeed>();
        pw = "IamTraffic";
    }

    public override void OnDestroy() {
        base.OnDestroy();
        Destroy(calc_move_to);
        calc_move_to = null;
        blocks = null;
        Input = null;
    }

    /// <summary>
    /// Random walking speed on each enable: normally 3 to 6. An integer roll of 96 to 99, about 4
    /// percent, gives a fast walker of 7 to 20.
    /// </summary>
    void OnEnable() {
        startMoveSpeed = UnityEngine.Random.Range(3f, 6f);
        if (UnityEngine.Random.Range(0, 100) > 95) {
            startMoveSpeed = UnityEngine.Random.Range(7f, 20);
        }
        moveSpeed = startMoveSpeed;
    }

    /// <summary>
    /// Heading is steered through the player's camera direction. With isMisionPanic set, a random
    /// heading is chosen no more than once per 2000 on the nTime.Ms_thisFrame clock, in place of
    /// following the path.
    /// </summary>
    public override void _FixedUpdate() {
        if (!enabled) { return; }

        if (!justStay && !_isAttacking && !isPanic) {
            var c = Input.currentPlayer;
            if (isMisionPanic) { 
                if (nTime.Ms_thisFrame - _lastTimeChangeMisDir < 2000) {
                    return;
                }

                _lastTimeChangeMisDir = nTime.Ms_thisFrame;

                var dir = Quaternion.AngleAxis(mRandom.Range(0, 360), Vector3.up);
                if (c) {
                    c.SetCamDir(dir);
                }
            }
            else {
                if (c) {
                    c.SetCamDirByWorldPoint(calc_move_to.move_to_global.xYz(0));
                }
            }
        }
    }

    public override void _Update() {
        if (!enabled || IsDead) { return; }

        // Base update runs first so BodyPos is current before any distance checks below.
        base._Update();

        calc_move_to.UpdateIt();

        if (_isAttacking) {
            HandleAttackingTarget();
            return;
        }

        // The block set is looked up lazily: the Human spawner first, then the Policeman spawner
        // if there is no Human one.
        if (blocks == null) {
            var type = ControlArray.Type.Human;
            TrafficSpawner sp = TrafficSpawner.GetByType(type);
            if (sp == null) {
                type = ControlArray.Type.Policeman;
                sp = TrafficSpawner.GetByType(type);
            }
            if (sp) { blocks = sp.blocks; };
        }

        _timerChecNeedRotate += nTime.deltaTimeAlpha;


        if (isPanic) {
            HandlePanic();
            return;
        }


        // A fresh random threshold of 50 to 149 is drawn on each call, so the check interval
        // varies. When stuck, the NPC turns by 45 to 274 degrees and skips setting speed for that
        // call.
        if (_timerChecNeedRotate >= UnityEngine.Random.Range(50, 150)) {
            _timerChecNeedRotate = 0;
            if (IsNeedRotate()) {
                Input.currentPlayer.SetCamDir(Input.currentPlayer.cur_cam_dir * Quaternion.AngleAxis(UnityEngine.Random.Range(45, 275), Vector3.up));
            }
            return;
        }
        Input.buts.SetMoveSpeed(justStay ? 0 : this.moveSpeed);
    }

    /// <summary>
    /// Gives up when the target is gone or dead. It then handles a pending car-jack, decides
    /// between pulling a driver out and panicking when unarmed, and finally shoots or punches in
    /// range or chases out of range.
    /// </summary>
    void HandleAttackingTarget() {
        if (AiTarget == null || AiTarget.Trfm == null || AiTarget.IsDead) {
            _isAttacking = false;
            return;
        }

        // After pulling the driver out, the NPC gives up beyond 15 units. Once it is in a car, its
        // AI is swapped for crazy car traffic.
        if (_goingToGetInCar) {
            if(aiTarget.GetDistToTarget(BodyPos) > 15) {
                _isAttacking = false;
                _goingToGetInCar = false;
                pw = "IamTraffic";
            }

            if (Input.currentOrParent is CarControl) {
                Input.ai.DeInitAll();
                Input.ai.InitAiCarTraffic().isCrazy = true;
            }

            return;
        }

        if (AiTarget.IsCarControl) {
            if(attackSystem.CurrWeapon == Weapone.Type.Unknow||
                attackSystem.CurrWeapon == Weapone.Type.Player_Hand) {

                // With only hands against a car, a male pulls the driver out 40 percent of the
                // time and a female 10 percent. Otherwise the NPC panics. StartPanic with no
                // source only changes speed and label, so isPanic stays false.
                if (!_goingToGetInCar) {
                    float chanceToGitOut = Input.currentPlayer.isMale ?
                        0.4f : 0.1f;
                    if (mRandom.Range01() < chanceToGitOut) {
                        attackSystem.GetOutTargetFromCar(true);
                        _goingToGetInCar = true;
                    }
                    else {
                        pw = "PANIC!!!";
                        StartPanic();
                        _isAttacking = false;
                    }
                    return;
                }
            }
        }

        if (AiTarget.GetDistToTarget(BodyPos) < shootDist) {
            // Within 1.3 units of a target on foot, the NPC switches to fists. Otherwise it uses
            // the weapon chosen in StartFight.
            if (AiTarget.Trfm && AiTarget.GetDistToTarget(BodyPos) < 1.3f && !AiTarget.IsCarControl) {
                if(Input.currentPlayer.selectWeapone.type != Weapone.Type.Player_Hand) {
                    attackSystem.GivePlayerWeapon(Weapone.Type.Player_Hand, 1000);
                }
                attackSystem.AttackTarget();
                movementSystem.StopMovement();
            }
            else {
                attackSystem.GivePlayerWeapon(_weapon, 1000);
                attackSystem.AttackTarget();
                movementSystem.StopMovement();
            }
        }
        else {
            attackSystem.StopShooting();
            movementSystem.MoveToAITarget(this.AiTarget);
        }
    }

    /// <summary>
    /// Moves the scream's audio object along with the body while it plays. A destroyed source
    /// compares false and is cleared.
    /// </summary>
    void UpdateSoundObject() {
        if (_audioSource) {
            if (_audioSource.isPlaying == false) {
                return;
            }

            _audioSource.gameObject.transform.position = BodyPos;
        }
        else {
            _audioSource = null;
        }
    }

    /// <summary>
    /// The NPC flees while the threat is within 50 units, heading for the nav-mesh point nearest
    /// the escape point. The escape point is recomputed about once per second of accumulated
    /// Time.deltaTime. Beyond 50 units, panic ends and the start speed is restored, clamped into 2
    /// to 20.
    /// </summary>
    void HandlePanic() {
        UpdateSoundObject();
        if (aiTarget.Trfm && aiTarget.GetDistToTarget(BodyPos) < 50) {
            movementSystem.NavMeshMoveToClosestNavMeshPoint(this.panicEscapePoint, 50f);
            _lastTimeUpdateEscapePoint += Time.deltaTime;
            if (_lastTimeUpdateEscapePoint < 1) {
                return;
            }
            _lastTimeUpdateEscapePoint = 0;
            var dir = -aiTarget.GetDirToCenterTarget(BodyPos);
            // The escape point is 100 units away from the target horizontally. The vertical part
            // of the direction is not scaled.
            this.panicEscapePoint = BodyPos + new Vector3(dir.x * 100, dir.y, dir.z * 100);
        }
        else {
            pw = "IamTraffic";
            this.isPanic = false;
            moveSpeed = startMoveSpeed;
            SetMoveSpeed(moveSpeed);
        }
    }


    public Vector3[] GetMovementPath() {
        if (IsDead) { return null; }

        if (movementSystem != null) {
            return movementSystem.Corners;
        }
        return null;
    }

    /// <summary>
    /// Reports being stuck when the position is unchanged since the last check or horizontal speed
    /// is below moveSpeed. The very first check only records a position, since Vector3.zero marks
    /// "none yet".
    /// </summary>
    bool IsNeedRotate() {
        if (!Input.current) { return false; }

        if (_lastPosition != Vector3.zero) {
            if (_lastPosition == Input.current.body_pos ||
                new Vector3(Input.current.body.velocity.x, 0, Input.current.body.velocity.z).fast_length() < moveSpeed) {
                _lastPosition = Input.current.body_pos;
                return true;
            }
        }
        _lastPosition = Input.current.body_pos;
        return false;
    }

    public void ResetAll() {
        SetJustStay(false);
    }

    internal void CurrentChanged() {
        if (Input.isUser()) {
            return;
        }

        if (!Input.current) {
            Input.ai.DeInitAll();
        }
    }

    /// <summary>
    /// Disabling CalcMoveToAndSpeed while standing stops its counters from being reset by OnEnable
    /// until walking resumes.
    /// </summary>
    public void SetJustStay(bool set) {
        if (justStay == set) {
            return;
        }
        this.justStay = set;
        calc_move_to.enabled = !this.justStay;
    }

    /// <summary>
    /// Example: 16 is kept, while 1 becomes 2 and 25 becomes 20.
    /// </summary>
    internal void SetMoveSpeed(float speed) {
        moveSpeed = Mathf.Clamp(speed, 2f, 20f);
    }

    /// <summary>
    /// Without a source control, only the label and speed change. With a source, 80 percent of
    /// calls play a scream, the source becomes the target to flee from, and movement is set up.
    /// </summary>
    internal void StartPanic(Control fromWho = null) {
        if (isPanic) {
            return;
        }

        _lastTimeUpdateEscapePoint = float.MaxValue;
        pw = "Running Away :c";
        SetMoveSpeed(16);

        if(fromWho == null) {
            return;
        }


        isPanic = true;


        if (mRandom.Range01() > 0.2f) {
            ScreamOneTime();
        }
        aiTarget.Trfm = fromWho.transform;
        panicEscapePoint = BodyPos +  (-aiTarget.GetDirToCenterTarget(BodyPos) * 100);
        InitMovementSystem();
    }

    void InitMovementSystem() {
        if (movementSystem != null) {
            return;
        }

        this.movementSystem = new AI_Movement_System();
        this.movementSystem.Init(this);
    }

    private void ScreamOneTime() {
        var player = Input.currentPlayer;

        if (!player || !player.body) {
            return;
        }

        GameObject sound = TrafficSounds.me.GetRandomScreamSound(player.isMale);

        Transform playerTrans = player.body.transform;

        CachParticles.Item i = CachParticles.me.GetAndPlayAll(playerTrans, sound);
        _audioSource = i.sound;
    }

    void InitAttackSystem() {
        if (attackSystem != null) {
            return;
        }

        this.attackSystem = new AI_Attack_System(this);
    }

    /// <summary>
    /// A control is adopted as the target only when none is held. Then a pistol is chosen 70
    /// percent of the time and an Uzi otherwise, and the attack system's closest movement distance
    /// becomes the shooting range.
    /// </summary>
    public void StartFight(Control control = null) {
        if (control && !AiTarget.HasTarget) {
            if (AiTarget == null) {
                this.AiTarget = new AI_Target(control);
            }
            else {
                AiTarget.SetNewTarget(control);
            }
        }
        InitAttackSystem();
        InitMovementSystem();

        _weapon = mRandom.Range01() < 0.7f ? Weapone.Type.Player_Pistol : Weapone.Type.Player_Uzi;
        attackSystem.GivePlayerWeapon(_weapon, 1000);
        shootDist = attackSystem.ClosestMovementDistance;
        this._isAttacking = true;

        pw = "Attacking";
    }

    /// <summary>
    /// Order matters: death is recorded first, then police NPCs stop here. Otherwise a hit from the
    /// first user's control is reported to the police when there are no stars or on death. An NPC
    /// under 20 health panics with a 1 in 19 chance. An attacker is switched to the new hitter, and
    /// an idle NPC panics 8 times in 10 unless traffic must always attack.
    /// </summary>
    public override void LiveChanged(bool nowDead, WhoKill who) {
        if (!Input) { return; }
        if (nowDead) {
            IsDead = true;
            if (_audioSource) {
                _audioSource.Stop();
            }
        }

        if (Input.ai.isPolice) {
            return;
        }

        if ((PoliceManager.me.Stars == 0 || nowDead) && who.control == InputControl.firstUser.currentOrParent) {
            PoliceManager.me.TrafficAttacked(BodyPos);
        }

        if (Input.currentPlayer.live < 20) {
            if (mRandom.Range(1, 20) != 1) { return; }

            _isAttacking = false;

            if (attackSystem != null) {
                attackSystem.StopShooting();
            }

            StartPanic(who.control);
            return;
        }

        if (!who.control) { return; }

        if (isPanic) { return; }



        int rand = mRandom.Range(0, 10);
        if (_isAttacking) {
            AiTarget.SetNewTarget(who.control.transform);
            if (AiTarget.IsDead) {
                _isAttacking = false;
                isPanic = false;
                AiTarget = null;
                SetMoveSpeed(5);
            }
            return;
        }
        if (rand < 8 && !AI_Manager.me.trafficAlwaysAttackPlayer) {
            this.StartPanic(who.control);
            pw = "Running Away :c";
        }
        else {
            AiTarget = new AI_Target(who.control.transform);
            this.StartFight();
        }
    }
    /// <summary>
    /// Gunfire near a police NPC is reported to PoliceManager. Any other NPC panics from the
    /// shooter.
    /// </summary>
    public override void NearShooting(Control whoShoot = null) {
        if (isPanic || IsDead || !Input) {
            return;
        }

        if (!whoShoot) {
            return;
        }

        if (Input.ai.isPolice) {
            PoliceManager.me.TrafficAttacked(BodyPos, 0);
        }
        else {
            this.StartPanic(whoShoot);
        }
    }

    void OnInspectorGUI() {
        if (GUILayout.Button("PANIC!")) {
            StartPanic();
        }
    }
}
