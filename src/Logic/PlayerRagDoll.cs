using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// State machine for the player ragdoll: no_used, then ragdolled, then stand_uping, then no_used
/// again. Try_ChangeState only acts on the server or in single mode. Clients change state through
/// ChangeState_FromRpc.
/// </summary>
public class PlayerRagDoll : MonoBehaviour {
  public RagDoll usedRagDoll;

  internal PlayerControl player;

  public enum State { no_used, ragdolled, stand_uping }
  internal State state;

  /// <summary>
  /// Milliseconds, compared with nTime.GameThisFrame minus time_when_ragdolled. It is set back to
  /// 1000 on every stand-up.
  /// </summary>
  internal float MinTimeBeforeCanStandUp = 1000;
  /// <summary>время в MS сколько требуется для перехода из рэгдолла в анимацию встать</summary>
  float ragdollToMecanimBlendTime = 0.7f * 1000f;

  internal Vector3 velocity_when_ragdolled;

  internal float AnimStandUpStartedTime;

  static int ragDollUp_ID = Animator.StringToHash("RagDoll_Up");
  internal bool is_faint;
  Animator anim;

  public bool isRagdolled {
    get {
      return state == State.ragdolled;
    }
  }

  public Transform Hips;
  public Transform Head;
  public PlayerRagDoll_Item rootBodyParts;
  bool hipsLookAtForward;
  Vector3 storedHipsPosition;
  internal float time_when_ragdolled;

  [SerializeField]
  internal bool usePubgSkelectRagdoll;

  #region запреты
  internal bool isCanEnterRagdoll {
    get {
      // Entry is refused while in a car, while already ragdolled, or while a parent control is
      // set. real_ChangeState checks this again, so RPC-driven entries obey it too.
      return player.InCar.carState == PlayerInCar.CarState.None && state != State.ragdolled && !player.parent_control;
    }
  }

  public bool canPlayerMove {
    get { return state == State.no_used; }
  }
  #endregion

  public bool isNotUsed() {
    return state == State.no_used;
  }
  public bool isUsed() {
    return state != State.no_used;
  }
  internal void Init(PlayerControl setPlayer) {
    player = setPlayer;
    anim = player.animator;
    // In play mode the component starts disabled. StateWasChanged turns it on once any state other
    // than no_used is entered.
    if(Application.isPlaying) {
      enabled = false;
      return;
    }
  }
  internal NetRagDollSync netSync;
  void Start() {
    if(NetManager.isServer) {
      RemoveUnusedBonesOnServer();
    }
    if(state == State.no_used) {
      enabled = false;
    }
  }

  void LateUpdate() {
    if(isRagdolled) {
      if(is_faint) {
        // Faint ends only after 1000 ms of ragdoll and with the stick pushed past 0.8.
        if(player.input &&
          nTime.GameThisFrame - time_when_ragdolled > 1000 &&
          player.input.buts.dPadValue.magnitude > 0.8f
          ) {
          is_faint = false;
        }
      }
    } else {//no ragdolled
      // A value above 1 means a stand-up blend is running. It is zeroed on no_used and on
      // ForceReset.
      if(AnimStandUpStartedTime > 1) {
        BlendToAnim();
        if(player.isInputFromUser())
          Cam.me.LateUpdateFromRagDoll();
      } else {
        Try_ChangeState(State.no_used);
      }
    }
  }

  internal float GetMaxBodyVelocity() {
    if(!usedRagDoll) return 0;
    return usedRagDoll.rootBodyParts.GetMaxBodyVelocity();

  }
  internal bool isLookUp() {
    if(!hipsLookAtForward) {
      return Hips.up.y > 0;
    } else {
      return Hips.forward.y > 0;
    }
  }

  /// <summary>
  /// Try_ChangeState does nothing on clients, so the explicit resets below are what take effect
  /// there.
  /// </summary>
  internal void ForceReset() {
    Try_ChangeState(State.no_used, true);
    enabled = false;
    is_faint = false;
    anim.enabled = true;
    AnimStandUpStartedTime = 0;
    RemoveRagDoll();
  }

