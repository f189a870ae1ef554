/*
 * Places a saved blueprint, a group of serialized objects read from filePath, as one unit. Both
 * the preview and each build deserialize the file into serializedObjects and shift every object so
 * the group's pivot from getPivot sits at the origin. A build also rotates the group about that
 * origin to the builder's forward and then moves it to the target position. Deserializer.Instance
 * is started before reading, and onAfterDeserialization and Dispose are called only after all
 * positions are set. The objects are initialized only after that.
 */
using System;
using System.Collections.Generic;
using Fabric;
using UnityEngine;

public class BlueprintBuilder : Builder
{
    /// <summary>
    /// Objects of the blueprint being previewed or built. build clears this list first, and
    /// getPivot reads it.
    /// </summary>
    private List<SerializedMonoBehaviour> serializedObjects = new List<SerializedMonoBehaviour>();

    public string filePath;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Ghost movement uses a fixed hit layer mask here, with acceleration and drag both set to
        // zero.
        hitLayerMask = 4096;
        acceleration = 0; //immediately
        drag = 0; //immediately
    }

    protected override void instantiateBuildableObjectPreview()
    {
        // The ghost is an empty parent, and the deserialized objects become its children below.
        ghost = new GameObject("BlueprintGhost");

        SavegameDeserializer deserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Blueprint));
        
        Deserializer.Instance.start();
        foreach (ISerialized serialized in deserializer.loadNextObject())
        {
            SerializedMonoBehaviour smb = serialized as SerializedMonoBehaviour;
            // Only SerializedMonoBehaviour results are kept; those that are also BuildableObjects
            // are added to actualBuiltObjects as well.
            if (smb != null)
            {
                serializedObjects.Add(smb);
                BuildableObject bo = smb as BuildableObject;
                if (bo != null)
                    actualBuiltObjects.Add(bo);
            }
        }

        for(int i = 0; i < serializedObjects.Count; i++)
        {
            SerializedMonoBehaviour smb = serializedObjects[i];

            // Each object is marked as a preview, excluded from serialization and tagged as
            // blueprint content before it is activated.
            smb.isPreview = true;
            smb.dontSerialize = true;
            smb.isBlueprint = true;

            smb.transform.parent = ghost.transform;
            smb.gameObject.SetActive(true);
        }
        

        // The pivot is taken after the objects are parented and active. Subtracting it centres the
        // group on the ghost's origin.
        Vector3 pivot = getPivot();
        for (int i = 0; i < serializedObjects.Count; i++)
        {
            SerializedMonoBehaviour smb = serializedObjects[i];
            smb.transform.position -= pivot;

            Block block = smb as Block;
            if (block != null)
            {
                block.dontRegisterBlock = true;
            }
        }

        // Deserialization is finished and disposed before any Initialize call. After that, the
        // whole ghost hierarchy is switched to the ghost material.
        Deserializer.Instance.onAfterDeserialization();
        Deserializer.Instance.Dispose();
        for(int i = 0; i < serializedObjects.Count; i++)
        {
            serializedObjects[i].Initialize();
        }

        Utility.turnIntoMaterial(ghost.transform, ghostMaterialInstance);
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        // Unlike BlockBuilder, x and z are floored to whole numbers with no 0.5 offset (4.7 gives
        // 4), matching the floored pivot.
        return new Vector3(Mathf.FloorToInt(position.x), getRoundedHeight(position.y), Mathf.FloorToInt(position.z));
    }

    protected override float getGhostOffsetY()
    {
        return 0;
    }

    /// <summary>
    /// Blueprints show no build or no-build indicator.
    /// </summary>
    protected override void instantiateBuildIndicator()
    {
        
    }

    protected override void instantiateNoBuildIndicator()
    {
        
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }
    
    protected override void startAnimateSpawn(BuildableObject builtObjectInstance)
    {
        // The base spawn animation is skipped: dust is spawned for the object, then this builder's
        // own GameObject is destroyed.
        spawnDust(builtObjectInstance, builtObjectInstance.transform.position);
        UnityEngine.Object.Destroy(gameObject);
    }

    protected override void onBuild()
    {
        base.onBuild();
        GameController.Instance.cameraController.shake(0.33f, 0.075f);
        
        EventManager.Instance.PostEvent(defaultSpawnSound.name);
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        // Each build reads the file again, so every placement gets fresh instances instead of the
        // preview objects.
        serializedObjects.Clear();

        var deserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Blueprint));
        
        Deserializer.Instance.start();
        foreach (ISerialized serialized in deserializer.loadNextObject())
        {
            SerializedMonoBehaviour smb = serialized as SerializedMonoBehaviour;
            if (smb != null)
            {
                serializedObjects.Add(smb);
            }
        }

        for(int i = 0; i < serializedObjects.Count; i++)
        {
            serializedObjects[i].gameObject.SetActive(true);
        }

        Vector3 pivot = getPivot();
        for (int i = 0; i < serializedObjects.Count; i++)
        {
            serializedObjects[i].transform.position -= pivot;
        }

        // Order matters here. The pivot is subtracted first, so rotating about Vector3.zero turns
        // the group around its pivot. For example, with forward = Vector3.right, an object at
        // (2,0,0) from the pivot moves to (0,0,-2) and turns 90 degrees; only then is the target
        // position added.
        Quaternion rot = Quaternion.LookRotation(forward);
        for (int i = 0; i < serializedObjects.Count; i++)
        {
            SerializedMonoBehaviour smb = serializedObjects[i];
            
            smb.transform.position = smb.transform.position.RotateAroundPivot(Vector3.zero, rot);
            smb.transform.rotation *= rot;
        }

        for (int i = 0; i < serializedObjects.Count; i++)
        {
            serializedObjects[i].transform.position += position;
        }

        Deserializer.Instance.onAfterDeserialization();
        Deserializer.Instance.Dispose();

        // Only BuildableObjects are yielded, each after its Initialize call. Other serialized
        // objects are initialized but not returned.
        for (int i = 0; i < serializedObjects.Count; i++)
        {
            SerializedMonoBehaviour smb = serializedObjects[i];
            smb.Initialize();

            BuildableObject buildableObject = smb as BuildableObject;
            if (buildableObject != null)
                yield return buildableObject;
        }
    }

    /// <summary>
    /// x and z come from the middle of the bounding box of all BuildableObjects except
    /// TrackedRides, floored; for example, objects at x 2 and 7 give 4.5, which floors to 4. y is
    /// the lowest of the station reference points and the heights of those objects, with
    /// TrackSegment4 heights left out of that search.
    /// </summary>
    private Vector3 getPivot()
    {
        float min = float.MaxValue;
        float y = float.MaxValue;
        Vector3 pMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 pMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        for (int i = 0; i < serializedObjects.Count; i++)
        {
            SerializedMonoBehaviour smb = serializedObjects[i];
            
            Station station = smb as Station;
            if (station != null)
            {
                // A station adds the point from getPoint(0.5f, 0), with its height rounded, to the
                // height search.
                Vector3 point00 = station.getPoint(0.5f, 0);
                point00 = new Vector3(Mathf.FloorToInt(point00.x), Mathf.RoundToInt(point00.y), Mathf.FloorToInt(point00.z));

                if (point00.y < y)
                    y = point00.y;
            }
            
            if (smb is BuildableObject && !(smb is TrackedRide))
            {
                if (smb.transform.position.y < min)
                    min = smb.transform.position.y;

                if (!(smb is TrackSegment4))
                {
                    if (smb.transform.position.y < y)
                        y = smb.transform.position.y;
                }

                pMin = Vector3.Min(pMin, smb.transform.position);
                pMax = Vector3.Max(pMax, smb.transform.position);
            }
        }

        // If no station or non-TrackSegment4 object supplied a height, the lowest height of any
        // counted object is used.
        if (y == float.MaxValue)
            y = min;

        Vector3 middle = pMin + (pMax - pMin) / 2f;
        middle.y = y;

        middle = new Vector3(Mathf.FloorToInt(middle.x), Mathf.RoundToInt(middle.y), Mathf.FloorToInt(middle.z));

        return middle;
    }
}
