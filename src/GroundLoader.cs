/*
 * Streams ground tiles on a 200-unit grid around the first camera's position. Update runs only
 * when a countdown expires. It maps the camera position to integer cell coordinates, creates
 * GroundItem records on demand through a dictionary, and asks unloaded cells to load, a few per
 * pass in play mode. The cell under the camera must finish loading before any other cell is
 * touched, and the static flags underCamLoaded and isAllLoaded report that progress to other code.
 * On a server, or while any RequredFullMesh component is enabled, a fixed -20..20 grid is kept in
 * use instead of the camera window. A cloned LOD object gets its own material whose clamp
 * rectangle follows the loaded cell range, and a minimap mesh built from the LOD bounds is drawn
 * through a CommandBuffer.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Rendering;

[ExecuteInEditMode]
public class GroundLoader : MonoBehaviour
{
    /// <summary>
    /// Each enabled instance adds one to the static count, and while count is above zero
    /// GroundLoader.Update switches to full-mesh mode.
    /// </summary>
    [ExecuteInEditMode]
    public class RequredFullMesh : MonoBehaviour
    {
        /// <summary>
        /// Ensures an instance adds at most one to count, so a disable followed by a destroy
        /// subtracts only once.
        /// </summary>
        bool isAdded;
        public string desc;

        public static int count;
        public static GroundLoader.RequredFullMesh forSpline;

        public static bool isRequared { get { return count > 0; } }

        void OnEnable()
        {
            if ( !isAdded )
            {
                isAdded = true;
                count++;
            }
        }
        void OnDestroy()
        {
            // Routes through OnDisable so the isAdded guard keeps count from being lowered twice.
            OnDisable();
        }

        void OnDisable()
        {
            if ( isAdded )
            {
                isAdded = false;
                count--;
            }
        }

        /// <summary>
        /// Returns null when no loader has registered itself in me. Otherwise the component is
        /// added to the loader's own GameObject, and its OnEnable raises count once that object is
        /// active.
        /// </summary>
        public static RequredFullMesh CretaeInstance( string desk, bool loadAllImmediatly )
        {
            if ( !me )
                return null;

            RequredFullMesh out_instance = GroundLoader.me.gameObject.AddComponent<RequredFullMesh>();
            out_instance.desc = desk;
            return out_instance;
        }

    }


    /// <summary>
    /// Set in Awake and again on every Update, so it points at the loader that ran most recently.
    /// </summary>
    public static GroundLoader me;
    /// <summary>
    /// World units per grid cell, used both for cell lookup and for the LOD clamp rectangle.
    /// </summary>
    const float stepSize = 200f;
    internal List<GroundItem> items = new List<GroundItem>();
    /// <summary>
    /// Stays at 120 until QualitySettings.lodBias moves more than 0.001 away from lastLodBias,
    /// which starts at 1.
    /// </summary>
    int addDist = 120;
    public bool canLoad = true;
    float lastLodBias = 1f;
    Dictionary<int, GroundItem> itemsMap = new Dictionary<int, GroundItem>();
    internal static float dist2clearItem = 5f;
    internal static bool isAllLoaded = true;
    internal static bool underCamLoaded = true;
    Material lodMaterial;
    public Material emptyMat;

    struct Lod
    {
        internal Mesh mesh;
        internal Material mat;
        internal Transform tr;
        internal int matForwardIndex;
    }
    Lod slod;
    /// <summary>
    /// Countdown that throttles Update. Setting it to 0 forces work on the next call.
    /// </summary>
    int skipUpCount;

    void Awake()
    {
        me = this;
        isAllLoaded = false;
        underCamLoaded = false;

        // The value is in megabytes. When it is not positive, the default of 5 is kept.
        if ( SystemInfo.systemMemorySize > 0 )
        {
            if ( SystemInfo.systemMemorySize < 1600 || Application.isEditor )
            {
                dist2clearItem = 1f;
                return;
            }

            if ( SystemInfo.systemMemorySize < 2600 )
                dist2clearItem = 3f;
        }
    }
    void Start()
    {
        CreateLod();
    }

    /// <summary>
    /// Resets the cached clamp range to a sentinel so the next CheckLodMat always reapplies it.
    /// Clearing wasStartLoad makes the next Update run Clear and CreateLod again.
    /// </summary>
    public void Clear()
    {
        foreach ( var i in items )
        {
            i.Clear();
        }
        items.Clear();
        skipUpCount = 0;
        lastX = lastX2 = lastZ = lastZ2 = -999999;
        lodMaterial = null;

        // Walks children backwards because DestroyImmediate removes each one from the list
        // immediately.
        for ( int i = transform.childCount - 1; i >= 0; i-- )
            DestroyImmediate( transform.GetChild( i ).gameObject );

        lod = null;
        if ( transform.childCount > 0 )
            Debug.Log( "Clear Ground, child count: " + transform.childCount );


        // Second pass removes any renderer objects still left anywhere below the loader.
        foreach ( var i in GetComponentsInChildren<MeshRenderer>( true ) )
        {
            DestroyImmediate( i.gameObject );
        }
        wasStartLoad = false;

    }

    /// <summary>
    /// Refreshes camera data and zeroes the countdown so this Update call does real work
    /// immediately instead of after up to 30 calls.
    /// </summary>
    internal void CamWasMovedFar()
    {
        hCamera.UpdateCamerasInfo();
        skipUpCount = 0;
        Update();
    }
    /// <summary>
    /// Static, so it is shared by every loader. The first Update after a scene start or a Clear
    /// rebuilds the LOD objects.
    /// </summary>
    static bool wasStartLoad;
    void Update()
    {
        if ( !wasStartLoad )
        {
            Clear();
            CreateLod();
            wasStartLoad = true;
        }

        me = this;
        // After work, the countdown is reset to 30. The next 29 calls return early and the 30th
        // runs, because --1 gives 0, which fails the test.
        if ( --skipUpCount > 0 )
            return;
        skipUpCount = 30;
        int sz = UpAddDist();

        Vector3 pos = hCamera.firstCamGlobalPos;
        int cx = PosToInt( pos.x );
        int cz = PosToInt( pos.z );
        GroundItem underCam = ItemIA( cx, cz );

        underCamLoaded = isAllLoaded = true;

        // While the camera's own cell is unloaded, only that cell is loaded, and the method
        // returns before any other cell is loaded or removed. The zeroed countdown makes it check
        // again on the next frame.
        if ( underCam != null && !underCam.isLoaded )
        {
            skipUpCount = 0;
            underCamLoaded = isAllLoaded = fullMeshLoaded = false;
            underCam.LoadIfNeed( true );

            return;
        }
        int minX = PosToInt( pos.x - sz );
        int maxX = PosToInt( pos.x + sz );
        int minZ = PosToInt( pos.z - sz );
        int maxZ = PosToInt( pos.z + sz );

        bool isFullMeshMode = NetManager.isServer || GroundLoader.RequredFullMesh.isRequared;

        if ( isFullMeshMode && fullMeshLoaded )
        {

            return;
        }
        // All items are marked as used in full mode. Otherwise all flags are cleared, and ItemIA
        // sets them again only for cells inside the window scanned below.
        if ( isFullMeshMode )
        {
            for ( int i = 0; i < items.Count; i++ )
            {
                items[ i ].nowVisibledAndUsed = true;
            }
        }
        else
        {
            for ( int i = 0; i < items.Count; i++ )
            {
                items[ i ].nowVisibledAndUsed = false;
            }
        }



        if ( !canLoad )
        {

            return;
        }


        // Full mode scans a fixed 41 by 41 block of cells (1681 in all), whatever the camera
        // position.
        if ( isFullMeshMode )
        {
            minX = -20;
            maxX = 20;

            minZ = -20;
            maxZ = 20;
        }

        fullMeshLoaded = false;
        // The counter is decremented before the test, so a pass loads at most 4 cells in play mode
        // and 499 in the editor.
        int MaxPerOneFrame = Application.isPlaying ? 5 : 500;


        for ( int x = minX; x <= maxX; x++ )
        {
            for ( int z = minZ; z <= maxZ; z++ )
            {
                GroundItem item = ItemIA( x, z );
                // Any unloaded cell in range clears isAllLoaded and zeroes the countdown, so
                // loading continues on the next frame.
                if ( !item.isLoaded )
                {
                    isAllLoaded = false;
                    skipUpCount = 0;
                    if ( --MaxPerOneFrame > 0 )
                    {
                        item.LoadIfNeed();

                    }
                }
            }
        }

        // Cleanup runs only once nothing in range is pending, or in full mode. Unused items that
        // are not loaded are removed from both the list and the map, and i-- keeps the index on
        // the element that shifted into the freed slot.
        if ( isAllLoaded || isFullMeshMode )
        {
            Vector2 cp = new Vector2( cx, cz );
            for ( int i = 0; i < items.Count; i++ )
            {
                var it = items[ i ];
                it.UpdateVisible( ref cp );

                if ( !it.nowVisibledAndUsed )
                {
                    if ( !it.isLoaded )
                    {
                        items.RemoveAt( i-- );
                        itemsMap.Remove( it.id );
                        itemsCount = items.Count;
                        mEditorUtility.SetDirty( this );
                    }

                }
            }
            CheckLodMat( minX, maxX, minZ, maxZ );
        }

        // True only when full mode finished with nothing pending. This is what makes the early
        // return on later passes take effect.
        fullMeshLoaded = isAllLoaded && isFullMeshMode;
    }

    internal void UnloadUnusedCaches()
    {
        for ( int i = 0; i < items.Count; i++ )
        {
            items[ i ].ClearIfNotVisible();
        }
    }

    /// <summary>
    /// A lodBias of 2 gives 100 + (int)(150 * 2 * 0.9) = 370. The result is then raised to 250
    /// while Race.cur exists, and to GroundDistPhysicsOverride.ActualMaxMinDist if that is larger.
    /// </summary>
    private int UpAddDist()
    {
        float delta = Mathf.Abs( lastLodBias - QualitySettings.lodBias );
        if ( delta > 0.001f )
        {
            lastLodBias = QualitySettings.lodBias;
            addDist = 100 + ( int )( 150 * lastLodBias * 0.9f );
        }

        int sz = addDist;
        if ( Race.cur && sz < 250 )
            sz = 250;
        if ( sz < GroundDistPhysicsOverride.ActualMaxMinDist )
        {
            sz = GroundDistPhysicsOverride.ActualMaxMinDist;
        }
        return sz;
    }

    int lastX, lastX2, lastZ, lastZ2;

    bool fullMeshLoaded;
    [SerializeField]
    Shader shaderForMiniMap;
    [SerializeField]
    Mesh miniMapMesh;

    /// <summary>
    /// Only reapplies the material when the cell range differs from the one last applied.
    /// </summary>
    private void CheckLodMat( int minX, int maxX, int minZ, int maxZ )
    {
        if ( minX == lastX && maxX == lastX2 && lastZ == minZ && lastZ2 == maxZ )
            return;
        lastX = minX;
        lastX2 = maxX;
        lastZ = minZ;
        lastZ2 = maxZ;

        UpLodMaterial();
    }

    /// <summary>
    /// With m = 85, the clamp reaches 15 units short of the outer edges of the outermost cells,
    /// shifted by the origin offset. For cells -1..1 at zero offset, x runs from -285 to 285. The
    /// vector holds (minX, maxX, minZ, maxZ).
    /// </summary>
    internal void UpLodMaterial()
    {
        if ( !lodMaterial )
            return;

        float sz = stepSize;
        float m = sz / 2 - 15;

        Vector3 po = OffsetManager.curOffset;
        lodMaterial.SetVector( "_clamp", new Vector4( lastX * sz - m + po.x, lastX2 * sz + m + po.x, lastZ * sz - m + po.z, lastZ2 * sz + m + po.z ) );
        lodMaterial.SetColor( "_mul_color", Weather.lastSetCur ? Weather.lastSetCur.groundLodColor : Color.white );
    }

    /// <summary>
    /// The key is x * 1000 + z, so cell (2, 3) becomes 2003. Keys stay distinct while z lies
    /// strictly between -500 and 500. Both paths mark the item as in use.
    /// </summary>
    GroundItem ItemIA( int x, int z )
    {
        int id = x * 1000 + z;
        if ( itemsMap.TryGetValue( id, out GroundItem item ) )
        {
            item.nowVisibledAndUsed = true;
            return item;
        }
        item = new GroundItem();
        item.ground = this;
        item.x = x;
        item.z = z;
        item.xz = new Vector2( x, z );
        itemsMap.Add( id, item );
        items.Add( item );
        item.nowVisibledAndUsed = true;
        itemsCount = items.Count;
        mEditorUtility.SetDirty( this );
        return item;
    }
    public int itemsCount;
    /// <summary>
    /// Rounds to the nearest cell index. For example, 250 gives 1.25 + 0.5 = 1.75, which truncates
    /// to 1, and -250 gives -0.75, lowered to -1.75, which truncates to -1. The subtraction stops
    /// truncation toward zero from merging negative positions into cell 0.
    /// </summary>
    int PosToInt( float p )
    {
        float sz = stepSize;
        float o = p / sz + 0.5f;
        if ( o < 0 )
            o -= 1;
        return ( int )o;
    }

    /// <summary>
    /// Reload calls Clear, so the next Update rebuilds the LOD objects and starts loading again.
    /// </summary>
    void OnInspectorGUI()
    {
        if ( GUILayout.Button( "Reload" ) )
            Clear();
        GUILayout.Label( "addDist\t" + addDist );
    }


    /// <summary>
    /// Clears the registered instance and whatever FindObjectOfType returns, which may be the same
    /// loader cleared twice.
    /// </summary>
    public static void ClearGlobal()
    {
        if ( me )
            me.Clear();
        GroundLoader gl = FindObjectOfType<GroundLoader>();
        if ( gl )
            gl.Clear();
    }

    /// <summary>
    /// The first item created in play mode, once GameUI exists, asks CreateUserInput to align the
    /// player. wasCenterLoaded limits this to once per loader.
    /// </summary>
    internal void Created( GroundItem item )
    {
        if ( !wasCenterLoaded && Application.isPlaying && GameUI.me )
        {
            wasCenterLoaded = true;
            if ( CreateUserInput.me )
            {
                CreateUserInput.me.AlignInEditorIfNeed();
            }
        }
    }

    bool wasCenterLoaded;
    public GameObject lodFrom;
    public GameObject lod;
    /// <summary>
    /// The material is copied so that later SetVector and SetColor calls change only this clone,
    /// not the shared asset. In edit mode it stops there; in play mode it also builds the minimap
    /// object.
    /// </summary>
    private void CreateLod()
    {
        if ( !lodFrom )
        {
            Debug.LogError( "GroundLoader.lodFrom == null" );
            return;
        }
        lod = Instantiate( lodFrom, transform );
        lod.gameObject.hideFlags = canSelect ? HideFlags.DontSave : HideFlags.NotEditable | HideFlags.HideAndDontSave;
        slod.tr = lod.transform;
        if ( Application.isEditor )
            lod.transform.SetSiblingIndex( 0 );
        MeshRenderer mr = lod.GetComponentInChildren<MeshRenderer>();
        mr.sharedMaterial = lodMaterial = new Material( mr.sharedMaterial );
        lodMaterial.name = "Lod Material ( Copied )";
        if ( !Application.isPlaying )
            return;

        MeshRenderer mr2 = lod.GetComponent<MeshRenderer>();
        Mesh lodMesh = lod.GetComponent<MeshFilter>().sharedMesh;
        // Passing true marks the mesh data as no longer readable from script once it has been
        // uploaded.
        lodMesh.UploadMeshData( true );

        Bounds bounds = lodMesh.bounds;
        GameObject pg = new GameObject( "MiniMap" );
        pg.transform.SetParent( transform );

        slod.mesh = CreateMeshPlane( bounds );
        slod.mat = new Material( shaderForMiniMap );
        slod.mat.mainTexture = mr2.sharedMaterial.mainTexture;
        // The pass index found here is what DrawLod passes to the command buffer.
        slod.matForwardIndex = slod.mat.FindPass( "FORWARD" );
        pg.AddComponent<MeshFilter>().sharedMesh = slod.mesh;
        pg.AddComponent<MeshRenderer>().sharedMaterial = slod.mat;
        pg.layer = LayerMask.NameToLayer( "MiniMap" );
        pg.hideFlags = canSelect ? HideFlags.DontSave : HideFlags.NotEditable | HideFlags.HideAndDontSave;
        UpLodMaterial();
    }
    /// <summary>
    /// Depends on CreateLod having run in play mode, because slod is only filled there.
    /// </summary>
    public void DrawLod( CommandBuffer buff )
    {
        buff.DrawMesh( slod.mesh, slod.tr.localToWorldMatrix, slod.mat, 0, slod.matForwardIndex );
    }

    /// <summary>
    /// Rewrites the UVs of the serialized miniMapMesh so that x and z inside the bounds map to
    /// 0..1, and returns that same mesh. With bounds centred at 0 and 400 wide, a vertex at x =
    /// -200 gets u = 0 and one at x = 200 gets u = 1.
    /// </summary>
    private Mesh CreateMeshPlane( Bounds bounds )
    {
        Vector3[] verts = miniMapMesh.vertices;
        Vector2[] uvs = miniMapMesh.uv;

        float xSize = bounds.size.x;
        float zSize = bounds.size.z;

        float xOffset = bounds.center.x - xSize / 2f;
        float zOffset = bounds.center.z - zSize / 2f;

        for ( int i = 0; i < verts.Length; i++ )
        {
            Vector3 pos = verts[ i ];
            uvs[ i ] = new Vector2( ( pos.x - xOffset ) / xSize, ( pos.z - zOffset ) / zSize ); ;
        }
        miniMapMesh.uv = uvs;
        return miniMapMesh;
    }

    /// <summary>
    /// The clamp rectangle includes the origin offset, so it must be reapplied whenever the offset
    /// changes.
    /// </summary>
    internal void ApplyOffset()
    {
        transform.position = OffsetManager.curOffset;
        UpLodMaterial();
    }

    /// <summary>
    /// Runs Update synchronously with the countdown zeroed until everything in range has loaded or
    /// nTime.Ms has advanced by 4000. Requires me to be set.
    /// </summary>
    public static void LoadAllForPoint( Vector3 pos )
    {
        hCamera.SetFirstCamPos( pos );
        isAllLoaded = false;
        float tt = nTime.Ms;
        while ( !isAllLoaded && nTime.Ms - tt < 4000 )
        {
            me.skipUpCount = 0;
            me.Update();
        }
    }

    public bool canSelect;
}
