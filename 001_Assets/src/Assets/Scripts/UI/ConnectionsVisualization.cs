/*
 * Draws a flat line strip and two position markers for each queued point pair. addConnection only
 * sets a dirty flag, so several additions in one frame trigger a single rebuild in Update. Every
 * rebuild first destroys the markers and mesh made by the previous one, which are tracked in
 * objectsNeedingCleanup.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectionsVisualization : MonoBehaviour
{
    private class Connection
    {
        public Connection(Vector3 point1, Vector3 point2)
        {
            this.point1 = point1;
            this.point2 = point2;
        }

        public Vector3 point1 { get; private set; }

        public Vector3 point2 { get; private set; }
    }

    public Material connectionLineMaterial;
    public GameObject positionMarkerGO;

    private const float lineWidth = 0.1f;

    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private bool needsUpdate;

    /// <summary>
    /// Every instance and mesh this component creates goes here, so cleanup can destroy them before
    /// the next rebuild and on destroy.
    /// </summary>
    private IList<Object> objectsNeedingCleanup = new List<Object>();
    private IList<Connection> connections = new List<Connection>();

    private void Awake()
    {
        // Mesh components are added at runtime, so the prefab must not already carry them.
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

    public void addConnection(Vector3 point1, Vector3 point2)
    {
        connections.Add(new Connection(point1, point2));
        needsUpdate = true;
    }

    public void clear()
    {
        connections.Clear();
        cleanup();
    }

    private void Update()
    {
        if (needsUpdate)
        {
            needsUpdate = false;
            updateVisualization();
        }
    }

    public void updateVisualization()
    {
        cleanup();

        PlaneExtruder lineExtruder = new PlaneExtruder(lineWidth);
        // Each strip maps the UV range set here.
        lineExtruder.setUVRange(0, 1, 1, 1);

        foreach (Connection connection in connections)
        {
            Vector3 point1 = connection.point1;
            Vector3 point2 = connection.point2;

            // The same direction is used at both ends, so each strip stays straight between its
            // two points.
            Vector3 direction = (point1 - point2).normalized;
            lineExtruder.extrude(point1, direction, Vector3.up);
            lineExtruder.extrude(point2, direction, Vector3.up);
            // Closes the current strip so the next connection starts a separate one instead of
            // joining onto this one.
            lineExtruder.end();

            GameObject instance = Object.Instantiate(positionMarkerGO);
            instance.transform.position = point1;
            instance.transform.up = Vector3.up;
            objectsNeedingCleanup.Add(instance);

            instance = Object.Instantiate(positionMarkerGO);
            instance.transform.position = point2;
            instance.transform.up = Vector3.up;
            objectsNeedingCleanup.Add(instance);
        }

        meshRenderer.sharedMaterial = connectionLineMaterial;

        // The extruder works in world positions, and worldToLocalMatrix converts them so the mesh
        // lines up under this transform wherever the object sits.
        meshFilter.sharedMesh = lineExtruder.getMesh(transform.worldToLocalMatrix);
        // The mesh is created by every rebuild, so it is tracked here and destroyed by the next
        // cleanup.
        objectsNeedingCleanup.Add(meshFilter.sharedMesh);
    }
}
