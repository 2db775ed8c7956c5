using UnityEngine;

/// <summary>
/// View distances of an object (Up, Down, Left, Right, Forward, Back, as DistanceWorker.Dist6): its worker follows the transform
/// and shows the renderers while the object is seen at its density; a map object (MapPro_ObjItem) also hears it through visibleEvent_ObjInfo.
/// </summary>
public class Distance : MonoBehaviour, DistanceWorker.IEvents
{
    public float[] distances = new float[6];
    internal DistanceWorker worker;
    Renderer[] renderers;

    void Awake()
    {
        renderers = GetComponentsInChildren<Renderer>(true);
        if (!Application.isPlaying) return;
        worker = DistanceWorker.GetOrCreate();
        worker.Init(DistanceWorker.Dist6.Init(distances), this);
    }

    void OnEnable()
    {
        if (worker == null) return;
        worker.SetTr(transform);
        worker.SetDistanceWokrerEnable(true);
    }

    void OnDisable()
    {
        worker?.SetDistanceWokrerEnable(false);
    }

    void OnDestroy()
    {
        worker?.Reset();
        worker = null;
    }

    public void EventVisible(bool setVisible)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i]) renderers[i].enabled = setVisible;
        }
    }

    public void EventVisibleImposter(bool setVisible)
    {
    }

    public void EventMaxDistByCurDencity(float maxDistByCurDesity)
    {
    }

    public void EventOpacityChanget(float opacity)
    {
    }
}
