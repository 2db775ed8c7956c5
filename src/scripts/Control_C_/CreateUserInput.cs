/*
 * In single-player, waits until the ground under the camera has loaded and then gives the user
 * input a controllable character. It either reuses the Control stored in
 * Nuligine.g_createControlFrom or creates a human through ControlArray, seated in that control
 * when it is a car. Update retries on every frame while the static controlCreated is false, and
 * for online clients and servers it just marks the work done. NeedCreate resets the flag and runs
 * Update at once. GroundLoader calls AlignInEditorIfNeed when its first item appears, so an editor
 * player placed before the ground existed can be dropped onto it.
 */
using UnityEngine;

public class CreateUserInput : MonoBehaviour
{
    internal static CreateUserInput me;


    private bool wasAlignInEditor;
    /// <summary>
    /// Static, so NeedCreate can reset it before an instance exists.
    /// </summary>
    private static bool controlCreated;
    private ControlArray.ControlItem itemForLoad;
    /// <summary>
    /// Captured in both Awake and Start, so the original spawn point survives later moves of that
    /// control.
    /// </summary>
    private Vector3 posCreatedFrom;
    private int skipUpFrames; 
    private void Awake()
    {
        me = this;
        if ( Nuligine.g_createControlFrom )
            posCreatedFrom = Nuligine.g_createControlFrom.transform.position;
        // On a server the component is disabled, so Update never creates a player there.
        if ( NetManagerTools.isCommandLineArgHaveServerStr() || ( Platform.isServerProject_InEditor() ) )
        {
            enabled = false;
            return;
        }
    }

    void Start()
    {
        if ( Nuligine.g_createControlFrom )
            posCreatedFrom = Nuligine.g_createControlFrom.transform.position;
        if ( !NetManager.isSingleMode && !NetManager.isServer && !NetManager.isOnlineClient )
            NetManager.me.StartSingleMode();
    }

    /// <summary>
    /// Looks the component up on Nuligine.me when none has registered, re-enables it unless this is
    /// a server, and runs Update immediately instead of waiting a frame.
    /// </summary>
    internal static void NeedCreate()
    {
        controlCreated = false;
        if ( !me )
            me = Nuligine.me.GetComponent<CreateUserInput>();
        if ( me )
        {
            if ( !NetManagerTools.isCommandLineArgHaveServerStr() && !( Platform.isServerProject_InEditor() ) )
                me.enabled = true;
            if ( me.enabled )
                me.Update();
        }
    }

    /// <summary>
    /// The camera, weapon and save-load steps run on every pass while the flag is still false, not
    /// only on the pass that created the player.
    /// </summary>
    void Update()
    {
        if ( !controlCreated )
        {
            if ( NetManager.isOnlineClient || NetManager.isServer )
            {
                controlCreated = true;

                return;
            }

            TryCreatePlayer();
            PlayerControl uspas = PlayerControl.curPlyaer;
            if ( uspas )
                uspas.UpUserCamera( true );
            PlayerWeaponesOwn.me.StartSinglMode();
            PlayerSaveLoad psl = PlayerControl.curPlyaer?.GetComponent<PlayerSaveLoad>();
            if ( psl )
                psl.Load(); // single mode, need to load manualy
        }
    }

    /// <summary>
    /// Returns without doing anything until the ground under the camera is loaded, single mode is
    /// active, and an input exists, so Update keeps retrying.
    /// </summary>
    private void TryCreatePlayer()
    {
        if ( !GroundLoader.underCamLoaded )
            return;
        if ( !NetManager.isSingleMode )
            return;


        Control a = Nuligine.g_createControlFrom;


        InputControl input = GetInput();
        if ( !input )
            return;

        CarControl prevCarContol = null;
        // A stored player control is reused directly. A stored car is remembered so the new human
        // can be parented to it.
        if ( a )
        {
            a.gameObject.SetActive( true );
            if ( a.GetComponent<PlayerControl>() != null )
            {
                controlCreated = true;
                input.SetCurrent( a );
                InitPosForCreatedPlayer( a );
            }
            else if ( a.GetComponent<CarControl>() )
            {
                prevCarContol = a.GetComponent<CarControl>();
            }
        }

        if ( controlCreated )
            return;

        TrafficItem item = GetCreateFromControlPlayer();
        if ( !item )
            return;

        PlayerControl created = item.GetComponent<PlayerControl>();
        created.transform.ResetLocal();
        GetInput().SetCurrent( created );
        RandomView rw = created.GetComponent<RandomView>();
        if ( rw != null )
            rw.ChangeView( false );

        if ( prevCarContol )
        {
            created.SetParentControl( prevCarContol );
            prevCarContol.body.position = posCreatedFrom;
        }
        else
        {
            InitPosForCreatedPlayer( created );
        }
        // Uses the implicit bool conversion of a Unity object, which is true while the created
        // control is alive.
        controlCreated = created;
    }

