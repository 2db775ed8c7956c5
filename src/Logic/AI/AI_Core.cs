/*
 * Base MonoBehaviour for the NPC AI behaviours. Start registers the instance with AI_Manager,
 * makes sure a target object exists and adds an AI_Debug overlay. Police NPCs running traffic
 * behaviours get no overlay. _Update copies the controlled body's position into BodyPos, which
 * subclasses use for target distances. OnDestroy removes the instance from the manager.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

public class AI_Core : MonoBehaviour {
    public AI_Debug AiDebug;

    public InputControl Input { get; set; }
    public Vector3 BodyPos { get; set; }
    public bool IsDead;
    protected bool wasInit = false;

    [SerializeField][Header("Main Systems")]
    protected AI_Attack_System attackSystem;
    [SerializeField]
    protected AI_Movement_System movementSystem;

    public virtual string TextToDebug {
        get {
            return pw;
        }
    }
    protected String pw;


    [SerializeField]
    protected AI_Target aiTarget;
    /// <summary>
    /// Measured from one unit above the body position. With no target, an error is logged and zero
    /// is returned.
    /// </summary>
    public Vector3 Dir2Target {
        get {
            if (AiTarget.HasTarget) {
                return AiTarget.GetDirToCenterTarget( BodyPos + Vector3.up);
            }
            else {
                Debug.LogError("Не могу вычислить направление до цели, так как AiTarget == null");
                return Vector3.zero;
            }
        }
    }
    public float Dist2Target {
        get {
            if (AiTarget.HasTarget) {
                return AiTarget.GetDistToTarget(this.BodyPos);
            }
            else {
                Debug.LogError("Не могу вычислить дистанцию до цели, так как AiTarget == null");
                return 0;
            }
        }
    }
    public AI_Target AiTarget {
        get {
            return this.aiTarget;
        }
        set {
            this.aiTarget = value;
        }
    }


    protected virtual void Start() {
        this.Input = base.GetComponent<InputControl>();

        if (!this.AiTarget) {
            this.AiTarget = new AI_Target();
        }

        AI_Manager.me.AddAICoreToManager(this);

        // Returning here skips the AI_Debug component, so these police NPCs show no label or path.
        if (Input.ai.isPolice) {
            if (this is AI_Human_Traffic || this is AI_Car_Traffic) {
                return;
            }
        }

        AiDebug = gameObject.AddComponent<AI_Debug>();
        AiDebug.SetAICore(this);
    }

    public virtual void _FixedUpdate() { }

    /// <summary>
    /// BodyPos keeps its old value while there is no current or parent control.
    /// </summary>
    public virtual void _Update() {
        if (this.Input && this.Input.currentOrParent) {
            this.BodyPos = this.Input.currentOrParent.body_pos;
        }
    }

    public virtual void OnDestroy() {
        AI_Manager.me.RemoveAIFromManager(this);
    }

    public AI_Movement_System GetMovementSystem() {
        return this.movementSystem;
    }


    public AI_Attack_System GetAttackSystem() {
        return this.attackSystem;
    }

    public virtual void LiveChanged(bool nowDead, WhoKill who) { }

    public virtual void NearShooting(Control whoShoot = null) { }
}
