/*
 * Floods a water body from a previewed tile, and removes water with a right click. The base
 * builder moves a ghost position, which is snapped here to tile centres. Whenever that position
 * changes, the build indicator is rebuilt as one flat quad per tile that WaterFlooding reports as
 * flooded from that point. The quads come from a pool that is reused between rebuilds and detached
 * before the indicator is torn down, and Kill destroys them. Building first unfloods and then
 * floods at the position, and every position is accepted.
 */
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Fabric;

/// <summary>
/// Floods areas with water and removes it again.
/// </summary>
public class WaterTools : TabbedBuilder
{
	/// <summary>
	/// Reusable quads for the flood preview; they are kept across rebuilds and destroyed only in
	/// Kill.
	/// </summary>
	private List<PlaneMarker> planeMarkers = new List<PlaneMarker>();

	protected override void Awake()
	{
		base.Awake();
		maintainGhostHeight = false;
	}

	protected override void Update()
	{
		base.Update();

		// A right click removes water from the body under the cursor, found by raycasting the
		// Water layer only.
		if (Input.GetMouseButtonDown(1))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, float.PositiveInfinity, (int) Layers.Water))
			{
				WaterFlooding.unflood(hit.point);
			}
		}			
	}

	protected override void onGhostTargetPositionChanged()
	{
		base.onGhostTargetPositionChanged();
		// The preview depends on the flood result at the new position, so it is discarded and
		// rebuilt on every move.
		destroyBuildIndicator();
		instantiateBuildIndicator();
	}

	protected override bool forceDontUseHeightMarker()
	{
	    return true;
    }

    public override void escapeOut() { }

	protected override void OnEnable()
	{
		base.OnEnable();

		onlyBuildOne = false;
		moveGhostToPreviewPosition = false;

		Initialize();
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position)
	{
		EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.buildWater.name);

		// Unflooding first clears any water already at the position before flooding again from it.
		WaterFlooding.unflood(position);
		WaterFlooding.flood(position);

		yield return null;
	}

	protected override float getHeightChangeDelta()
	{
		return 0.25f;
	}

	protected override Vector3 makeValidPreviewPosition(Vector3 position)
	{
		// Casting to int drops the fraction, so x 3.8 becomes 3.5, the tile centre. The height is
		// lowered by 0.05 after rounding, and the result is clamped into the park.
		Vector3 newPosition = gameController.park.clampToValidPosition(new Vector3((int)position.x + 0.5f, getRoundedHeight(position.y) - 0.05f, (int)position.z + 0.5f));
		return newPosition;
	}

	protected override void instantiateBuildIndicator()
	{
		rebuildBuildMarker(ghostPos);
	}

	protected override void instantiateNoBuildIndicator()
	{
		rebuildBuildMarker(ghostPos);
	}

	protected override BuildableObject.CanBuild canBuildAt()
	{
		return new BuildableObject.CanBuild() { result = true };
	}

	protected override Vector3 getAutoRotation()
	{
		return Vector3.zero;
	}

	protected override void Kill()
	{
		base.Kill();
		for (int i = 0; i < planeMarkers.Count; ++i)
		{
			Destroy(planeMarkers[i].gameObject);
		}

		planeMarkers.Clear();
	}

	protected override void destroyBuildIndicator()
	{
		// Markers are unparented first, so they are no longer children of the indicator when the
		// base class tears it down and can be reused by the next rebuild.
		removePlaneMarkersFromBuildIndicator();
		base.destroyBuildIndicator();
	}

	private void removePlaneMarkersFromBuildIndicator()
	{
		for (int i = 0; i < planeMarkers.Count; ++i)
		{
			PlaneMarker marker = planeMarkers[i];
			marker.gameObject.transform.parent = null;
			marker.gameObject.SetActive(false);
		}
	}

	private void rebuildBuildMarker(Vector3 position)
	{
		int planeMarkerCount = 0;

		// Tiles the flood would cover from this position and height.
		LandPatchesList floodedTiles = WaterFlooding.getFloodedTiles(position);

		removePlaneMarkersFromBuildIndicator();

		// A fresh indicator object under this tool becomes the parent of the visible markers.
		buildIndicator = new GameObject("WaterBuildIndicator");
		buildIndicator.transform.parent = transform;

		foreach (LandPatch landPatch in floodedTiles.landPatches)
		{
			Vector3 viewportUpp = Camera.main.WorldToViewportPoint(new Vector3(landPatch.x + 0.5f, position.y, landPatch.z + 0.5f));

			// we dont draw the plane markers if the camera cant see them (optimization)
			if (viewportUpp.x < -0.2 || viewportUpp.x > 1.2 || viewportUpp.y < -0.2 || viewportUpp.y > 1.2)
				continue;

			// use existing plane markers (objects are reused for optimization)
			PlaneMarker marker;
			if (planeMarkerCount < planeMarkers.Count)
			{
				marker = planeMarkers[planeMarkerCount];
			}
			else //create plane markers if needed
			{
				marker = new PlaneMarker(ghostMaterialInstance);
				planeMarkers.Add(marker);
			}

			// put it on screen
			marker.gameObject.SetActive(true);

			// Vertices carry the tile's corners at the preview height directly; the marker
			// transform only adds a 0.04 downward offset relative to the indicator.
			marker.vertices[0] = new Vector3(landPatch.x, position.y, landPatch.z);
			marker.vertices[1] = new Vector3(landPatch.x + 1, position.y, landPatch.z);
			marker.vertices[2] = new Vector3(landPatch.x + 1, position.y, landPatch.z + 1);
			marker.vertices[3] = new Vector3(landPatch.x, position.y, landPatch.z + 1);

			marker.mesh.vertices = marker.vertices;
			// Bounds are recalculated because the vertices moved; without this, culling would use
			// the old bounds.
			marker.mesh.RecalculateBounds();

			marker.gameObject.transform.parent = buildIndicator.transform;

			marker.gameObject.transform.localPosition = new Vector3(0f, -0.04f, 0f);
			marker.gameObject.transform.localRotation = Quaternion.identity;
			++planeMarkerCount;
		}
	}

	/// <summary>
	/// Object with a single-quad mesh whose vertex array is kept, so rebuildBuildMarker can move
	/// the quad without building a new mesh.
	/// </summary>
	class PlaneMarker
	{
		public GameObject gameObject;
		public Vector3[] vertices;
		public Mesh mesh;

		public PlaneMarker(Material ghostMaterialInstance)
		{
			gameObject = new GameObject ("PlaneMarker");
			gameObject.AddComponent<MeshRenderer> ();
			MeshFilter m = gameObject.AddComponent<MeshFilter> ();

			mesh = new Mesh ();
			Vector2[] uvs;
			int[] triangles;

			//create a plane
			vertices = new Vector3[4];
			vertices [0] = new Vector3 (0.0f, 0.0f, 0.0f);
			vertices [1] = new Vector3 (1.0f, 0.0f, 0.0f);
			vertices [2] = new Vector3 (1.0f, 0.0f, 1.0f);
			vertices [3] = new Vector3 (0.0f, 0.0f, 1.0f);

			uvs = new Vector2[4];
			uvs [0] = new Vector2 (1.0f, 1.0f);
			uvs [1] = new Vector2 (1.0f, 0.0f);
			uvs [2] = new Vector2 (0.0f, 1.0f);
			uvs [3] = new Vector2 (0.0f, 0.0f);

			// Two triangles sharing the edge between vertices 1 and 3 cover the unit square.
			triangles = new int[6];
			triangles [0] = 0;
			triangles [1] = 3;
			triangles [2] = 1;
			triangles [3] = 1;
			triangles [4] = 3;
			triangles [5] = 2;

			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = triangles;

			mesh.RecalculateNormals ();

			m.mesh = mesh;

			gameObject.GetComponent<Renderer>().material = ghostMaterialInstance;
		}

	}
}