    /// <summary>
    /// A real game uses SpawnPos. Otherwise the code casts a ray down up to 3000 units from the
    /// last editor camera position, and a hit sets wasAlignInEditor so AlignInEditorIfNeed will not
    /// move the player again. A stored creation position overrides both.
    /// </summary>
    private void InitPosForCreatedPlayer( Control created )
    {
        if ( Nuligine.RealGame )
        {
            SpawnPos.InitPos( created, true );
            return;
        }

        Vector3 usePos = Nuligine.me.lastEditorCamPos + OffsetManager.globalToLocalAdd;
        RaycastHit hit = new RaycastHit();
        if ( hPhysics.RaycastNoTriggers( new Ray( usePos, Vector3.down ), ref hit, 3000, created.body ) )
        {
            wasAlignInEditor = true;
            usePos = hit.point;
        }
        if ( Nuligine.g_createControlFrom )
            usePos = posCreatedFrom;
        Debug.Log( "PosCreatePlayer, usePos: " + usePos );
        created.SetPosAndRot( usePos, Quaternion.identity );


    }

    /// <summary>
    /// Returns null until the chosen item reports that it has loaded, which makes TryCreatePlayer
    /// retry on later frames.
    /// </summary>
    private TrafficItem GetCreateFromControlPlayer()
    {
        itemForLoad = SeletTraficItem();

        if ( itemForLoad != null && itemForLoad.isLoaded() )
        {
            return ControlArray.byType( ControlArray.Type.Human ).GetOrCreateByName( itemForLoad.name );
        }
        return null;
    }

    /// <summary>
    /// VR always asks for "Girl02". A found item starts loading here, and later calls check
    /// isLoaded.
    /// </summary>
    private static ControlArray.ControlItem SeletTraficItem()
    {
        ControlArray.ControlItem ret;
        if ( hVR.isVrMode )
            ret = ControlArray.byType( ControlArray.Type.Human ).GetByName( "Girl02" );
        else
        {
            string[] v = new string[] { "Eric", "David", "suit_F01", "suit_B01", "Barney", "Carl", "Fred", "Fred" };
            string name = Nuligine.RealGame ? "Carl" : v[ UnityEngine.Random.Range( 0, v.Length ) ];
            name = "Male";
            ret = ControlArray.byType( ControlArray.Type.Human ).GetByName( name );
            Debug.Log( "CreatUser, name: " + name + " relut " + ( ret != null ? "ok" : "null" ) );
        }
        if ( ret != null )
        {
            ret.LoadControl();
        }
        return ret;
    }

    /// <summary>
    /// Repositions the current control only when no raycast alignment has succeeded yet.
    /// </summary>
    public void AlignInEditorIfNeed()
    {
        if ( NetManager.isServer )
            return;
        if ( !wasAlignInEditor )
            if ( GetInput() && GetInput().current )
                InitPosForCreatedPlayer( GetInput().current );
    }

    /// <summary>
    /// Returns null on a server. Otherwise it creates a User InputControl when none exists and this
    /// component is enabled.
    /// </summary>
    private InputControl GetInput()
    {
        if ( NetManager.isServer )
            return null;

        InputControl ret = InputControl.GetFirstUser();
        if ( !ret && enabled )
            ret = InputControl.Create( "UserInput", InputControl.Type.User );
        return ret;
    }
}
