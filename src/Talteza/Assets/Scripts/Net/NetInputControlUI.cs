/*
 * Maintains a networked player's overhead name plate (a NetPlayerUI cloned from NetChat's
 * template) and minimap icon, both tinted by an optional override color that wins over the input's
 * own color. The static helpers walk InputControl.inputs: UpdateNikNamePositions does so for the
 * name plates, and CheckInputControlsForDisableMiniMapIcon does so when race-event visibility may
 * have changed, delegating to the per-instance methods. The name plate is created lazily on the
 * first successful position update and hidden whenever positioning fails. It is destroyed on
 * OnDestroy and on a name change, so a later update builds a new one.
 */
using System;
using UnityEngine;

public class NetInputControlUI : MonoBehaviour
{
    public NetInputControl netInput;
    NetPlayerUI cretaedPlayerUI;
    MiniMap_Icon icon;
    /// <summary>
    /// While true, overrideColor replaces netInput.color in GetColor; both change only through
    /// SetOverrideColor.
    /// </summary>
    bool isOverrideColor;
    Color overrideColor;
    /// <summary>
    /// Set by the current race event. While true the icon is destroyed and the name plate stays
    /// hidden unless chat text is shown or the name is force-shown.
    /// </summary>
    bool isHideIconAndNikName;
    internal bool isShowChatText;
    /// <summary>
    /// Frame time when ForceShowNikName ran; 0 means no forced display.
    /// </summary>
    private float forceShowNikName_TimeStart;

    private void OnDestroy()
    {
        if ( cretaedPlayerUI )
        {
            Destroy( cretaedPlayerUI.gameObject );
        }
        cretaedPlayerUI = null;
    }

    internal void SetOverrideColor( bool set, Color color )
    {
        // Skips re-tinting and re-texting when neither flag nor color changed.
        if( isOverrideColor == set && color == overrideColor )
            return;

        isOverrideColor = set;
        overrideColor = color;

        Color c = this.GetColor();
        if( icon )
        {
            icon.color = c;
            icon.UpText();
        }

        if( cretaedPlayerUI )
        {
            cretaedPlayerUI.SetColor( c );
        }

        ApplyOverrideColorForPlayerControl();
    }

    internal void ApplyOverrideColorForPlayerControl()
    {
        PlayerControl pl = netInput.input.currentPlayer;

        if( pl )
        {
            // Fresnel uses the override color at alpha 0.8 and is enabled only when the override
            // is on and this is not the local current player.
            Color c = overrideColor;
            c.a = 0.8f;
            pl.saveLoad.SetFresnel( isOverrideColor && PlayerControl.curPlyaer != pl, c, 1, 1 );
        }

    }

    internal Color GetColor()
    {
        return isOverrideColor ? overrideColor : netInput.color;
    }

    internal NetPlayerUI GetOrCreatePlayerUI()
    {
        if( !cretaedPlayerUI )
        {
            // The clone lives beside the template, and sibling index 0 puts it first, so later UI
            // siblings draw over it.
            cretaedPlayerUI = Instantiate( NetChat.me.playerUI, NetChat.me.playerUI.transform.parent ) as NetPlayerUI;

            cretaedPlayerUI.transform.SetSiblingIndex( 0 );

            cretaedPlayerUI.SetControl( netInput );
            cretaedPlayerUI.SetColor( GetColor() );
        }
        return cretaedPlayerUI;
    }

    internal void InitMiniMapIcon()
    {
        // An icon is only built on online clients, for remote inputs without authority that have a
        // non-empty name and are not hidden by an event.
        if( isHideIconAndNikName || !NetManager.isOnlineClient || netInput.hasAuthority || String.IsNullOrEmpty( netInput.nikName ) )
            return;

        // GetOrAddComponent makes repeated calls reuse the same icon component.
        icon = nHelp.GetOrAddComponent<MiniMap_Icon>( gameObject );
        icon.infoText = netInput.nikName;

        icon.ShowTextOnMap = true;
        icon.spriteTexture = NetManager.me.onlineUserIcon;
        icon.dontUseShadow = true;

        icon.iconScale = 1.1f;
        icon.color = GetColor();
        icon.useDistanceOpacity = true;
        icon.posFromInput = netInput.input;
        icon.isNeedRotate = true;

        icon.UpText();
    }

