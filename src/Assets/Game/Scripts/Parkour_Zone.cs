/*
 * Keeps a static registry of enabled zones and tests whether a world point lies inside a zone's
 * box. The box is built from the transform's position, its world rotation and its localScale taken
 * as full edge lengths. Zones join the shared list in OnEnable and leave it in OnDisable, so
 * isPointInsideStatic only consults enabled zones. Because the class runs in edit mode, Update can
 * log each change of a test transform's inside state while the scene is edited.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Parkour_Zone : MonoBehaviour {
    /// <summary>
    /// Shared by every zone instance; membership follows the enabled state.
    /// </summary>
    private static List<Parkour_Zone> zones = new List<Parkour_Zone>();
    public Transform TestIntersection;
    private bool lastInside;

    private void OnEnable() {
        zones.Add(this);
    }

    private void OnDisable() {
        zones.Remove(this);
    }

    /// <summary>
    /// A second Remove for a zone that is already gone returns false and changes nothing.
    /// </summary>
    private void OnDestroy() {
        OnDisable();
    }

    private void Update() {
        if(!this.TestIntersection) {
            return;
        }
        bool inside = this.isPointInside(this.TestIntersection.position);
        if(inside != this.lastInside) {
            this.lastInside = inside;
            Debug.Log("Point inside: " + inside.ToString() + " t " + nTime.Ms);
        }
    }

    /// <summary>
    /// Returns -1 when no zone is registered, 1 when the point is in any zone, and 0 otherwise, so
    /// callers can tell "no zones" apart from "outside".
    /// </summary>
    internal static int isPointInsideStatic(Vector3 point) {
        if(zones.isEmpty()) {
            return -1;
        }
        foreach(Parkour_Zone current in zones) {
            if(current.isPointInside(point)) {
                return 1;
            }
        }
        return 0;
    }

    internal bool isPointInside(Vector3 point) {
        Transform transform = base.transform;
        Quaternion rotation = transform.rotation;
        Vector3 localScale = transform.localScale;
        Vector3 position = transform.position;
        // Each face plane's normal points inward, so GetSide is true on the box side. GetSide is
        // strict, so points exactly on a face count as outside. Example: an unrotated zone at the
        // origin with scale (4,2,2) accepts only x strictly between -2 and 2.
        Vector3 half_x = rotation * new Vector3(localScale.x / 2f, 0f, 0f);
        if(!(new Plane(rotation * new Vector3(1f, 0f, 0f), position - half_x).GetSide(point))) {
            return false;
        }
        if(!(new Plane(rotation * new Vector3(-1f, 0f, 0f), position + half_x).GetSide(point))) {
            return false;
        }
        Vector3 half_y = rotation * new Vector3(0f, localScale.y / 2f, 0f);
        if(!(new Plane(rotation * new Vector3(0f, -1f, 0f), position + half_y).GetSide(point))) {
            return false;
        }
        if(!(new Plane(rotation * new Vector3(0f, 1f, 0f), position - half_y).GetSide(point))) {
            return false;
        }
        Vector3 half_z = rotation * new Vector3(0f, 0f, localScale.z / 2f);
        if(!(new Plane(rotation * new Vector3(0f, 0f, -1f), position + half_z).GetSide(point))) {
            return false;
        }
        return (new Plane(rotation * new Vector3(0f, 0f, 1f), position - half_z).GetSide(point));
    }
}
