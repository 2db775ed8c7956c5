/*
 * Wraps a chased target's Transform and, on each read, resolves the Control on it and the object
 * that Control currently drives, so a target inside a vehicle reports the vehicle's body, speed
 * and position. HasControl does that lookup and caches m_control and _playerControl; most
 * properties call it first and fall back to the Transform, null or zero when it fails.
 * GetNearPoints derives four points around the controlled body's bounds for the car chase logic.
 */
using System;
using UnityEngine;


//Преследуемая цель для патрульного
[Serializable]
public class AI_Target
{
    [SerializeField] private Transform _transform;
    public Control m_control { get; private set; }
    private PlayerControl _playerControl;

    /// <summary>
    /// Null without a control; otherwise the body of the driven object.
    /// </summary>
    public Rigidbody Body
    {
        get
        {
            if (!HasControl)
            {
                return null;
            }
            return m_control.body;
        }
    }

    /// <summary>
    /// Horizontal speed only, since the vertical part of the linear velocity is dropped.
    /// </summary>
    public float Speed
    {
        get
        {
            if (!HasControl)
            {
                return 0;
            }
            var v = m_control.body_linear.xz().magnitude;
            return v;
        }
    }

    public GameObject GO
    {
        get
        {
            if (!HasControl)
            {
                return _transform.gameObject;
            }
            return m_control.body.gameObject;
        }
    }
    
    public bool IsCarControl
    {
        get
        {
            if (!HasControl)
            {
                return false;
            }
            // True when the driven object is a CarControl, so a person inside a car counts as a
            // car.
            return m_control as CarControl;
        }
    }

    public bool IsDead => !HasControl || m_control.isDead;

    /// <summary>
    /// Does a GetComponent on each read and refreshes m_control, so the other properties follow the
    /// target into and out of vehicles.
    /// </summary>
    public bool HasControl
    {
        get
        {
            if (!_transform)
            {
                return false;
            }

            var control = _transform.GetComponent<Control>();
            if (!control || !control.input)
            {
                return false;
            }
            if (control.input == null)
            {
                return false;
            }
            _playerControl = control as PlayerControl;
            m_control = control.input.currentOrParent;
            return true;
        }
    }

    /// <summary>
    /// Returns the cached control once found; otherwise looks it up on the Transform without
    /// needing input.
    /// </summary>
    public PlayerControl GetPlayerControl
    {
        get
        {
            if (_playerControl)
            {
                return _playerControl;
            }
            if (!_transform)
            {
                return null;
            }
            var control = _transform.GetComponent<Control>();
            if (!control)
            {
                return null;
            }

            _playerControl = control as PlayerControl;
            return _playerControl;
        }
    }

    /// <summary>
    /// Raises the aim point 0.6 for cars and 1.2 for other controlled targets; a bare Transform is
    /// aimed at as is.
    /// </summary>
    public Vector3 AimPosition
    {
        get
        {
            Vector3 aimOffset = Position;
            if (IsCarControl)
            {
                aimOffset = aimOffset + new Vector3(0, 0.6f, 0);
            }
            else if(HasControl)
            {
                aimOffset = aimOffset + new Vector3(0, 1.2f, 0);
            }
            return aimOffset;
        }
    }

    public bool HasTarget => _transform != null;

    public Transform Trfm
    {
        get => _transform;
        set => _transform = value;
    }
    /// <summary>
    /// Vector3.zero when there is neither a control nor a Transform.
    /// </summary>
    public Vector3 Position
    {
        get {
            if (HasControl)
            {
                return m_control.body_pos;
            }
            if (_transform)
            {
                return _transform.position;
            }
            return Vector3.zero;
        }
    }

    /// <summary>
    /// A null argument leaves the current Transform in place, because SetNewTarget ignores null.
    /// </summary>
    public AI_Target(Transform transform = null)
    {
        //если создаётся пустой объект, то искомая цель импользуется существующая
        SetNewTarget(transform);
    }

    public AI_Target(Control control = null)
    {
        SetNewTarget(control);
    }

    public AI_Target()
    {
    }

    public Vector3 GetDirToCenterTarget(Vector3 player)
    {
        var toTarget = (AimPosition - player).normalized;
        return toTarget;
    }

    public float GetDistToTarget(Vector3 player)
    {
        return (Position - player).fast_length();
    }

    /// <summary>
    /// True for a null wrapper or one without a Transform.
    /// </summary>
    public static bool operator !(AI_Target a)
    {
        return a == null || !a.HasTarget;
    }

    /// <summary>
    /// Reused on each call, so every caller receives the same array.
    /// </summary>
    private Vector3[] _nearPoints = new Vector3[4];
    /// <summary>
    /// Null without a control or when the bounds center is exactly zero. Index 0 is half the length
    /// plus 1 ahead, 1 the same distance behind, and 2 and 3 are half the width plus 1.2 out to the
    /// left and right, 0.9 forward. All points are 0.4 up. With a bounds length of 4.5, the front
    /// point is 3.25 ahead.
    /// </summary>
    public Vector3[] GetNearPoints()
    {
        if (!HasControl)
        {
            return null;
        }

        Bounds bounds = m_control.bounds;
        if (bounds.center == Vector3.zero)
        {
            Debug.LogError("Не найдены bounds.");
            return null;
        }
        float boundsSX = bounds.size.x/2;
        float boundsSZ = bounds.size.z/2;

        Vector3 up = Vector3.up*0.4f;
        Vector3 right = Body.transform.right;
        Vector3 fwd = Body.transform.forward;
        Vector3 dirRL = right * boundsSX;
        Vector3 dirFB = fwd * boundsSZ;

        Vector3 pos0 = Position + dirFB + fwd + up;
        Vector3 pos1 = Position - dirFB - fwd + up;
        
        _nearPoints[0] = pos0;
        _nearPoints[1] = pos1;
        
        Vector3 pos5 = Position + dirRL + right*1.2f + fwd*0.9f + up;

        Vector3 pos3 = Position - dirRL - right*1.2f + fwd*0.9f + up;

        _nearPoints[2] = pos3;
        _nearPoints[3] = pos5;

        return _nearPoints;
    }

    /// <summary>
    /// Null is ignored, keeping the previous Transform.
    /// </summary>
    public void SetNewTarget(Transform transform)
    {
        if (transform != null)
        {
            _transform = transform;
        }
    }

    public void SetNewTarget(Control control)
    {
        if (control != null)
            _transform = control.transform;
    }
}