    internal void DisableIconByEventIfNeed()
    {
        Net_BaseEvent ev = Net_BaseEvent.curUserInRaceInst;
        if( ev && ev.state != Net_BaseEvent.CurState.Complite )
        {
            // Copies are passed by ref so the event can change them while SetOverrideColor still
            // compares against the old fields.
            bool b_isOverrideColor = isOverrideColor;
            Color b_overrideColor = overrideColor;
            Net_BaseEvent.curUserInRaceInst.isCanShowIconAndNikName( netInput, ref isHideIconAndNikName, ref b_isOverrideColor, ref b_overrideColor );
            SetOverrideColor( b_isOverrideColor, b_overrideColor );
        }
        else
        {
            // Outside a running event everything is shown and the override cleared; black is
            // stored but GetColor ignores it while the flag is false.
            isHideIconAndNikName = false;
            SetOverrideColor( false, Color.black );
        }


        if( !isHideIconAndNikName )
        {
            InitMiniMapIcon();
        }
        else
        {
            // Destroys only the MiniMap_Icon component, not the player's object.
            Destroy( icon );
            icon = null;
        }
    }

    public static void CheckInputControlsForDisableMiniMapIcon()
    {
        if( !NetManager.isOnlineClient )
            return;

        foreach( var inp in InputControl.inputs )
        {
            inp.netInput?.ui.DisableIconByEventIfNeed();
        }
    }

    internal static void UpdateNikNamePositions()
    {
        for( int i = 0; i < InputControl.inputs.Count; i++ )
        {
            NetInputControl input = InputControl.inputs[ i ].netInput;
            if( input )
            {
                input.ui.UpdateNikNamePos();
            }
        }
    }

    public void UpdateNikNamePos()
    {
        // Any failed check hides an existing plate instead of destroying it.
        if( !UpdateNikNamePosImp() && cretaedPlayerUI )
            cretaedPlayerUI.SetActive( false );
    }

    bool UpdateNikNamePosImp()
    {
        bool showNow = isShowChatText;
        // Example: forced at 1000, frame 2000 still shows it, frame 2600 (diff 1600 > 1500) clears
        // it.
        if( forceShowNikName_TimeStart > 0 )
        {
            if( nTime.GameThisFrame - forceShowNikName_TimeStart > 1500 )
            {
                forceShowNikName_TimeStart = 0;
            }
            else
                showNow = true;
        }

        if( !showNow )
            if( !NetChat.canVisibleOnGUI() || isHideIconAndNikName )
                return false;

        // Only remote NetUser inputs with a NetControl get a plate.
        if( netInput.input.type != InputControl.Type.NetUser || !netInput.netControl )  // удаленнный ли это input
            return false;

        if( netInput.netControl.client_dist2cam > NetPlayerUI.maxDist2Cam && !showNow )
            return false;

        Vector3 worldPoint = netInput.netControl.getPosForMiniMap;
        worldPoint.y += 1.8f;


        float screenW = Screen.width;
        float border_leftRight_size = screenW * 0.2f;
        float screenH = Screen.height;
        float border_Top_size = screenH * 0.1f;

        // Scales 0..1 screen coordinates to pixels, keeping z as depth.
        Vector3 screenPoint = nHelp.Mul( Cam.me.WorldToScreenPointScreen01( worldPoint ), new Vector3( screenW, Screen.height, 1 ) );

        // z < 0 means behind the camera. With a width of 1920, x from -384 to 1920 passes, and y
        // may go down to -10% of the height.
        if( screenPoint.z < 0 || screenPoint.x < -border_leftRight_size || screenPoint.x > screenW )
            return false;

        if( screenPoint.y > screenH || screenPoint.y < -border_Top_size )
            return false;

        GetOrCreatePlayerUI();

        // y becomes an offset from the top edge, life is passed as curLive/100, and the player
        // counts as alive while curLive > 0.
        cretaedPlayerUI.UpControlData( screenPoint.x, -Screen.height + screenPoint.y,
                                       netInput.netControl.curLive / 100f, netInput.watchAds,
                                       screenPoint.z, netInput.netControl.curLive > 0, showNow );
        return true;
    }

    public void NikNameChanget()
    {
        if( cretaedPlayerUI )
            Destroy( cretaedPlayerUI.gameObject );
        cretaedPlayerUI = null;

        if( icon )
        {
            icon.infoText = netInput.nikName;
            icon.UpText();
        }
    }

    public void ForceShowNikName()
    {
        forceShowNikName_TimeStart = nTime.GameThisFrame;
    }
}
