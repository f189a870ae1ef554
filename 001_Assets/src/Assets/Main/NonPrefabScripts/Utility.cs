using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using UnityEngine;

//Class for storing useful static methods
public abstract class Utility
{
    private const float randomSaturatedColorMinSaturation = 0.8f;
    private const float randomSaturatedColorMaxSaturation = 1.0f;
    private const float randomSaturatedColorMinBrightness = 0.75f;
    private const float randomSaturatedColorMaxBrightness = 1.0f;

    private const float waterWaveHeight = 0.05f;
    private const float waterPhaseX = 0.12f;
    private const float waterPhaseZ = 0.77f;

    //--------- Attach mesh collider copies to selected objects ---------
    //Non recursive. Can only attach to one block at a time (mesh colliders aren't supported with skinned
    //mesh renderers so using recursive post placement won't fix skinned mesh renderers
    public static void attachMouseSelectionCollidersRecursive(Transform toTransform)
    {
        // Mesh filters whose nearest SerializedMonoBehaviour is a nested block are skipped. That
        // block attaches its own colliders.
        SerializedMonoBehaviour thisBlock = toTransform.GetComponentInParent<SerializedMonoBehaviour>();
        foreach (MeshFilter meshFilter in toTransform.GetComponentsInChildren<MeshFilter>())
        {
            // Don't add mouse selection colliders to things not belonging to this block.
            if (meshFilter.GetComponentInParent<SerializedMonoBehaviour>() != thisBlock)
            {
                continue;
            }

            attachMouseSelectionCollider(meshFilter);
        }
    }

    /// <summary>
    /// Does nothing when a MouseCollider is already present or the filter has no mesh, so repeated
    /// calls never add a second collider.
    /// </summary>
    private static void attachMouseSelectionCollider(MeshFilter meshFilter)
    {
        // An object already has a collider on it for mouse selection
        if (meshFilter.GetComponent<MouseCollider>() != null)
        {
            return;
        }
        if (meshFilter.sharedMesh == null)
        {
            return;
        }
        MouseCollider meshCollider = meshFilter.gameObject.AddComponent<MouseCollider>();
        meshCollider.setMesh(meshFilter.sharedMesh);
    }

