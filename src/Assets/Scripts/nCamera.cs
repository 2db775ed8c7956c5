/*
 * Holds camera frustum state: near and far distances, an angle in radians, six planes, a width and
 * height with an alternative pair, projection flags, and three Matrixes snapshots. No code here
 * reads or writes any of it.
 */
using UnityEngine;
using System.Runtime.CompilerServices;


internal class nCamera {
    public nCamera() {
    }
     
    enum CornType {
        NEAR_TOP_RIGHT,
        NEAR_TOP_LEFT,
        NEAR_BOTTOM_LEFT,
        NEAR_BOTTOM_RIGHT,
        FAR_TOP_RIGHT,
        FAR_TOP_LEFT,
        FAR_BOTTOM_LEFT,
        FAR_BOTTOM_RIGHT
    }

    private enum FrustumPlane {
        fr_NEAR,
        fr_FAR,
        fr_LEFT,
        fr_RIGHT,
        fr_TOP,
        fr_BOTTOM
    }

    private float near_dist;
    private float far_dist;

    private float perspective_fov_yaw; // radians


    /// <summary>
    /// One entry per FrustumPlane value.
    /// </summary>
    private Plane[] mFrustumPlanes = new Plane[6];

    private float w; private float h;
    // If is_use_alternative_wh = true;
    private float alternative_w;
    private float alternative_h;
    private bool is_use_alternative_wh      = false;

    private bool is_perspective;
    private bool is_orthographic;


    private struct Matrixes {
        private Matrix4x4 v;
        private Matrix4x4 p;
        private Matrix4x4 vp;
        private Matrix4x4 vp_invert;
        private Matrix4x4 vp_flip_y;

    }

    Matrixes cur;
    Matrixes last;
    // basically use this;
    Matrixes actual;




}