  /// <summary>
  /// The netSync object is destroyed, and the reference dropped, only once state is already
  /// no_used. During stand_uping it is kept so SetStandUping(true) can still be sent.
  /// </summary>
  void RemoveRagDoll() {
    if(usedRagDoll) {
      Destroy(usedRagDoll.gameObject);
    }
    usedRagDoll = null;
    is_faint = false;
    if(netSync) {
      netSync.UpRagDollBody();
      if(NetManager.isServer) {
        if(state == State.no_used) {
          NetworkServer.Destroy(netSync.gameObject);
        }
      }
    }
    if(state == State.no_used) {
      netSync = null;
    }
  }

  #region public api для управления регдоллом
  public void Ragdoled() {
    if(isCanEnterRagdoll) {
      Try_ChangeState(State.ragdolled);
    }
  }

  public void Standup() {
    if(!player.isAlive) return;
    if(state != State.ragdolled) return;
    Try_ChangeState(State.stand_uping);
  }

  #endregion

  /// <summary>
  /// netSync is assigned after the change, so the reference from the RPC replaces the one
  /// RemoveRagDoll may have cleared.
  /// </summary>
  internal void ChangeState_FromRpc(State setStaet, bool forceReset = false, NetRagDollSync setSynk = null) {
    real_ChangeState(setStaet, forceReset);
    netSync = setSynk;
  }

  internal void Try_ChangeState(State setState, bool forceReset = false) {
    if(!NetManager.isServerOrSingleMode) return;
    real_ChangeState(setState, forceReset);
  }

  /// <summary>
  /// This skips the server check, and forceReset suppresses the camera blend.
  /// </summary>
  internal void PlayerMoved2Cache() {
    real_ChangeState(State.no_used, true);
  }

  void real_ChangeState(State setState, bool forceReset = false) {
    // Repeating the current state is a no-op, so duplicate requests are harmless.
    if(state == setState) return;
    if(setState == State.ragdolled) {
      if(!isCanEnterRagdoll) {
        return;
      }
    }
    if(player.log.isLog(ControlLog.Info))
      player.log.Log("RagDoll change state " + state + " to " + setState);
    var stored = state;
    // State is set first because StateWasChanged and the enabled flags read the new value.
    state = setState;
    mEditorUtility.SetDirty(this);
    if(state == State.ragdolled) { //ragdolled
      if(!usedRagDoll) {
        // An existing instance is reused. The prefab choice depends on usePubgSkelectRagdoll.
        usedRagDoll = Instantiate(usePubgSkelectRagdoll ? PlayerGlobalData.me.ragdoll_pubg_skelect : PlayerGlobalData.me.ragDoll);
      }

      // Init applies velocity_when_ragdolled from player.ragdoll, as tracked in FixedUpdatePreCam,
      // to the bodies.
      usedRagDoll.Init(player);


      if(!netSync && NetManager.isServer) {
        netSync = NetRagDollSync.Init(this);
      }
      if(netSync)
        netSync.SetStandUping(false);
      UpEnablePhyscisBodyesByDistance();
      player.SetSelectWeapone(null);
      StateWasChanged();
      // The animator is off so it does not override the physics bones.
      anim.enabled = false;
      this.enabled = true;
      time_when_ragdolled = nTime.GameThisFrame;
    } else if(state == State.stand_uping) { //stand_uping
      #region Start Stand anim
      // The body is rotated before the hips pose is stored, so the stored pose matches the new
      // facing.
      RotateBodyToRightDirection();
      StoredHipsPosition();
      StateWasChanged();
      anim.enabled = true;
      if(player.AnimatorActive) {
        //ресетим стейт машину (получаем словарь  RagDollAnim для заполнения его данными).
        RagDollAnim[] rdas = anim.GetBehaviours<RagDollAnim>();
        for (int i = 0; i < rdas.Length; i++) {
          rdas[i].SetRagDoll(this);
        }
        //флипаем анимацию в зависимости от того, смотрим мы вверх или вниз (у нас только одна анимация подьема, переворачиваем ее для вставания со спины)
        anim.SetInteger("RagDoll_Up", isLookUp() ? 1 : -1);
        // Steps the animator by 0.2 s immediately so the stand-up pose is evaluated this frame.
        anim.Update(1 / 5f);
      }
      // Measured with nTime.Game, the same clock BlendToAnim uses.
      AnimStandUpStartedTime = nTime.Game;
      MinTimeBeforeCanStandUp = 1000;
      player.UpBodyInfo();
      RemoveRagDoll();
      if(netSync && NetManager.isServer) {
        netSync.SetStandUping(true);
      }
      #endregion
    } else if(state == State.no_used) { //no_used
      // Leaving straight from ragdolled skips the stand-up, so the body is moved to the hips here.
      if(stored == State.ragdolled) {
        StoredHipsPosition();
      }
      anim.enabled = true;
      this.enabled = false;
      AnimStandUpStartedTime = 0;
      StateWasChanged();
      // The 300 ms camera blend runs only for the local user and never on a forced reset.
      if(player.isInputFromUser() && !forceReset) {
        Cam.me.ApplyBlend(300f);
      }
      RemoveRagDoll();
    } else {
      throw new System.Exception("Unknow ragdoll state: " + state);
    }
    // Any ragdoll state releases the fire button.
    if(state != State.no_used) {
      if(player.selectWeapone)
        player.selectWeapone.firePressed = false;
    }
  }

