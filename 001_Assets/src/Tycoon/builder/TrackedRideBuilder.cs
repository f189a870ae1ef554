/*
 * Starts a new tracked ride as one station segment on a single tile, then hands the ride to the
 * track builder window for further editing. The ghost is a preview ride with its own track and a
 * station laid straight through its local origin, all drawn with the ghost material. Previews snap
 * to tile centers and builds to tile corners. `build` adds the half tile back, so both end up on
 * the same center. A built station runs across the chosen forward direction, which is why the
 * build indicator is turned 90 degrees.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackedRideBuilder : Builder
{
    protected override void OnEnable()
    {
        base.OnEnable();
        // Hit tests for this builder are limited to the layers in mask 4096.
        this.hitLayerMask = 4096;
    }

    protected override void instantiateBuildableObjectPreview()
    {
        // The preview consists of a ride, a `Track4` and a station, all flagged as not serialized
        // and as previews, so the ghost is never saved as real park content.
        TrackedRide trackedRide = Instantiate<TrackedRide>(builtObjectGO as TrackedRide);
        trackedRide.dontSerialize = true;
        trackedRide.isPreview = true;
        trackedRide.Initialize();
        this.ghost = trackedRide.gameObject;
        this.ghost.name = "Ghost";
        this.ghost.transform.parent = base.transform;
        Track4 component = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
        trackedRide.Track = component;
        component.dontSerialize = true;
        component.isPreview = true;
        component.Initialize();
        Vector3 p = new Vector3(0f, 0f, 0f);
        Station stationPrefab = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Station>(Prefabs.Station);
        stationPrefab.dontSerialize = true;
        stationPrefab.isPreview = true;
        stationPrefab.dontRenderTunnels = true;
        // A straight curve one unit long along local x, centered on the ghost's origin.
        CubicBezier curve = new CubicBezier
        {
            p0 = p + new Vector3(-0.5f, 0f, 0f),
            p1 = p + new Vector3(-0.25f, 0f, 0f),
            p2 = p + new Vector3(0.25f, 0f, 0f),
            p3 = p + new Vector3(0.5f, 0f, 0f)
        };
        stationPrefab.addCurve(curve);
        // The station is added to the track and given its curve before `Initialize` runs on it.
        // Its platform block is then moved to local (0.5, 0, 0).
        component.addSegment(stationPrefab, 0);
        stationPrefab.Initialize();
        stationPrefab.stationPlatformBlock.transform.localPosition = new Vector3(0.5f, 0f, 0f);
        this.actualBuiltObjects.Add(trackedRide);
        this.actualBuiltObjects.Add(stationPrefab);
        // The whole preview hierarchy is moved to layer 0 and recoloured with the ghost material.
        ExtensionMethods.SetLayerRecursively(this.ghost, 0);
        Utility.turnIntoMaterial(this.ghost.transform, this.ghostMaterialInstance);
    }

    protected override void instantiateBuildIndicator()
    {
        this.buildIndicator = Instantiate<GameObject>(this.buildIndicatorGO);
        this.buildIndicator.transform.parent = base.transform;
        GameObject gameObject = Instantiate<GameObject>(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
        gameObject.transform.parent = this.buildIndicator.transform;
        // A grid-cell projector hangs one unit above the indicator.
        gameObject.transform.localPosition = new Vector3(0f, 1f, 0f);
    }

    protected override void instantiateNoBuildIndicator()
    {
        this.buildIndicator = Instantiate<GameObject>(this.buildIndicatorNoBuildGO);
        this.buildIndicator.transform.parent = base.transform;
    }

    protected override void setBuildIndicatorForward()
    {
        // Rotating forward by 90 degrees about up gives the track's running direction. For forward
        // (0,0,1) the indicator points along (1,0,0), the same axis as the built station curve.
        this.buildIndicator.transform.forward = Quaternion.AngleAxis(90f, Vector3.up) * this.forward;
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override Vector3 makeValidPreviewPosition(Vector3 position)
    {
        // The preview snaps to the tile center. A cursor at (3.7, y, 5.2) gives (3.5, h, 5.5).
        return new Vector3((float)((int)position.x) + 0.5f, this.getRoundedHeight(position.y), (float)((int)position.z) + 0.5f);
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        // The build position is the tile corner, here (3, h, 5). `build` adds (0.5, 0, 0.5) to it
        // again.
        return new Vector3((float)((int)position.x), this.getRoundedHeight(position.y), (float)((int)position.z));
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        Vector3 tileCenterPos = position + new Vector3(0.5f, 0f, 0.5f);
        TrackedRide trackedRide = Instantiate<TrackedRide>(builtObjectGO as TrackedRide);
        trackedRide.transform.position = tileCenterPos;
        trackedRide.Initialize();
        Track4 track = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
        trackedRide.Track = track;
        track.Initialize();
        TrackSegment4 segment = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackSegment4>(Prefabs.Station);
        // `LookRotation(forward)` turns local x to the right of `forward`, so the one-unit station
        // runs across the facing. With forward (0,0,1) it spans x = 3.0 to 4.0 around center (3.5,
        // h, 5.5).
        CubicBezier curve = new CubicBezier
        {
            p0 = tileCenterPos + Quaternion.LookRotation(forward) * new Vector3(-0.5f, 0f, 0f),
            p1 = tileCenterPos + Quaternion.LookRotation(forward) * new Vector3(-0.25f, 0f, 0f),
            p2 = tileCenterPos + Quaternion.LookRotation(forward) * new Vector3(0.25f, 0f, 0f),
            p3 = tileCenterPos + Quaternion.LookRotation(forward) * new Vector3(0.5f, 0f, 0f)
        };
        segment.addCurve(curve);
        track.addSegment(segment, 0);
        segment.Initialize();
        // The ride and the station segment are yielded separately. `onAfterBuild` therefore sees
        // both and acts only on the ride.
        yield return trackedRide;
        yield return segment;
        yield break;
    }

    protected override void onAfterBuild(BuildableObject builtObjectInstance)
    {
        TrackedRide trackedRide = builtObjectInstance as TrackedRide;
        if (trackedRide == null)
        {
            return;
        }
        // The track builder window is opened with the station toggle on, and editing of the new
        // ride starts at once.
        Parkitect.UI.UIWindow window = Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.UIWindow>(ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO, null);
        TrackBuilder window_comp = window.GetComponent<TrackBuilder>();
        window_comp.stationToggle.isOn = true;
        window_comp.onStartEditing(trackedRide);
    }

    protected override void startAnimateSpawn(BuildableObject buildObjectInstance)
    {
    }

    public GameObject buildIndicatorGO;

    public GameObject buildIndicatorNoBuildGO;
}
