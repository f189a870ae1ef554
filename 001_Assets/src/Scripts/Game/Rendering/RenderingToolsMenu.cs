/*
 * Debug window for testing rendering approaches on a grid of walls. Spawn Objects fills the park
 * with wall prefabs, starting 20 tiles in from each edge at heights 3 and 4, and tracks them in
 * objects. The other buttons then toggle their renderers, draw them by hand each frame, merge them
 * into meshes of 10, or static-batch them. Combine Park instead groups the static single-material
 * renderers of all serialized objects by material and merges each group in chunks of 250.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenderingToolsMenu : DebugWindow
{
    /// <summary>
    /// When true, Update draws each spawned object's mesh itself every frame, apart from its
    /// Renderer.
    /// </summary>
    private bool renderSelf;
    private List<GameObject> objects = new List<GameObject>( );

    public RenderingToolsMenu( )
    {
    }

    public override string getName( )
    {
        return "Rendering";
    }

    protected override void drawUI( )
    {
        // Spawning is offered only while nothing is spawned; after that, the tools for the spawned
        // list are shown.
        if ( objects.Count <= 0 )
        {
            if ( GUILayout.Button( "Spawn Objects" ) )
            {
                spawnObjects( );
            }
        }
        else
        {
            if ( GUILayout.Button( "Toggle Renderers" ) )
            {
                foreach ( GameObject gameObject in objects )
                {
                    Renderer component = gameObject.GetComponent<Renderer>( );
                    // Each renderer is flipped on its own, so renderers that start in different
                    // states stay different.
                    component.enabled = !component.enabled;
                }
            }

            if ( GUILayout.Button( "Manual render " + ( renderSelf ? "off" : "on" ) ) )
            {
                renderSelf = !renderSelf;
            }

            if ( GUILayout.Button( "Combine" ) )
            {
                // Works on a copy, so objects stays complete for the restore loop after merging.
                var collection = new List<GameObject>( objects );
                while ( collection.Count > 0 )
                {
                    var filters = new List<MeshFilter>( );
                    var materials = new List<Material>( );
                    // Takes up to 10 objects from the end of the copy for each merged mesh, so 25
                    // objects give merges of 10, 10 and 5.
                    for ( var index = 0; index < 10 && collection.Count > 0; ++index )
                    {
                        var gameObject = collection[collection.Count - 1];
                        collection.RemoveAt( collection.Count - 1 );
                        filters.Add( gameObject.GetComponent<MeshFilter>( ) );
                        Material sharedMaterial = gameObject.GetComponent<MeshRenderer>( ).sharedMaterial;
                        // Each distinct shared material is listed once.
                        if ( !materials.Contains( sharedMaterial ) )
                        {
                            materials.Add( sharedMaterial );
                        }
                    }

                    CombineInstance[] combineInstanceArray = new CombineInstance[filters.Count];
                    for ( int index = 0; index < filters.Count; ++index )
                    {
                        combineInstanceArray[index].mesh = filters[index].sharedMesh;
                        combineInstanceArray[index].transform = filters[index].transform.localToWorldMatrix;
                        // Sources are deactivated here and reactivated further down with their
                        // renderers off.
                        filters[index].gameObject.SetActive( false );
                    }

                    var combinedObject = new GameObject( "Combined" );
                    combinedObject.AddComponent<MeshRenderer>( );
                    combinedObject.GetComponent<MeshRenderer>( ).sharedMaterials = materials.ToArray( );
                    combinedObject.AddComponent<MeshFilter>( );
                    // CombineMeshes bakes each localToWorldMatrix into the vertices, and the new
                    // object sits at the origin, so the merged mesh lines up in world space.
                    combinedObject.GetComponent<MeshFilter>( ).mesh = new Mesh( );
                    combinedObject.GetComponent<MeshFilter>( ).mesh.CombineMeshes( combineInstanceArray );
                    combinedObject.gameObject.SetActive( true );
                }

                // Every source is left active but with its Renderer disabled, so only the merged
                // meshes show while the objects stay in the list.
                foreach ( var gameObject in objects )
                {
                    var component = gameObject.GetComponent<Renderer>( );
                    component.enabled = false;
                    gameObject.SetActive( true );
                }
            }

            if ( GUILayout.Button( "Static batch" ) )
            {
                GameObject combined = new GameObject( "Static batch" );
                // Merges the spawned objects for static batching under a new root object.
                StaticBatchingUtility.Combine( objects.ToArray( ), combined );
            }
        }

        if ( GUILayout.Button( "Combine Park" ) )
        {
            combinePark( );
        }
    }

    /// <summary>
    /// DrawMesh gets only position and rotation on layer 0, so object scale is not applied.
    /// </summary>
    private void Update( )
    {
        if ( renderSelf )
        {
            for ( int index = 0; index < objects.Count; ++index )
            {
                var gameObject = objects[index];
                Graphics.DrawMesh( gameObject.GetComponent<MeshFilter>( ).sharedMesh, gameObject.transform.position,
                    gameObject.transform.rotation, gameObject.GetComponent<MeshRenderer>( ).sharedMaterial, 0 );
            }
        }
    }

    private void spawnObjects( )
    {
        // Leaves a 20-tile margin on every side. A 100x100 park gives x and z from 20 to 79: 60 ×
        // 60 tiles × 2 heights = 7200 walls.
        for ( int x = 20; x < gameController.park.xSize - 20; ++x )
        {
            for ( int z = 20; z < gameController.park.zSize - 20; ++z )
            {
                for ( int y = 3; y < 5; ++y )
                {
                    var wall = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<SerializedMonoBehaviour>( Prefabs.Wall );
                    wall.transform.position = new Vector3( x, y, z );
                    wall.Initialize( );
                    objects.Add( wall.gameObject );
                }
            }
        }
    }

    /// <summary>
    /// Skips renderers with more than one shared material and renderers on non-static GameObjects.
    /// A GameObject is listed only once per material, even when several serialized objects reach
    /// it.
    /// </summary>
    private void combinePark( )
    {
        var material2Objects = new Dictionary<Material, List<GameObject>>( );
        var serializedObjects = gameController.getSerializedObjects( );
        foreach ( SerializedMonoBehaviour serializedBehaviour in serializedObjects )
        {
            var objList = serializedBehaviour.GetComponentsInChildren<MeshRenderer>( );
            foreach ( var renderer in objList )
            {
                if ( renderer.sharedMaterials.Length > 1 || !renderer.gameObject.isStatic )
                {
                    continue;
                }

                Material sharedMaterial = renderer.sharedMaterial;
                if ( !material2Objects.ContainsKey( sharedMaterial ) )
                {
                    material2Objects.Add( sharedMaterial, new List<GameObject>( ) );
                }

                List<GameObject> gameObjectList = material2Objects[sharedMaterial];
                if ( !gameObjectList.Contains( renderer.gameObject ) )
                {
                    gameObjectList.Add( renderer.gameObject );
                }
            }
        }

        foreach ( List<GameObject> objects in material2Objects.Values )
        {
            // Each group shares one material, so each merged mesh needs only that material.
            combineObjects( objects );
        }
    }

    private void combineObjects( List<GameObject> objects )
    {
        var collection = new List<GameObject>( objects );
        while ( collection.Count > 0 )
        {
            var filters = new List<MeshFilter>( );
            var materials = new List<Material>( );
            // Up to 250 objects go into each merged mesh, so 600 objects give 250, 250 and 100.
            for ( int index = 0; index < 250 && collection.Count > 0; ++index )
            {
                var gameObject = collection[collection.Count - 1];
                collection.RemoveAt( collection.Count - 1 );
                var component = gameObject.GetComponent<MeshFilter>( );
                // Meshes without CPU-readable data are left out of the merge and keep their
                // renderer enabled in the restore loop below.
                if ( component.sharedMesh.isReadable )
                {
                    filters.Add( component );
                }

                Material sharedMaterial = gameObject.GetComponent<MeshRenderer>( ).sharedMaterial;
                if ( !materials.Contains( sharedMaterial ) )
                {
                    materials.Add( sharedMaterial );
                }
            }

            CombineInstance[] combineInstanceArray = new CombineInstance[filters.Count];
            for ( int index = 0; index < filters.Count; ++index )
            {
                combineInstanceArray[index].mesh = filters[index].sharedMesh;
                combineInstanceArray[index].transform = filters[index].transform.localToWorldMatrix;
                filters[index].gameObject.SetActive( false );
            }

            // The chunk is never empty here, so materials holds at least one entry to name the
            // result after.
            var combinedObject = new GameObject( "Combined " + materials[0].name );
            combinedObject.AddComponent<MeshRenderer>( );
            combinedObject.GetComponent<MeshRenderer>( ).sharedMaterials = materials.ToArray( );
            combinedObject.AddComponent<MeshFilter>( );
            combinedObject.GetComponent<MeshFilter>( ).mesh = new Mesh( );
            combinedObject.GetComponent<MeshFilter>( ).mesh.CombineMeshes( combineInstanceArray );
            combinedObject.gameObject.SetActive( true );
        }

        foreach ( var gameObject in objects )
        {
            var component = gameObject.GetComponent<Renderer>( );
            if ( gameObject.GetComponent<MeshFilter>( ).sharedMesh.isReadable )
                component.enabled = false;
            gameObject.SetActive( true );
        }
    }
}