  /// <summary>
  /// Saves the world hips position and the bone rotations as the targets for BlendToAnim, then
  /// moves view and body there. Hips is set last so it ends at the stored point.
  /// </summary>
  void StoredHipsPosition() {
    storedHipsPosition = Hips.position;
    rootBodyParts.StoreRotatioin(isRoot: true);
    player.tr_view.position = storedHipsPosition;
    player.body.position = player.body.transform.position = storedHipsPosition;
    Hips.position = storedHipsPosition;
  }


  void StateWasChanged() {
    player.CheckBodyAsTrigger();
    player.player_ik.CheckOnEnable();
    // The component runs only while some ragdoll state is active.
    enabled = state != State.no_used;
  }


  internal Vector3 RotateBodyToRightDirection() {
    //через таке мутки находим в какую сторону смотрит хвост (позиция головы минус позиция тазовой кости)
    var forward = (Head.transform.position - Hips.transform.position).xYz(0).normalized;
    //если мы видим от сюда анимацию вверх ногами, то мы должны встать, но встать дальше (у нас ведь регдолл вверх ногами - мы не можем забрать его положение для анимации). поворачиваем на 180, чтобы стать ближе анимации, другая анимация поотреагирует (далее)
    if(isLookUp())
      forward *= -1;
    // The hips rotation is restored so turning the body does not turn the ragdoll hips.
    var lastHipsRot = Hips.transform.rotation;
    player.tr_view.rotation = player.body.transform.rotation = Quaternion.LookRotation(forward);
    Hips.transform.rotation = lastHipsRot;
    return forward;
  }

  internal void ResetAnimVariables() {
    if(anim.gameObject.activeInHierarchy)
      anim.SetInteger(ragDollUp_ID, 0);
  }
  //плавно крепим кости (включая кости от модели, отвечающие за положение объекта в пространстве) регдолла к аниматору. совмещаем матрицы поворота регдоллов с аниматором, обнуляем положенеи бедра у регдолла (стартовая позиция - бедро аниматора).
  private void BlendToAnim() {
    // Blend lasts 700 ms. At 0 ms the amount is 1 (fully the stored pose), at 350 ms it is 0.5,
    // and at 700 ms it is 0. If the animation never calls SetAnimStandUpEnd, no_used is forced
    // after 3000 ms.
    var deltaTime = nTime.Game - AnimStandUpStartedTime;
    if(deltaTime < ragdollToMecanimBlendTime) {
      float ragdollBlendAmount = Mathf.Clamp01(1.0f - deltaTime / ragdollToMecanimBlendTime);
      if(player.AnimatorActive) {//если аниматор отключен за пределами кадра, то оставляется регдолл. Это потому что последняя выполняемая анимация должна быть корректной.  квакает, так как отключены аниматоры (он застывает в GO после танца), так и не выключен регдолл.          
        rootBodyParts.InterpolateRotation(ragdollBlendAmount, true);
        Hips.position = Vector3.Slerp(Hips.position, storedHipsPosition, ragdollBlendAmount);
      }
    } else if(deltaTime > 3000) {
      Try_ChangeState(State.no_used);
    }
  }

