/*
 * Base class for components that change with camera distance. Enabled instances register in a
 * shared static list, and UpdateAllInstances calls mUpdate on each one. Subclasses override
 * mUpdate and use the thresholds computed by UpLoadBias.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistanceView : MonoBehaviour {
    protected Transform _tr;
    public float dist = 30;

    protected float distUse, distMin, distMinMax;
    static List<DistanceView> instances = new List<DistanceView>();

    bool _canEnabled = true;
    internal bool canEnabled { get { return _canEnabled; } set { _canEnabled = value; } }

    /// <summary>
    /// Guards against adding the same instance twice, or removing it when it is not listed.
    /// </summary>
    bool isAddedToArr;

    void OnEnable() {
        if (!isAddedToArr) {
            isAddedToArr = true;
            instances.Add(this);
        }
    }
    void OnDisable() {
        if (isAddedToArr) {
            isAddedToArr = false;
            nHelp.RemoveFast(instances, this);
        }
    }
    void OnDestroy() {
        OnDisable();
    }

    virtual protected void mUpdate() {

    }

    virtual protected void Awake() {
        _tr = transform;
        UpLoadBias();
        // On the server the component is disabled, so it ends up off the update list.
        if (NetManager.isServer) enabled = false;
    }

    /// <summary>
    /// Thresholds scale with the quality LOD bias; for example, dist 30 and lodBias 2 give distUse
    /// 30, distMin 22.5 and distMinMax 7.5. Call again after changing dist or the bias.
    /// </summary>
    public void UpLoadBias() {
        distUse = dist / 2 * QualitySettings.lodBias;
        distMin = distUse * 0.75f;
        distMinMax = distUse - distMin;
    }

    internal void ActualRenderPathChange() {
        if (Settings.isActualDefferedRendering)
            enabled = true;
    }

    internal static void UpdateAllInstances() {
        for (int i = 0; i < instances.Count; i++) {
            instances[i].mUpdate();
        }
    }
}
