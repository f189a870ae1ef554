/*
 * Builds a fence segment on one side of a terrain tile. It clones a flat mesh prefab as a child,
 * bends a per-fence copy of that mesh to follow the terrain slope when needed, and places one mid
 * post. Corner posts are added only where no neighbouring fence takes that corner. Initialize
 * rebuilds the child and shears it outside preview, while onPositionedForPreview updates the
 * built-on side and then shears. onNearbyWallChanged rebuilds all corner posts from scratch, and
 * OnDestroy frees the bent mesh copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fence : Wall, IOnPreviewRendered
{
    public GameObject flatGO;
    public GameObject postGO;
    public SlopeShear slopeShear;
    private GameObject fenceInstance;
    private GameObject midPostInstance;
    private CustomColorsAbstract customColors;
    /// <summary>
    /// The prefab's shared mesh is only read from, never written to. Bent vertices go into
    /// meshInstance, which is created on the first shear and reused after that.
    /// </summary>
    private Mesh originalMesh;
    private Mesh meshInstance;
    public bool hasMidPosts = true;
    /// <summary>
    /// Holds the corner posts spawned by onNearbyWallChanged, which destroys and clears them on
    /// every call.
    /// </summary>
    private List<GameObject> postInstances = new List<GameObject>( );

    public Fence( )
    {
    }

    protected override void Awake( )
    {
        base.Awake( );
        customColors = GetComponentInParent<CustomColorsAbstract>();
    }

    public override void Initialize( )
    {
        base.Initialize( );
        if ( fenceInstance != null )
        {
            Destroy( fenceInstance );
            fenceInstance = null;
        }

        // Without terrain under it, a non-preview fence gets no mesh child at all.
        var terrain = gameController.park.getTerrain( getTileX( ), getTileZ( ) );
        if ( !isPreview && terrain == null )
        {
            return;
        }

        originalMesh = flatGO.GetComponent<MeshFilter>( ).sharedMesh;
        fenceInstance = Instantiate( flatGO );
        fenceInstance.transform.parent = transform;
        fenceInstance.transform.localPosition = Vector3.zero;
        fenceInstance.transform.localRotation = Quaternion.identity;
        if ( !isPreview )
        {
            shearToTerrain( );
        }

        fenceInstance.isStatic = true;
    }

    public override int getTileX( )
    {
        // Stepping half a unit forward lands inside the owning tile. For example, x 3.0 facing +x
        // gives floor(3.5) = 3, while facing -x gives floor(2.5) = 2.
        return Mathf.FloorToInt( transform.position.x + transform.forward.x * 0.5f );
    }

    public override int getTileZ( )
    {
        return Mathf.FloorToInt( transform.position.z + transform.forward.z * 0.5f );
    }

    public override Builder instantiateBuilder( )
    {
        var builderInstance = Instantiate( ScriptableSingleton<AssetManager>.Instance.fenceBuilderGO );
        builderInstance.builtObjectGO = this;
        return builderInstance;
    }

    protected override void OnDestroy( )
    {
        base.OnDestroy( );
        if ( meshInstance != null )
        {
            Destroy( meshInstance );
        }
    }

    public override void onPositionedForPreview( )
    {
        base.onPositionedForPreview( );
        updateBuiltOnSide( );
        shearToTerrain( );
    }

    public void shearToTerrain( )
    {
        var builtOnSide = getBuiltOnSide( );
        var park = gameController.park;
        var terrain = park.getTerrain( getTileX( ), getTileZ( ) );
        var anchoredToTerrain = checkIsAnchoredToTerrain( );
        // The fence is bent only when it sits on the terrain and the relevant slope exists.
        // EDGE_ONLY checks just the built-on side, while FULL reacts to any non-flat tile. A
        // missing terrain tile makes anchoredToTerrain false, so terrain is never dereferenced in
        // that case.
        if ( anchoredToTerrain && ( ( slopeShear == SlopeShear.EDGE_ONLY && terrain.isSideSloped( builtOnSide ) ) ||
                                    ( slopeShear == SlopeShear.FULL && !terrain.isFlat( ) ) ) )
        {
            var vertices = originalMesh.vertices;
            if ( meshInstance == null )
            {
                meshInstance = Instantiate( originalMesh );
            }

            fenceInstance.GetComponent<MeshFilter>( ).sharedMesh = meshInstance;

            // Each vertex is read from the untouched original mesh, so repeated shears do not
            // stack their offsets.
            Vector3[] originalVertices = originalMesh.vertices;
            for ( int index = 0; index < vertices.Length; ++index )
            {
                Vector3 vertex = originalVertices[index];
                if ( slopeShear == SlopeShear.EDGE_ONLY )
                {
                    // A vertex is raised by the terrain height at its world position minus the
                    // fence's own world height. For example, a fence at y 2.0 over terrain at 2.5
                    // lifts that vertex by 0.5.
                    vertex.y += terrain.getSideSlopePosition( builtOnSide, transform.TransformPoint( vertex ) ).y -
                                 transform.position.y;
                }
                else
                {
                    vertex.y += terrain.getPoint( transform.TransformPoint( vertex ) ).y - transform.position.y;
                }

                vertices[index] = vertex;
            }

            meshInstance.vertices = vertices;
            // Normals and bounds are recomputed so lighting and culling match the bent shape.
            meshInstance.RecalculateNormals( );
            meshInstance.RecalculateBounds( );
        }
        else
        {
            // When no bending is needed, the unmodified shared mesh is restored.
            fenceInstance.GetComponent<MeshFilter>( ).sharedMesh = originalMesh;
        }

        // Previews and fences without mid posts stop here. The mid post is created once and is
        // only moved on later calls.
        if ( isPreview || !hasMidPosts || postGO == null )
        {
            return;
        }

        if ( midPostInstance == null )
        {
            midPostInstance = Instantiate( postGO );
            midPostInstance.transform.parent = transform;
            midPostInstance.isStatic = true;
        }

        if ( anchoredToTerrain && !isPreview )
        {
            midPostInstance.transform.position = terrain.getSideCenterPosition( builtOnSide );
        }
        else
        {
            midPostInstance.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
        }
    }

    private bool checkIsAnchoredToTerrain( )
    {
        var terrain = gameController.park.getTerrain( getTileX( ), getTileZ( ) );
        if ( terrain == null )
        {
            return false;
        }

        float point = terrain.getPoint( transform.position ).y;
        // A fence counts as anchored when it is within 0.1 of the terrain height at its own
        // position.
        return Mathf.Abs( transform.position.y - point ) < 0.1f;
    }

    public void onPreviewRendered( )
    {
        // Recreates the flat child after a preview render, without shearing it.
        fenceInstance = Instantiate( flatGO );
        fenceInstance.transform.parent = transform;
        fenceInstance.transform.localPosition = Vector3.zero;
        fenceInstance.transform.localRotation = Quaternion.identity;
    }

    public override void startAnimateSpawn( Vector3 ghostVelocity )
    {
        base.startAnimateSpawn( ghostVelocity );
        foreach ( var postInstance in postInstances )
        {
            var growAnimator = postInstance.AddComponent<GrowAnimator>( );
            // Posts grow upward from zero height.
            growAnimator.startScale = new Vector3( 1f, 0.0f, 1f );
        }
    }

    public override void onNearbyWallChanged( )
    {
        base.onNearbyWallChanged( );
        if ( postGO == null )
        {
            return;
        }

        foreach ( var oldPost in postInstances )
        {
            Destroy( oldPost );
        }

        postInstances.Clear( );
        int builtOnSide = getBuiltOnSide( );
        int firstCorner = builtOnSide;
        // Corners are numbered 0 to 3, and a side spans corners side and side+1, wrapping around.
        // For example, side 3 uses corners 3 and 0.
        int secondCorner = ( builtOnSide + 1 ) % 4;
        var needsFirstPost = true;
        var needsSecondPost = true;
        foreach ( var nearbyWall in gameController.park.walls.getNearbyWalls( getTileX( ), getTileZ( ) ) )
        {
            if ( !( nearbyWall is Fence ) )
            {
                continue;
            }

            int sharedCornerWith1 = getSharedCornerWith( nearbyWall );
            int sharedCornerWith2 = nearbyWall.getSharedCornerWith( this );
            // For two fences sharing a corner, this one gives up its post only when its own
            // shared-corner index is higher. On a tie, it gives up the post only when its built-on
            // side is lower. Otherwise the neighbour does not affect this fence's posts.
            if ( sharedCornerWith1 <= sharedCornerWith2 && ( sharedCornerWith1 != sharedCornerWith2 ||
                                                             builtOnSide >= nearbyWall.getBuiltOnSide( ) ) )
            {
                continue;
            }

            if ( sharedCornerWith1 == firstCorner )
            {
                needsFirstPost = false;
            }
            else if ( sharedCornerWith1 == secondCorner )
            {
                needsSecondPost = false;
            }

            if ( !needsFirstPost && !needsSecondPost )
            {
                break;
            }
        }

        if ( needsFirstPost )
        {
            instantiatePost( firstCorner );
        }

        if ( needsSecondPost )
        {
            instantiatePost( secondCorner );
        }

        if ( isPreview )
        {
            return;
        }

        // Colliders are attached again so that newly spawned posts can be selected with the mouse.
        Utility.attachMouseSelectionCollidersRecursive( transform );
        // Colours are reapplied only when at least one post was spawned.
        if ( ( !needsFirstPost && !needsSecondPost ) || customColors == null )
        {
            return;
        }

        customColors.apply( );
    }

    private void instantiatePost( int cornerIndex )
    {
        var post = Instantiate( postGO );
        post.transform.parent = transform;
        post.transform.position = getCornerPosition( cornerIndex );
        post.isStatic = true;
        postInstances.Add( post );
    }

    protected override Vector3 getCornerPosition( int cornerIndex )
    {
        // Fences off the terrain place their corners on the tile grid at their own height.
        return checkIsAnchoredToTerrain( ) ? base.getCornerPosition( cornerIndex )
            : new Vector3( getTileX( ), transform.position.y, getTileZ( ) ) + cornerPositions[cornerIndex];
    }

    public override void deserialize( SerializationContext context, Dictionary<string, object> values )
    {
        base.deserialize( context, values );
        // Only savegames older than version 12 are changed: the fence is snapped down to the park
        // height at its position.
        if ( !context.isContext( SerializationContext.Context.Savegame ) ||
             context.header.savegameVersion >= 12 )
        {
            return;
        }

        var position = transform.position;
        position.y = gameController.park.getHeightAt( position );
        transform.position = position;
    }

    /// <summary>
    /// Chooses how the mesh follows the slope. EDGE_ONLY uses the built-on side's edge, and FULL
    /// uses the whole tile surface.
    /// </summary>
    public enum SlopeShear
    {
        EDGE_ONLY,
        FULL
    }
}
