/*
 * Hides or fades a projector by camera distance, the object density setting and a camera frustum
 * test. Awake reads pr and playerControl, which must already be set through serialisation or Init.
 * It clones the material, builds the projector's box in local space and runs mUpdate once. mUpdate
 * then turns the projector on or off and sets the material alpha.
 */
using UnityEngine;

public class ShowOnlyAttribute : PropertyAttribute
{

}

public class ProjectorCulling : DistanceView
{
    public float DisnaceView = 40f;
    Material mat;
    nMat3 m;

    Vector3 center = Vector3.zero;
    Vector3 size = Vector3.zero;

    Transform tr;
    public Projector pr;
    public PlayerControl playerControl;
    bool isPlayer;
    internal bool isUsedInMenu;

    public void Init()
    {
        playerControl = GetComponentInParent<PlayerControl>();
        pr = GetComponent<Projector>();
    }

    protected override void Awake()
    {
        base.Awake();
        dist = DisnaceView;
        tr = transform;
        isPlayer = playerControl != null;

        if (Application.isPlaying)
        {
            if (!pr.material)
            {
                Debug.LogError("Projector have no mat, name " + name + " p.name " + tr.parent.name, this);
                mat = new Material("");
            }
            else
            {
                // Works on a per-instance copy so that alpha changes do not reach other projectors
                // sharing the material.
                pr.material = mat = new Material(pr.material);
                mat.name += "_Clone";
                mat.color = new Color(1, 1, 1, curOpacity);
            }

        }

        // Box in the projector's local space. Example: size 5, aspect 2, near 0 and far 10 give
        // center (0,0,5) and size (20,10,10).
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;

        min.x = -pr.orthographicSize * pr.aspectRatio;
        min.y = -pr.orthographicSize;
        min.z = pr.nearClipPlane;

        max.x = pr.orthographicSize * pr.aspectRatio;
        max.y = pr.orthographicSize;
        max.z = pr.farClipPlane;

        AABB aabb2 = new AABB(min, max);
        center = aabb2.GetCenter();
        size = aabb2.GetHalfSize() * 2;

        mUpdate();
    }

    protected override void mUpdate()
    {
        Vector3 pos = tr.position;
        float minDist = hCamera.GetMinDist(ref pos);
        // This local dist hides the field set in Awake. Example: lodBias 1 and minDist 30 give a
        // threshold of 35, so the projector stays visible.
        float dist = 20 + minDist * QualitySettings.lodBias * 0.5f;
        bool isVis = minDist < dist || isUsedInMenu;

        // Density below 5 hides all projectors that are not used in a menu, and below 20 it also
        // hides player projectors.
        if (Settings.objects_dencity < 5 && !isUsedInMenu)
            isVis = false;
        else
        if (Settings.objects_dencity < 20 && isPlayer && !isUsedInMenu)
            isVis = false;

        if (isVis)
        {
            m.FromQuat(transform.rotation);

            // Tests the box against the camera planes after m rotates the center offset and size
            // to the projector's orientation.
            isVis = isUsedInMenu || GeometryUtility.TestPlanesAABB(hCamera.cameraPlanes, new Bounds(pos + m.transform(center), m.transformAffine(size)));

            if (isVis && Application.isPlaying)
            {
                float dist2 = dist * 0.2f;
                float curDist = dist - minDist;
                // Fades to zero across the last fifth of the range. Example: dist 35 and minDist
                // 30 give curDist 5 against 7, so cr is about 0.51.
                float cr = isUsedInMenu ? 1 : Mathf.Pow(Mathf.Clamp(curDist, 0, dist2) / dist2, 2);

                if(playerControl)
                {
                    if (playerControl.parent_control)
                    {
                        // Fades over 1000 ms of game time after the player's parent changes, one
                        // way when a parent is set and the other way when it is not.
                        cr -= Mathf.Clamp01((nTime.GameThisFrame - playerControl.change_parent_time) / 1000f);
                    }
                    else
                    {
                        cr -= 1- Mathf.Clamp01((nTime.GameThisFrame - playerControl.change_parent_time) / 1000f);
                    }
                }

                float cSpeed = 0.01f;

                // The material is touched only on changes above 0.01. The projector is hidden at
                // opacity below 0.02 only when such a change happens.
                if (Mathf.Abs(curOpacity - cr) > cSpeed)
                {
                    curOpacity = cr;
                    mat.color = new Color(1, 1, 1, curOpacity);
                    if (curOpacity < 0.02f)
                    {
                        isVis = false;
                    }
                }
            }
        }
        if (pr.enabled != isVis)
            pr.enabled = isVis;
    }

    float curOpacity = 1;
}
