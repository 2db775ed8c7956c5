/*
 * Represents one bone of a player's ragdoll as a node in a tree: each item holds its transform and
 * child items, passes impacts to the owning player, and walks its subtree recursively.
 * StoreRotatioin captures rotations, using world rotation for the root and local rotation for
 * children, and InterpolateRotation later blends the bones back toward them. On the server the
 * tree is pruned in three steps that must run in order: MarkDownAsUnused clears every flag,
 * MarkUpAsUsed on chosen bones flags them and their ancestors, then RemoveUnusedBones destroys
 * unflagged branches.
 */
using UnityEngine;

public class PlayerRagDoll_Item : ImpactHandler {
  public PlayerControl player;
  public Transform tr;
  public PlayerRagDoll_Item[] childs;

  internal Quaternion storedRotation;
  public HumanBodyBones boneType;
  public bool boneExits;
  public Vector3 additionalRot;

  bool isUsed;

  internal override void Impact(ref Data data) {
    if(data.type == Type.Mine) return;
    player.ImpactCallBack(ref data);
  }

  public void StoreRotatioin(bool isRoot) {
    // Only the root keeps a world rotation and its descendants keep local ones, so
    // InterpolateRotation has to be started with isRoot true on the same node to blend like with
    // like.
    storedRotation = isRoot ? tr.rotation : tr.localRotation;
    int clen = childs.Length;
    for (int i = 0; i < clen; i++) {
      var birella = childs[i];
      if(birella)
        birella.StoreRotatioin(false);
    }
  }

  public void InterpolateRotation(float ragdollBlendAmount, bool isRoot) {
    if(isRoot) {
      tr.rotation = Quaternion.Slerp(tr.rotation, storedRotation, ragdollBlendAmount);
    } else {
      tr.localRotation = Quaternion.Slerp(tr.localRotation, storedRotation, ragdollBlendAmount);
    }
    int clen = childs.Length;
    for (int i = 0; i < clen; i++) {
      var birella = childs[i];
      if(birella)
        birella.InterpolateRotation(ragdollBlendAmount, false);
    }
  }

  internal Rigidbody RootBody() {
    Rigidbody root = tr.GetComponent<Rigidbody>();
    if(root) return root;
    foreach (var item in childs) {
      if(item) {
        root = item.RootBody();
        if(root) return root;
      }
    }
    return null;
  }

  internal void MarkDownAsUnused() {
    isUsed = false;
    foreach (var item in childs) {
      if(item) {
        item.MarkDownAsUnused();
      }
    }
  }

  internal void MarkUpAsUsed() {
    // Climbing stops at an ancestor that is already flagged, because a previous call flagged
    // everything above it.
    if(isUsed) return;
    isUsed = true;
    var parent = transform.parent.GetComponent<PlayerRagDoll_Item>();
    if(parent) {
      parent.MarkUpAsUsed();
    }
  }

  internal PlayerRagDoll_Item FindChildByType(HumanBodyBones findBoneType) {
    if(boneType == findBoneType) return this;
    foreach (var item in childs) {
      if(item == null) continue;
      var findedItem = item.FindChildByType(findBoneType);
      if(findedItem)
        return findedItem;
    }
    return null;
  }

  internal bool RemoveUnusedBones() {
    if(!isUsed) {
      Destroy(gameObject);
      return true;
    }
    for (int i = 0; i < childs.Length; i++) {
      if(childs[i].RemoveUnusedBones()) {
        childs[i] = null;
      }
    }
    return false;

  }
}