    //--------- Turn a child Transform to the material provided ---------
    public static void turnIntoMaterial(Transform transform, Material material)
    {
        Renderer renderer = transform.GetComponent<Renderer>();
        if (renderer != null && !(renderer is ParticleSystemRenderer))
        {
            // sharedMaterials returns a copy of the array, so it is edited and then assigned back.
            // The slot count is kept and every slot gets the same material.
            Material[] materials = renderer.sharedMaterials;

            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = material;
            }
            renderer.sharedMaterials = materials;
        }
        foreach (Transform childTransform in transform.transform)
        {
            turnIntoMaterial(childTransform, material);
        }
    }

    //--------- Attaching a special materialmanager component to an object ---------
    //This component needs to be refactored and reused instead of being removed
    public static void attachMaterialManager(Transform transform, string tag, Material material, MaterialPropertyBlock materialPropertyBlock = null, bool recursive = true)
    {
        if (transform.gameObject != null)
        {
            MaterialReplacementManager displayMaterialController = transform.gameObject.GetComponent<MaterialReplacementManager>();

            if (displayMaterialController == null)
            {
                displayMaterialController = transform.gameObject.AddComponent<MaterialReplacementManager>();
            }
            // Replacements are pushed under a tag so that destroyMaterialManager can pop exactly
            // this one. An existing manager is reused rather than duplicated.
            displayMaterialController.pushReplacementMaterial(material, materialPropertyBlock, tag);
        }

        if (recursive)
        {
            foreach (Transform childTransform in transform.transform)
            {
                attachMaterialManager(childTransform, tag, material, materialPropertyBlock, recursive);
            }
        }
    }

    public static void destroyMaterialManager(Transform transform, string tag, bool recursive = true)
    {
        MaterialReplacementManager[] componentList;
        if (recursive)
        {
            // In recursive mode this includes the transform itself, but GetComponentsInChildren
            // without includeInactive skips inactive children.
            componentList = transform.GetComponentsInChildren<MaterialReplacementManager>();
        }
        else
        {
            componentList = transform.GetComponents<MaterialReplacementManager>();
        }
        foreach (MaterialReplacementManager component in componentList)
        {
            component.popReplacementMaterial(tag);
        }
    }

    //Block by block versions that allows blocks within the original block to do their own material manager thing
    //adding or removing their own child as well as keep track themselves and disposing of those by themselves
    public static void attachMaterialManagerByObject(
        SerializedMonoBehaviour rootObject,
        string tag,
        Material material,
        MaterialPropertyBlock materialPropertyBlock = null)
    {
        // Recursion stops at any child that has its own SerializedMonoBehaviour, leaving nested
        // blocks to manage their own materials.
        attachMaterialManager(rootObject.transform, tag, material, materialPropertyBlock, false);
        // Go through all the child transforms of the block.
        // If they aren't separate blocks, then call an attachMaterialManagerByObjectRecursion to recursively
        // do this for that child transform.
        foreach (Transform childTransform in rootObject.transform)
        {
            SerializedMonoBehaviour childBlock = childTransform.GetComponent<SerializedMonoBehaviour>();
            if (childBlock == null)
            {
                attachMaterialManagerByObjectRecursion(childTransform, tag, material, materialPropertyBlock);
            }
        }
    }

    private static void attachMaterialManagerByObjectRecursion(
        Transform currentTransform,
        string tag,
        Material material,
        MaterialPropertyBlock materialPropertyBlock)
    {
        SerializedMonoBehaviour currentBlock = currentTransform.GetComponent<SerializedMonoBehaviour>();
        //Attach
        if (currentBlock == null)
        {
            attachMaterialManager(currentTransform, tag, material, materialPropertyBlock, false);
            foreach (Transform childTransform in currentTransform)
            {
                attachMaterialManagerByObjectRecursion(childTransform, tag, material, materialPropertyBlock);
            }
        }
    }

    public static void destroyMaterialManagerByObject(
        SerializedMonoBehaviour rootObject,
        string tag)
    {
        destroyMaterialManager(rootObject.transform, tag, false);
        foreach (Transform childTransform in rootObject.transform)
        {
            SerializedMonoBehaviour childBlock = childTransform.GetComponent<SerializedMonoBehaviour>();
            if (childBlock == null)
            {
                destroyMaterialManagerByObjectRecursion(childTransform, tag);
            }
        }
    }

    private static void destroyMaterialManagerByObjectRecursion(
        Transform currentTransform,
        string tag)
    {
        SerializedMonoBehaviour currentBlock = currentTransform.GetComponent<SerializedMonoBehaviour>();
        //destroy
        if (currentBlock == null)
        {
            destroyMaterialManager(currentTransform, tag, false);
            foreach (Transform childTransform in currentTransform)
            {
                destroyMaterialManagerByObjectRecursion(childTransform, tag);
            }
        }
    }

    public static void offsetMeshUVs(Mesh mesh, Vector2 uvOffset)
    {
        // mesh.uv returns a copy, so the shifted array must be assigned back. For example, an
        // offset of (0.5, 0) moves UV (0, 0) to (0.5, 0).
        Vector2[] uvs = mesh.uv;

        for (int i = 0; i < uvs.Length; i++)
        {
            uvs[i] += uvOffset;
        }

        mesh.uv = uvs;
    }

    // A special type of object that can manage all raycasting that happens on the mouse
    // and can get the closest object that is a mouse-selectable block.
    public struct ObjectBelowMouseInfo
    {
        public bool hitSomething;                   // If anything is even below the mouse currently
        public SerializedMonoBehaviour hitObject;   // Whether there is a Block below the mouse
        public Vector3 hitPosition;                 // The mouse position or the block position, if any
        public Vector3 hitNormal;                   // The normal (direction) of the block, if any
        public float hitDistance;                   // The distance of the block, if any
        public int hitLayerMask;                    // The layer to check for collisions, whatever was hit to sort it out
    };

    public static ObjectBelowMouseInfo getObjectBelowMouse()
    {
        return getObjectBelowMouse<SerializedMonoBehaviour>();
    }

    /// <summary>
    /// Three passes run in turn: selectables, mouse colliders, then physics on a fixed layer mask
    /// outside underground mode. Each pass only accepts hits no farther than the best so far. A
    /// nearer hit without a block clears hitObject, so ground in front hides blocks behind it. A
    /// block that cannot be selected changes nothing and does not occlude.
    /// </summary>
    public static ObjectBelowMouseInfo getObjectBelowMouse<T>() where T: SerializedMonoBehaviour
    {
        ObjectBelowMouseInfo result = new ObjectBelowMouseInfo();
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        result.hitDistance = float.MaxValue;
        result.hitObject = null;

        // New implementation for the mouse hover target finding, uses sweep and prune algorithm on ground
        // level colliders (selectables layer) and optionally underground level colliders (terrain layer)
        // One thing to note is that the terrain in the underground layer is always in the same place,
        // so you can hover ground level objects when in underground mode, but turning into a block from
        // ground level objects isn't supported.
        GameObject selectable = Collisions.Instance.checkSelectables(mouseRay, out result.hitDistance);
        if (selectable != null)
        {
            T block = selectable.GetComponent<T>();
            if (block != null && block.canBeSelected())
            {
                result.hitObject = block;
                result.hitPosition = mouseRay.GetPoint(result.hitDistance);
                // This is a mask with only the hit object's layer bit set. For example, layer 9
                // gives 512.
                result.hitLayerMask = 1 << block.gameObject.layer;
            }
            else
            {
                // If the collider found didn't match the block...then fully reject it and hope
                // the other collisions find something cool
                result.hitDistance = float.MaxValue;
            }
        }

        // Conduct a raycastall first as there are usually many mouse colliders within
        // the same ray due to how I stitched grass underneath building colliders etc.
        // just because some object was found at this point doesn't mean it's the
        // one that's wanted.  Loop through until we find the exact thing we want to hover.

        // A quick realization if more than one of these colliders are set to hover a block
        // Then whichever one is closest to the camera wins.  
        // So even if raycast doesn't sort these by distance, it's sorted via the hitDistance
        // Param and combined with the closest ground hit earlier on.
        MouseCollider.HitInfo[] allHitData = MouseCollisions.Instance.raycastAll(mouseRay, result.hitDistance);
        foreach (MouseCollider.HitInfo hitResult in allHitData)
        {
            if (hitResult.hitDistance > result.hitDistance)
            {
                continue;
            }

            T block = hitResult.hitObject.GetComponentInParent<T>();
            bool successMouseCollider = false;
            //Check if what was hit had a block, if it did use that as the choice if it was ok to hover
            //Do this for thinks like islands which share the same mouse collider as ground for now to check
            //if the collider was a colider for islands
            if (block != null && block.canBeSelected())
            {
                result.hitObject = block as SerializedMonoBehaviour;
                result.hitLayerMask = 1 << hitResult.hitObject.layer;
                successMouseCollider = true;
            }

            //Overwrite if it was a block that is ok to be hovered this way OR if no block was found
            //since it overrides the previous functionality of ground hit detection
            if (block == null || successMouseCollider)
            {
                result.hitPosition = hitResult.hitPosition;
                result.hitDistance = hitResult.hitDistance;
                result.hitNormal = hitResult.hitNormal;
            }

            if (block == null)
            {
                result.hitObject = null;
                result.hitLayerMask = 0;
            }
        }

        int hitMask = 0;
        if(!GameController.Instance.park.isInUndergroundMode())
        {
            hitMask |= 4096;
        }
        if (hitMask != 0)
        {
            RaycastHit[] hitInfoArray = Physics.RaycastAll(mouseRay, result.hitDistance, hitMask);
            foreach (RaycastHit hitInfo in hitInfoArray)
            {
                //If we hit something that was farther away, ignore it
                if (hitInfo.distance > result.hitDistance)
                {
                    continue;
                }

                T block = hitInfo.collider.GetComponentInParent<T>();
                bool successMouseCollider = false;
                if (block != null && block.canBeSelected())
                {
                    result.hitObject = block as SerializedMonoBehaviour;
                    result.hitLayerMask = 1 << hitInfo.collider.gameObject.layer;
                    successMouseCollider = true;
                }

                //If this is the farthest block (or nothing was hit yet): OR if the block
                //when this was hit was a GROUND and the mouse collider found something thats
                //fine to hover, then use this block (and everything this block had), as ground
                //always should come first
                if (block == null || successMouseCollider)
                {
                    result.hitPosition = hitInfo.point;
                    result.hitDistance = hitInfo.distance;
                    result.hitNormal = hitInfo.normal;
                }

                if (block == null)
                {
                    result.hitObject = null;
                    result.hitLayerMask = 0;
                }
            }
        }

        result.hitSomething = result.hitObject != null;

        return result;
    }

    public static void recursiveFindTransformsStartingWith(string name, Transform parentTransform, List<Transform> transforms)
    {
        // This is a flat search, not a recursive call. It includes parentTransform itself and
        // inactive children, and the prefix match ignores case.
        foreach (Transform transform in parentTransform.GetComponentsInChildren<Transform>(true))
        {
            if (transform.name.StartsWith(name, true, CultureInfo.InvariantCulture))
            {
                transforms.Add(transform);
            }
        }
    }

    public static UnityEngine.Color RandomSaturatedColor(System.Random randomGenerator)
    {
        float h = (float)randomGenerator.NextDouble();
        // Hue covers the full range, saturation is limited to 0.8–1.0 and brightness to 0.75–1.0,
        // so results are never greyish or dark.
        float s = randomGenerator.NextFloat(randomSaturatedColorMinSaturation, randomSaturatedColorMaxSaturation);
        float b = randomGenerator.NextFloat(randomSaturatedColorMinBrightness, randomSaturatedColorMaxBrightness);
        return ToColor(h, s, b);
    }

    public static UnityEngine.Color RandomSaturatedColor()
    {
        float h = UnityEngine.Random.value;
        float s = UnityEngine.Random.Range(randomSaturatedColorMinSaturation, randomSaturatedColorMaxSaturation);
        float b = UnityEngine.Random.Range(randomSaturatedColorMinBrightness, randomSaturatedColorMaxBrightness);
        return ToColor(h, s, b);
    }

    /// <summary>
    /// Converts HSV with all three values in 0..1 to RGB. When s is 0 the result is grey (b, b, b).
    /// Otherwise c is the chroma and t the smallest channel. For example, h = 0.5, s = 1, b = 1
    /// gives h = 180, which falls in the 180–240 branch and yields (0, 1, 1). Hues above 1 give
    /// black, and the outputs are clamped to 0..1.
    /// </summary>
    public static UnityEngine.Color ToColor(float h, float s, float b)
    {
        float r = b;
        float g = b;
        if (s != 0.0f)
        {
            float v = b;
            float c = b * s;
            float t = b - c;
            h *= 360.0f;
            if (h < 60.0f)
            {
                r = v;
                g = (h * c) / 60.0f + t;
                b = t;
            }
            else if (h < 120.0f)
            {
                r = -(h - 120.0f) * c / 60.0f + t;
                g = v;
                b = t;
            }
            else if (h < 180.0f)
            {
                r = t;
                g = v;
                b = (h - 120.0f) * c / 60.0f + t;
            }
            else if (h < 240.0f)
            {
                r = t;
                g = -(h - 240.0f) * c / 60.0f + t;
                b = v;
            }
            else if (h < 300.0f)
            {
                r = (h - 240.0f) * c / 60.0f + t;
                g = t;
                b = v;
            }
            else if (h <= 360.0f)
            {
                r = v;
                g = t;
                b = -(h - 360.0f) * c / 60.0f + t;
            }
            else
            {
                r = 0.0f;
                g = 0.0f;
                b = 0.0f;
            }
        }
        return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(b));
    }

    public static UnityEngine.Color RandomSkinColor()
    {
        // Lerps between a fixed light and a fixed dark endpoint by a uniform random amount.
        return Color.Lerp(new Color(1.0f, 0.8980392f, 0.78431374f), new Color(0.1764706f, 0.13333334f, 0.11764706f), UnityEngine.Random.value);
    }

    public static void MoveDirectory(string source, string target)
    {
        // Trailing separators are trimmed so that "a/" and "a" compare equal. The comparison is
        // ordinal and case-sensitive.
        var sourcePath = source.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        var targetPath = target.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

        if (sourcePath.Equals(targetPath))
        {
            return;
        }

        var files = Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories)
            .GroupBy(System.IO.Path.GetDirectoryName);

        foreach (var folder in files)
        {
            var targetFolder = folder.Key.Replace(sourcePath, targetPath);
            Directory.CreateDirectory(targetFolder);  // always recreate directories, because maybe there's an empty dir also!
            foreach (var file in folder)
            {
                var targetFile = System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(file));
                if (File.Exists(targetFile))
                {
                    // An existing target file is deleted first because File.Move throws when the
                    // destination exists. The result is that source files overwrite target files.
                    File.Delete(targetFile);
                }
                File.Move(file, targetFile);
            }
        }

        Directory.Delete(source, true);
    }

    public static float expovariate(float max)
    {
        // Exponential random value whose mean is max, since dividing by 1/max multiplies by max.
        // For max = 10 and Random.value = 0.5, this gives -ln(0.5) × 10 ≈ 6.93.
        return -Mathf.Log(1f + Mathf.Epsilon - UnityEngine.Random.value) / (1f / max);
    }

    // returns the chance that an event will happen within a given timespan based on its occurance rate (in seconds)
    // example: getChanceForEventWithinTimespan(600f, 12f) returns the chance that an event will happen within 12s given that there is one event every 10min on average
    public static float randomChanceForEventWithinTimespan(float timeUntilHappens, float timePassed)
    {
        // This is 1 - e^(-t/T). For (600, 12) that is 1 - e^-0.02 ≈ 0.0198, about a 2% chance.
        return 1 - Mathf.Exp(-1 / timeUntilHappens * timePassed);
    }

    /// <summary>
    /// Raises value to the power |exp|+1, which pulls values in 0..1 toward 0. A negative exp
    /// returns 1 minus that, pulling toward 1. For value 0.5, exp 1 gives 0.25 and exp -1 gives
    /// 0.75, while exp 0 leaves the value unchanged.
    /// </summary>
    public static float weightRandomValue(float value, float exp)
    {
        bool flip = exp < 0;
        exp = Mathf.Abs(exp) + 1;
        float r = Mathf.Pow(value, exp);
        return flip ? (1 - r) : r;
    }

    //https://www.desmos.com/calculator trigonometry! 
    public static float normalizedSigmoid(float min, float max, float value)
    {
        float range = max - min;
        float inflectionPoint = -range / 2f; // pretty much arbitrary, but it's best to keep the sigmoid centered around 0 since tanh is between -1 and 1
        // xShift works out to the midpoint (min + max) / 2, so the tanh argument is 4 × (value -
        // midpoint) / range. For 0..30 this gives 0.5 at 15, about 0.018 at 0 and about 0.982 at
        // 30. min must differ from max.
        float xShift = min - inflectionPoint;
        return (tanh(value * 4f / range - 4f * xShift / range) + 1f) / 2f;
    }

    public static float tanh(float v)
    {
        // This is the identity tanh(v) = 1 - 2 / (e^(2v) + 1) with e approximated. For large v the
        // power overflows to infinity and the result is exactly 1.
        return
            1 - (2f / (Mathf.Pow(2.71828f, 2f * v) + 1));
    }

    /// <summary>
    /// Converts a percent (0-1.0) to a decibel value suited for an
    /// AudioMixer by doing a logarithm operation. Any values of zero
    /// or less return the constant minimum value of -80 dB.
    /// </summary>
    public static float percentToDb(float percent)
    {
        if (percent <= 0f)
        {
            return -80f;
        }
        // For example, 1 gives 0 dB, 0.5 gives about -6.02 dB and 0.0001 gives -80 dB. Inputs
        // above 1 give positive values.
        return 20f * Mathf.Log10(percent);
    }

    ////-------- Faster way to make procedural geometry than dunking them into arrays and lists and happy fungus ---------
    //Used to build quads for game entities (big square shapes that use a flat material) Width and Height are
    //0 to 1 percentages
    public static Mesh BuildQuad(float width, float height, bool doubleSided = false)
    {
        //Generate quad vertices and apply texture UV coordinates
        Mesh mesh = new Mesh();
        Vector3[] vericesArray = new Vector3[4];
        float half_height = height * 0.5f;
        float half_width = width * 0.5f;
        vericesArray[0] = new Vector3(-half_width, -half_height, 0);
        vericesArray[1] = new Vector3(-half_width, half_height, 0);
        // The quad is centred on the origin in the XY plane, with vertices 0/1 on the left edge
        // and 2/3 on the right.
        vericesArray[2] = new Vector3(half_width, -half_height, 0);
        vericesArray[3] = new Vector3(half_width, half_height, 0);

        Vector2[] uvs = new Vector2[vericesArray.Length];
        uvs[0] = new Vector2(0, 0);
        uvs[1] = new Vector2(0, 1);
        uvs[2] = new Vector2(1, 0);
        uvs[3] = new Vector2(1, 1);

        int[] tris;

        if (!doubleSided)
        {
            tris = new int[]
            {
                0, 1, 2,
                3, 2, 1
            };
        }
        else
        {
            tris = new int[]
            {
                0, 1, 2,
                3, 2, 1,

                0, 2, 1,
                3, 1, 2
            };
        }
        
        //Normals faces -z
        Vector3[] normals = new Vector3[vericesArray.Length];
        for(int normalsInc = 0; normalsInc < normals.Length; ++normalsInc)
        {
            normals[normalsInc] = Vector3.back;
        }

        // Vertices must be assigned before triangles, because Unity checks triangle indices
        // against the current vertex count.
        mesh.vertices = vericesArray;
        mesh.uv = uvs;
        mesh.triangles = tris;
        mesh.normals = normals;

        return mesh;
    }

    public static float getWaveOffset(Vector3 position)
    {
        // Each of the two terms is bounded by waterWaveHeight / 2, so the sum stays within ±0.05.
        float dis = Mathf.Sin(Time.time + position.x + position.z / 6.0f) * Mathf.Cos(Time.time) * waterWaveHeight / 2.0f;
        dis += Mathf.Sin(Time.time + 1.57f + position.x * waterPhaseX + position.z * waterPhaseZ) * Mathf.Sin(Time.time / 2.0f) * waterWaveHeight / 2.0f;
        return dis;
    }

    /// <returns>
    /// A visitor's affinity for a park affected by the temperature.
    /// A value from 0 to 1 where 0.5 is completely indiffent.
    /// </returns>
    public static float getTemperaturePreferenceMultiplicator(TemperaturePreference temperaturePreference)
    {
        // Returns 1.0 without a weather controller, and also for any preference other than HOT or
        // COLD.
        if (GameController.Instance.park.weatherController == null) {
            return 1.0f;
        }

        if (temperaturePreference == TemperaturePreference.HOT)
        {
            // With the 0..30 range, 15 degrees maps to 0.5. Rain scales HOT by 0.75, but COLD is
            // left unaffected by rain.
            float temperaturePreferenceMultiplicator = normalizedSigmoid(0f, 30.0f, GameController.Instance.park.weatherController.Temperature);
            if (GameController.Instance.park.weatherController.IsRaining)
            {
                temperaturePreferenceMultiplicator = temperaturePreferenceMultiplicator * 0.75f;
            }
            return temperaturePreferenceMultiplicator;
        }
        if (temperaturePreference == TemperaturePreference.COLD)
        {
            return 1.0f - normalizedSigmoid(0f, 30.0f, GameController.Instance.park.weatherController.Temperature);
        }
        return 1.0f;
    }

    //------------ Gizmo to label where seats are ---------
    //Respects the Seat tag if the transform passed in is a seat.
    public static void drawSeatsGizmo(Transform transform)
    {
        List<Transform> seatsList = new List<Transform>();
        recursiveFindTransformsStartingWith("Seat", transform, seatsList);
        // This colour is set once and applies to every sphere drawn for every seat.
        Gizmos.color = new Color(1.0f, 1.0f, 0.0f, 0.4f);
        foreach (Transform seatTransform in seatsList)
        {
            drawSittingPersonGizmo(seatTransform);
        }
    }

    //------------ Gizmo to label where seats are ---------
    public static void drawSittingPersonGizmo(Transform transform)
    {
        Gizmos.DrawSphere(transform.position, 0.05f); // butt
        // transform.up, forward and right are unit vectors, so these offsets are fixed world
        // distances along the seat's axes and ignore its scale.
        Vector3 leftFoot = transform.position - transform.up * 0.02f + transform.forward * 0.078f - transform.right * 0.045f;
        Gizmos.DrawSphere(leftFoot, 0.03f);
        Vector3 rightFoot = transform.position - transform.up * 0.02f + transform.forward * 0.078f + transform.right * 0.045f;
        Gizmos.DrawSphere(rightFoot, 0.03f);
        Vector3 head = transform.position + transform.up * 0.305f + transform.forward * 0.03f;
        Gizmos.DrawSphere(head, 0.1f); // head
        // Knees are placed relative to the feet, so moving a foot moves its knee with it.
        Vector3 leftKnee = leftFoot + transform.forward * 0.015f - transform.up * 0.07f;
        Gizmos.DrawSphere(leftKnee, 0.02f); // left shin
        Vector3 rightKnee = rightFoot + transform.forward * 0.015f - transform.up * 0.07f;
        Gizmos.DrawSphere(rightKnee, 0.02f); // right shin
    }

    //--------- Opens a url in Steam's built in browser instead of the user's default browser, if Steam is active ---------
    public static void openURL(string url)
    {
        if (SteamManager.Initialized)
        {
            // When Steam is initialized the page opens in the Steam overlay, and otherwise in the
            // system browser.
            Steamworks.SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        else
        {
            Application.OpenURL(url);
        }
    }
}
