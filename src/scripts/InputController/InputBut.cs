/*
 * Merges keyboard and mouse, touch and joystick into one float per But entry for an InputControl,
 * and turns value changes into start, change and end events for the current Control and its
 * parent. mUpdate polls each button in priority order: the keyboard first, then touch if that gave
 * zero, then the joystick if the value is still zero. A value above 0.3 counts as pressed. When
 * the InputControl's netInput has authority, changes are forwarded through it except for a few
 * local-only buttons. Camera axes are summed from mouse, right stick and touch, and D-pad values
 * are added onto the human movement buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputBut : MonoBehaviour
{
    /// <summary>
    /// When set, mUpdate writes 0 to every button, which ends any held press through the usual
    /// events.
    /// </summary>
    internal bool isInputBlocked;
    internal JoyStick inputFromJoy;

    public InputControl input;
    /// <summary>
    /// For example, an analog value of 0.25 is recorded but does not count as pressed.
    /// </summary>
    class KeyValue
    {
        internal KeyCode keyBoardKode;
        internal float value;
        internal bool isPressed { get { return value > 0.3f; } private set { } }
    }
    /// <summary>
    /// Indexed by (int)But, so Count must remain the last enum entry.
    /// </summary>
    KeyValue[] ButValue = new KeyValue[ ( int )But.Count ];
    public bool isJoyInput = true;
    public bool isInputKeyBoard = true;
    internal Vector2 dPadValue;

    public const string mouseX = "Mouse X";
    public const string mouseY = "Mouse Y";

    public enum But
    {
        Unknown,
        Camera,
        EnterToVehice,
        VehicleBegin,
        Car_Gaz, Car_Tormoz, Car_Left, Car_Right, Car_Fire, Car_Weapone, Car_HandBreak, Car_Nitro,
        HumanBegin, Human_Up, Human_Down, Human_Left, Human_Right, Human_Fire, Human_Weapone, Human_Jump, Human_Walk, HumanEnd,
        CarShop, Ditonator, Car_Mine, Car_Respaum, OnlineListPlayers, Car_Horn, Car_ForkLiftUp, LockUnlock, Human_ReloadWeapone, Count
    }
    public List<IEvent> events = new List<IEvent>();

    public interface IEvent
    {
        void EventButStart( But but, InputControl state );
        void EventButEnd( But but, InputControl state );
        void EventButChange( But but, InputControl state );
    }
    public bool lastFromMouse = true;
    internal Move2Point move2point;

    public struct Move2Point
    {
        public bool enabled;
        public Vector3 point;
        public float ange_dead_zone;
    }

    /// <summary>
    /// Skips unchanged requests so netInput only receives real changes.
    /// </summary>
    internal void SetMoveToPoint( bool set_enable, Vector3 point = default, float set_ange_dead_zone = 0f )
    {
        if ( move2point.enabled == set_enable && move2point.point == point && move2point.ange_dead_zone == set_ange_dead_zone )
            return;
        move2point.enabled = set_enable;
        move2point.point = point;
        move2point.ange_dead_zone = set_ange_dead_zone;

        if ( !!input.netInput )
        { input.netInput.SetMove2Point( move2point ); }
    }

    private static Touchs touchs { get { return GameUI. me.touchs; } }

    /// <summary>
    /// Key codes come from saved settings when SettingsValues.me exists, and from defaults
    /// otherwise. This must run before mUpdate reads ButValue.
    /// </summary>
    private void Awake()
    {
        input = GetComponent<InputControl>();
        for ( int i = 0; i < ( int )But.Count; i++ )
        {
            ButValue[ i ] = new KeyValue() { keyBoardKode = SettingsValues.me != null ? SettingsValues.me.keyboard.GetCode( ( But )i ) : InputButHelps.DefKey( ( But )i ) };
        }
    }

    internal void SetButKeyCode( But but, KeyCode setkeyCode )
    {
        ButValue[ ( int )but ].keyBoardKode = setkeyCode;
    }

    /// <summary>
    /// Does nothing for a networked input without authority. An open MenuEsc blocks input the same
    /// way isInputBlocked does.
    /// </summary>
    internal void mUpdate()
    {
        if ( input.netInput && !input.netInput.hasAuthority )
            return;
        if ( !isInputKeyBoard && !isJoyInput && !touchs )
            return;

        bool isBlocked = isInputBlocked || MenuEsc.me;
        for ( int i = 0; i < ( int )But.Count; i++ )
        {
            But but = ( But )i;
            KeyValue val = ButValue[ i ];

            float set = 0;
            if ( !isBlocked )
            {
                if ( isInputKeyBoard && InputButHelps.isButForKeyboard( but ) )
                    set = GetInputKey( val, i );

                // Each later source is consulted only when the earlier ones produced roughly zero.
                if ( Mathf.Abs( set ) < Mathf.Epsilon && touchs != null )
                    set = touchs.GetPressedValue( ( But )i );


                if ( isJoyInput && Mathf.Abs( set ) < Mathf.Epsilon && InputButHelps.isButForJoyStick( but ) )
                    set = JoyStick.GetValue( ( But )i, inputFromJoy );
            }

            OwnerSetButValue( i, set );

        }
    }

    /// <summary>
    /// Only real changes go on to the network, and only from the side with authority.
    /// </summary>
    private void OwnerSetButValue( int butIndex, float set )
    {
        if ( !ButChange( butIndex, set ) )
            return;
        if ( !!input.netInput && input.netInput.hasAuthority )
        {
            if ( isNeedSend2ServerButChange( ( But )butIndex ) )
            {
                input.netInput.ButChanget( butIndex, set );


            }
        }

    }

    /// <summary>
    /// Every button except the four listed here is sent.
    /// </summary>
    bool isNeedSend2ServerButChange( But but )
    {
        int ind = ( int )but;
        if ( but == But.Car_Respaum )
            return false;
        if ( but == But.Car_Weapone )
            return false;
        if ( but == But.Human_Weapone )
            return false;
        if ( but == But.LockUnlock )
            return false;

        return ( ind <= ( int )But.VehicleBegin || true ) ? true : false;
    }

    /// <summary>
    /// Events fire in the order start, change, end. Going from 0 to 1 raises Start then Change,
    /// going from 1 to 0.2 raises Change then End, and going from 0.1 to 0.2 raises only Change. It
    /// returns false without events when the value is unchanged.
    /// </summary>
    internal bool ButChange( int butIndex, float set )
    {
        KeyValue val = ButValue[ butIndex ];
        if ( Mathf.Abs( val.value - set ) < Mathf.Epsilon )
            return false;

        bool wasPreessed = val.isPressed;
        val.value = set;
        if ( !wasPreessed && val.isPressed )
            EventButStart( ( But )butIndex );
        EventButChange( ( But )butIndex );
        if ( wasPreessed && !val.isPressed )
            EventButEnd( ( But )butIndex );

        return true;
    }

    /// <summary>
    /// Returns 0 while any DisablePlayerInput exists. For mouse buttons, touches block input, and a
    /// new press over weapon UI is ignored. A press that is not yet held must begin this frame
    /// (GetKeyDown), and once pressed it stays on while held (GetKey).
    /// </summary>
    private float GetInputKey( KeyValue kv, int typeOfButton )
    {
        if ( DisablePlayerInput.CountCreated > 0 )
            return 0;
        KeyCode kod = kv.keyBoardKode;
        bool isMouseBut = false;
        if ( ( int )kod >= ( int )KeyCode.Mouse0 && ( int )kod <= ( int )KeyCode.Mouse6 )
        {
            if ( Input.touchCount > 0 )
                return 0;

            if ( !kv.isPressed && WeaponeUI_Tool.isMouseIntersect( Input.mousePosition ) )
                return 0;

            isMouseBut = !kv.isPressed;
        }

        // Input is also suppressed while chat is typing, and while camera rotation is off except
        // for the two weapon buttons.
        bool rotateCamEnable = Cam.canRotCam;
        if ( typeOfButton == ( int )InputBut.But.Human_Weapone || typeOfButton == ( int )InputBut.But.Car_Weapone ) rotateCamEnable = true;

        return ( ( isMouseBut ? Input.GetKeyDown( kod ) : Input.GetKey( kod ) ) && !NetChat.nowTyping && rotateCamEnable ) ? 1 : 0;
    }
    public void SetValExternal( But but, float val )
    {
        OwnerSetButValue( ( int )but, val );
    }

    /// <summary>
    /// A positive D-pad x adds to Human_Left and a negative one to Human_Right. A D-pad of (0.5, 0)
    /// therefore adds 0.5 to Human_Left.
    /// </summary>
    public float GetVal( But but )
    {
        float v = ButValue[ ( int )but ].value;
        if ( but == But.Human_Left )
            v += ( dPadValue.x > 0 ) ? dPadValue.x : 0;
        else if ( but == But.Human_Right )
            v += dPadValue.x < 0 ? Mathf.Abs( dPadValue.x ) : 0;
        else if ( but == But.Human_Up )
            v += dPadValue.y > 0 ? dPadValue.y : 0;
        else if ( but == But.Human_Down )
            v += dPadValue.y < 0 ? Mathf.Abs( dPadValue.y ) : 0;
        return v;
    }

    /// <summary>
    /// Left minus right, so a positive result means left.
    /// </summary>
    public float GetHorizontal()
    {
        return GetVal( But.Human_Left ) - GetVal( But.Human_Right );
    }
    public float GetVertical()
    {
        return GetVal( But.Human_Up ) - GetVal( But.Human_Down );
    }

    public bool isPressed( But but )
    {
        return ButValue[ ( int )but ].isPressed;
    }

    /// <summary>
    /// The current control receives the event first and its parent second. The Start, End and
    /// Change dispatchers all follow this same order.
    /// </summary>
    public void EventButStart( But but )
    {
        Control control = input.current;
        if ( control )
        {
            control.EventButStart( but, input );
            if ( control.parent_control )
                control.parent_control.EventButStart( but, input );
        }
    }

    public void EventButEnd( But but )
    {
        Control control = input.current;
        if ( control )
        {
            control.EventButEnd( but, input );
            if ( control.parent_control )
                control.parent_control.EventButEnd( but, input );
        }
    }

    public void EventButChange( But but )
    {
        Control control = input.current;
        if ( control )
        {
            control.EventButChange( but, input );
            if ( control.parent_control )
                control.parent_control.EventButChange( but, input );

        }
    }

    /// <summary>
    /// Mouse input is scaled by 1.3 and is read only while the app has focus, and only in the
    /// editor or without touch. The right stick's horizontal axis counts double, and touch camera
    /// velocity is added last. Mouse movement clears JoyStick.lastJoy, and lastFromMouse is set
    /// from that.
    /// </summary>
    internal float GetAxis( bool isHorizontal )
    {
        if ( DisablePlayerInput.CountCreated > 0 )
            return 0;
        bool s = Application.isEditor || !touchs;
        float to_return = 0;

        bool hor = isHorizontal;

        if ( isInputKeyBoard && s )
        {
            float inp = Nuligine.nowInFocus ? Input.GetAxis( hor ? mouseX : mouseY ) * 1.3f : 0;
            if ( !hor )
            {
                if ( SettingsValues.Touches.InvMouseY.isInvert )
                    inp = -inp;
            }
            if ( Mathf.Abs( inp ) > Mathf.Epsilon )
                JoyStick.lastJoy = false;
            to_return += inp;
        }

        if ( isJoyInput )
        {
            float s_mul = hor ? 2 : 1;
            to_return += JoyStick.GetValue( hor ? JoyStick.But.R_Stick_X_p : JoyStick.But.R_Stick_Y_p, inputFromJoy ) * s_mul;

            to_return -= JoyStick.GetValue( hor ? JoyStick.But.R_Stick_X_m : JoyStick.But.R_Stick_Y_m, inputFromJoy ) * s_mul;

        }

        if ( touchs )
        {
            to_return += hor ? touchs.camRotVelocity.x : touchs.camRotVelocity.y;
        }

        lastFromMouse = !JoyStick.lastJoy;
        if ( isHorizontal )
        {
            Weapone ws = input.currentPlayer ? input.currentPlayer.selectWeapone : null;
        }

        return to_return;
    }

    /// <summary>
    /// Same sum as GetAxis, but it ignores the instance source flags, always adds the right stick
    /// with no joystick source, and leaves lastFromMouse alone.
    /// </summary>
    internal static float GetAxisStatic( bool isHorizontal )
    {
        bool s = Application.isEditor || ( !touchs );
        float to_return = 0;

        bool hor = isHorizontal;
        {
            if ( s )
            {
                float inp = Nuligine.nowInFocus ? Input.GetAxis( hor ? mouseX : mouseY ) * 1.3f : 0;
                if ( !hor )
                {
                    if ( SettingsValues.Touches.InvMouseY.isInvert )
                        inp = -inp;
                }
                if ( Mathf.Abs( inp ) > Mathf.Epsilon )
                    JoyStick.lastJoy = false;
                to_return += inp;
            }

            {
                float s_mul = hor ? 2 : 1;
                to_return += JoyStick.GetValue( hor ? JoyStick.But.R_Stick_X_p : JoyStick.But.R_Stick_Y_p, null ) * s_mul;

                to_return -= JoyStick.GetValue( hor ? JoyStick.But.R_Stick_X_m : JoyStick.But.R_Stick_Y_m, null ) * s_mul;

            }

            if ( touchs )
            {
                to_return += hor ? touchs.camRotVelocity.x : touchs.camRotVelocity.y;
            }
        }

        return to_return;
    }

    /// <summary>
    /// Below 2 km/h the value is 0. Otherwise the speed is clamped to 2..20 and divided by 20, so
    /// 10 gives 0.5 and 30 gives 1. Speeds under 6 give values below 0.3, which GetVal returns but
    /// isPressed does not report.
    /// </summary>
    internal void SetMoveSpeed( float speed_km_h )
    {
        if ( speed_km_h < 2 )
        {
            SetValExternal( But.Human_Up, 0 );
            return;
        }
        speed_km_h = Mathf.Clamp( speed_km_h, 2, 20 ) / 20;
        SetValExternal( But.Human_Up, speed_km_h );
    }
}