  /// <summary>если применен - то не возможен проигрон стейта в колайдере кармовера</summary>
  public bool FixedUpdatePreCam(Control parentControl) {
    //ограничиваем, если на машине
    if(isRagdolled) {
      UpEnablePhyscisBodyesByDistance();
      if(GetCanStanUp()) {
        Standup();
      } else {
        nHelp.ResetForces(player.body);
        var hip = Hips.transform.position;
        // The view is kept 1 unit below the hips. The hips are reassigned so moving the view does
        // not drag them.
        player.tr_view.position = hip - new Vector3(0, 1, 0);
        Hips.transform.position = hip;
      }
    } else {
      if(parentControl) {
        velocity_when_ragdolled = parentControl.body_linearW;
      } else {
        velocity_when_ragdolled = Vector3.Lerp(velocity_when_ragdolled, player.body_linearW, 1 / 4f);
      }
    }
    return state != State.no_used;
  }

  /// <summary>
  /// Only online clients hide the ragdoll: when Far_Unvisible, or when off-screen and farther than
  /// 30.
  /// </summary>
  void UpEnablePhyscisBodyesByDistance() {
    if(NetManager.isOnlineClient && usedRagDoll) {
      bool disable = player.Dist2CamType == Control.DistType2Cam.Far_Unvisible;
      if(!disable)
        if(!player.is_view_visibled_in_cam && player.distToCam > 30)
          disable = true;
      usedRagDoll.gameObject.SetActive(!disable);
    }

  }

  /// <summary>
  /// Stand-up needs no faint, MinTimeBeforeCanStandUp elapsed, and every body moving slower than
  /// 0.4.
  /// </summary>
  bool GetCanStanUp() {
    //остались на земле
    if(is_faint) return false;
    //можно вставать
    if(nTime.GameThisFrame - time_when_ragdolled < MinTimeBeforeCanStandUp) return false;
    //скорость джоинтов 0, что бы плавно встать
    var vel = GetMaxBodyVelocity();
    return Mathf.Abs(vel) < 0.4f;
  }

  public void SetAnimStandUpEnd() {
    Try_ChangeState(State.no_used);
  }

  public void AnimStandUpStarted() {
    ResetAnimVariables();
  }

  internal void Faint() {
    is_faint = true;
    Ragdoled();
  }

  /// <summary>вызывается на сервере всегда чтобы удалить кости, что отсутствуют на клинете</summary>
  internal void RemoveUnusedBonesOnServer() {
    rootBodyParts.MarkDownAsUnused();
    rootBodyParts.FindChildByType(HumanBodyBones.Head).MarkUpAsUsed();
    rootBodyParts.FindChildByType(HumanBodyBones.LeftFoot).MarkUpAsUsed();
    rootBodyParts.FindChildByType(HumanBodyBones.RightFoot).MarkUpAsUsed();
    rootBodyParts.FindChildByType(HumanBodyBones.LeftHand).MarkUpAsUsed();
    rootBodyParts.FindChildByType(HumanBodyBones.RightHand).MarkUpAsUsed();
    rootBodyParts.RemoveUnusedBones();
  }

  public void EnableIfPlayerDead() {
    if(player.isDead && !isRagdolled && !player.parent_control) {
      Ragdoled();
    }
  }
}
