using UnityEngine;

// A test camera flight along a path: the children of this object are the path's points (position and rotation),
// flown through in order at `speed` metres a second. While it flies it is the view and the streaming camera
// (the touch buttons hide); it ends after the last point, or on Esc / Backspace / the pad's B.
public class CPC_CameraPath : MonoBehaviour
{
    internal static CPC_CameraPath me;
    public float speed = 10;
    public bool loop;

    CamCurrent cam;
    int curPoint;
    float onSegment;

    void OnEnable()
    {
        // Only one path flies at a time. A later one destroys itself and leaves me alone.
        if (me && me != this)
        {
            Destroy(gameObject);
            return;
        }
        me = this;
    }

    void Start()
    {
        // A duplicate already being destroyed does nothing more.
        if (me != this)
            return;
        // A segment needs two points.
        if (transform.childCount < 2)
        {
            Debug.LogError("CPC_CameraPath: need at least 2 path points, has " + transform.childCount, this);
            Destroy(gameObject);
            return;
        }
        Transform first = transform.GetChild(0);
        cam = CamCurrent.CreateCamForLoad(null, first.position, first.rotation, 1);
    }

    void Update()
    {
        // Stays idle until Start has made the camera.
        if (!cam)
            return;
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace) || JoyStick.GetKeyDown(JoyStick.But.B))
        {
            Destroy(gameObject);
            return;
        }

        // Distance travelled along the current segment, in metres. The leftover carries into the
        // next segment.
        onSegment += speed * Time.deltaTime;
        // Bounded by the point count so a long frame or zero-length segments cannot loop forever.
        // Example: speed 10 over 0.1 s gives 1 m; past a 0.4 m segment, 0.6 m is left for the next
        // one.
        for (int passed = 0; passed < transform.childCount; passed++)
        {
            Transform from = transform.GetChild(curPoint);
            Transform to = transform.GetChild(curPoint + 1);
            float len = Vector3.Distance(from.position, to.position);
            if (onSegment <= len)
            {
                // A zero-length segment shows its end point.
                float k = len > 0 ? onSegment / len : 1;
                cam.unityCam.transform.SetPositionAndRotation(
                    Vector3.Lerp(from.position, to.position, k),
                    Quaternion.Slerp(from.rotation, to.rotation, k));
                return;
            }
            onSegment -= len;
            curPoint++;
            if (curPoint + 1 >= transform.childCount)
            {
                if (!loop)
                {
                    Destroy(gameObject);
                    return;
                }
                // With loop, the camera jumps from the last point straight to the first, since no
                // segment joins them.
                curPoint = 0;
            }
        }
    }

    void OnDestroy()
    {
        // The camera belongs to this path and goes with it.
        if (cam)
            Destroy(cam.gameObject);
        if (me == this)
            me = null;
    }
}
