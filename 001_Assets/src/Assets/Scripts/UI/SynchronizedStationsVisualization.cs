/*
 * Shows how the selected attraction's stations are synchronized with other stations. Starting from
 * each of its stations, the code follows synchronized-station links transitively, collecting each
 * unordered pair once. Pairs that touch the attraction go into the direct extruder and the rest
 * into the indirect one. Both are merged into one mesh whose material list matches that order.
 * Each rebuild destroys the markers, name tooltips and mesh made by the previous one.
 */
using System.Collections.Generic;
using UnityEngine;

public class SynchronizedStationsVisualization : MonoBehaviour
{
    /// <summary>
    /// An unordered pair of stations. isEqualTo matches the two stations in either order.
    /// </summary>
    private class StationDependency
    {
        public StationDependency(StationController stationController1, StationController stationController2)
        {
            this.stationController1 = stationController1;
            this.stationController2 = stationController2;
        }

        public StationController stationController1 { get; private set; }

        public StationController stationController2 { get; private set; }

        /// <summary>
        /// True if either end belongs to the attraction. Such a line is drawn with the direct
        /// material.
        /// </summary>
        public bool belongsTo(Attraction attraction)
        {
            return stationController1.getAttraction() == attraction || stationController2.getAttraction() == attraction;
        }

        public bool isEqualTo(StationController stationController1, StationController stationController2)
        {
            return (this.stationController1 == stationController1 || this.stationController1 == stationController2) &&
                (this.stationController2 == stationController1 || this.stationController2 == stationController2);
        }
    }

    public Material directlyDependantLineMaterial;
    public Material indirectlyDependantLineMaterial;
    public GameObject synchronizedStationMarkerGO;

    private const float lineWidth = 0.1f;
    private Attraction attraction;
    private MeshFilter meshFilter;

    private MeshRenderer meshRenderer;
    private IList<Object> objectsNeedingCleanup = new List<Object>();

    private void Awake()
    {
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshFilter = gameObject.AddComponent<MeshFilter>();
    }

    private void OnDestroy()
    {
        cleanup();
    }

    private void cleanup()
    {
        foreach (Object objectNeedingCleanup in objectsNeedingCleanup)
        {
            Destroy(objectNeedingCleanup);
        }

        objectsNeedingCleanup.Clear();
    }

    public void setAttraction(Attraction attraction)
    {
        this.attraction = attraction;
        // Rebuilds at once, so the attraction must be set before any updateVisualization call.
        updateVisualization();
    }

    public void updateVisualization()
    {
        cleanup();

        PlaneExtruder directLineExtruder = new PlaneExtruder(lineWidth);
        directLineExtruder.setUVRange(0, 1, 1, 1);

        PlaneExtruder indirectLineExtruder = new PlaneExtruder(lineWidth);
        indirectLineExtruder.setUVRange(0, 1, 1, 1);

        IList<StationDependency> stationDependencies = collectStationDependencies();

        foreach (StationDependency stationDependency in stationDependencies)
        {
            Vector3 point1 = stationDependency.stationController1.getPosition();
            Vector3 point2 = stationDependency.stationController2.getPosition();

            Vector3 direction = (point1 - point2).normalized;
            PlaneExtruder lineExtruder = directLineExtruder;
            // A pair between two stations of other attractions is reachable only through the
            // chain, so it uses the indirect material.
            if (!stationDependency.belongsTo(attraction))
            {
                lineExtruder = indirectLineExtruder;
            }
            lineExtruder.extrude(point1, direction, Vector3.up);
            lineExtruder.extrude(point2, direction, Vector3.up);
            lineExtruder.end();

            // Markers are made per pair, so a station in several pairs gets one marker for each.
            GameObject instance = Object.Instantiate(synchronizedStationMarkerGO);
            instance.transform.position = point1;
            instance.transform.up = Vector3.up;
            objectsNeedingCleanup.Add(instance);

            instance = Object.Instantiate(synchronizedStationMarkerGO);
            instance.transform.position = point2;
            instance.transform.up = Vector3.up;
            objectsNeedingCleanup.Add(instance);
        }

        // references
        foreach (StationController stationController in attraction.getStationControllers())
        {
            var instance = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.worldTooltipGO);
            instance.setData(stationController.getPosition(), stationController.getName());
            instance.showInstantly();

            objectsNeedingCleanup.Add(instance.gameObject);
        }

        // Material order matches the order the extruders are added below.
        meshRenderer.sharedMaterials = new Material[] {directlyDependantLineMaterial, indirectlyDependantLineMaterial};

        meshFilter.sharedMesh =
            MeshCombiner.start()
                .add(directLineExtruder)
                .add(indirectLineExtruder)
                .end(transform.worldToLocalMatrix);
        objectsNeedingCleanup.Add(meshFilter.sharedMesh);
    }

    private IList<StationDependency> collectStationDependencies()
    {
        List<StationDependency> stationDependencies = new List<StationDependency>();

        foreach (StationController stationController in attraction.getStationControllers())
        {
            addDependentStations(stationController, stationDependencies);
        }

        return stationDependencies;
    }

    private void addDependentStations(StationController stationController,
        IList<StationDependency> stationDependencies)
    {
        // Depth-first walk: a pair is added only if it is new, and only a new pair leads to
        // recursion. That ends the walk on cycles. Example: A syncs with B, B with A and C. The
        // walk adds A-B, then B-C, and skips B-A and C-B.
        var stationControllers = stationController.getSynchronizedStations();
        foreach (StationController dependantStation in stationControllers)
        {
            if (stationDependencyExists(stationDependencies, stationController, dependantStation))
            {
                continue;
            }

            StationDependency dependency = new StationDependency(stationController, dependantStation);
            stationDependencies.Add(dependency);

            addDependentStations(dependantStation, stationDependencies);
        }
    }

    private bool stationDependencyExists(IList<StationDependency> stationDependencies,
        StationController stationController1,
        StationController stationController2)
    {
        // A linear scan per check, so collecting n pairs costs on the order of n² comparisons.
        for (int i = 0; i < stationDependencies.Count; i++)
        {
            if (stationDependencies[i].isEqualTo(stationController1, stationController2))
            {
                return true;
            }
        }

        return false;
    }
}
