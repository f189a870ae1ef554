/*
 * Builds and shows a water surface mesh for a set of land patches and drives rain particle effects
 * on it. Adding or removing a patch only marks the chunk dirty, and the next Update rebuilds the
 * whole mesh from the patch set. Each rebuild adds one flat quad per patch, plus a vertical skirt
 * for each side that lies on the park border, and groups the triangle indices by material into
 * submeshes. The vertex, normal and uv lists are reused and cleared at the end of every rebuild.
 * After a rebuild, and whenever raining or visibility changes, rain effects are respawned on
 * submerged patches or stopped and recycled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;
using Fabric;
using ProtoBuf;

public class WaterChunk : MonoBehaviour {
	Mesh waterMesh;
	Renderer meshRenderer;

	/// <summary>
	/// requiresUpdate lets many add and remove calls in one frame cause a single rebuild;
	/// hasParticlesAttached lets detach skip work when nothing was spawned.
	/// </summary>
	bool requiresUpdate = false, hasParticlesAttached = false;
	List<Vector3> vertices = new List<Vector3> (400);
	List<Vector3> normals = new List<Vector3> (400);
	List<Vector2> uv = new List<Vector2> (400);

	LandChunk.MaterialManager materialManager = new LandChunk.MaterialManager ();
	HashSet<LandPatch> landPatches = new HashSet<LandPatch> ();

	void Awake() {
		meshRenderer = GetComponent<Renderer> ();
		waterMesh = new Mesh ();
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter> ();
		meshFilter.sharedMesh = waterMesh;

		// The chunk stays hidden until a rebuild produces vertices.
		meshRenderer.enabled = false;

		EventManager.Instance.OnRainingChanged += onRainingChanged;
	}

	void OnDestroy() {
		if (GameController.Instance.isQuittingGame)
			return;
		
		detachRainParticles ();

		EventManager.Instance.OnRainingChanged -= onRainingChanged;
	}

	public void addLandPatch(LandPatch landPatch) {
		landPatches.Add (landPatch);
		requiresUpdate = true;
	}

	public void removeLandPatch(LandPatch landPatch) {
		// Only a patch that was actually in the set marks the mesh dirty.
		if (landPatches.Remove (landPatch))
			requiresUpdate = true;
	}

	void Update() {
		if (requiresUpdate) {
			requiresUpdate = false;
			render ();
		}
	}

	void render() {
		foreach (LandPatch current in landPatches) {
			// Indices point into the shared vertex list, so each quad is offset by the vertices
			// already added; for example, the third plain patch uses vertices 8 to 11.
			int indexCount = vertices.Count;
			float height = current.WaterHeight;
			vertices.Add (new Vector3 (current.x, height, current.z));
			vertices.Add (new Vector3 (current.x + 1, height, current.z));
			vertices.Add (new Vector3 (current.x + 1, height, current.z + 1));
			vertices.Add (new Vector3 (current.x, height, current.z + 1));
			
			normals.Add(Vector3.up);
			normals.Add(Vector3.up);
			normals.Add(Vector3.up);
			normals.Add(Vector3.up);
			
			uv.Add (new Vector2 (0, 0));
			uv.Add (new Vector2 (1, 0));
			uv.Add (new Vector2 (1, 1));
			uv.Add (new Vector2 (0, 1));
			
			// Triangles (0,2,1) and (0,3,2) wind clockwise when seen from above, so the surface
			// faces up in Unity.
			materialManager.addIndex (indexCount, AssetManager.Instance.waterMaterial);
			materialManager.addIndex (indexCount + 2, AssetManager.Instance.waterMaterial);
			materialManager.addIndex (indexCount + 1, AssetManager.Instance.waterMaterial);
			
			materialManager.addIndex (indexCount, AssetManager.Instance.waterMaterial);
			materialManager.addIndex (indexCount + 3, AssetManager.Instance.waterMaterial);
			materialManager.addIndex (indexCount + 2, AssetManager.Instance.waterMaterial);
			
			// A patch on the park border gets a skirt on that side, and a corner patch gets two;
			// the side number picks the CornerPoints pair in addSide.
			if (current.z <= 0)
				addSide (current, 0);
			if (current.x >= GameController.Instance.park.xSize-1)
				addSide(current, 1);
			if (current.z >= GameController.Instance.park.zSize-1) 
				addSide (current, 2);
			if (current.x <= 0) 
				addSide(current, 3);
		}
		
		// With no patches, the old mesh data is left in place and only the renderer is switched
		// off below.
		if (vertices.Count > 0) {
			waterMesh.Clear();
			meshRenderer.sharedMaterials = materialManager.getMaterials().ToArray();
			
			// Submesh i is drawn with material i, so the materials and index lists are read in
			// matching order.
			waterMesh.subMeshCount = materialManager.getMaterials().Count;
			waterMesh.SetVertices(vertices);
			waterMesh.SetNormals (normals);

			List<List<int>> lists = materialManager.getIndizesLists();
			for (int i = 0; i < lists.Count; i++) {
				List<int> list = lists[i];
				waterMesh.SetTriangles (list, i);
			}
			
			waterMesh.SetUVs(0, uv);
			
			gameObject.GetComponent<MeshCollider>().sharedMesh = waterMesh;
		}
		meshRenderer.enabled = vertices.Count > 0;

		// Replacement materials are reapplied because sharedMaterials was just overwritten.
		MaterialReplacementManager replacementManager = GetComponent<MaterialReplacementManager> ();
		if (replacementManager != null) {
			replacementManager.reapplyWithChangedOriginalMaterials ();
		}
		
		vertices.Clear();
		normals.Clear();
		uv.Clear();
		
		materialManager.Clear ();
		
		// Existing effects are removed at once, because the patch set may have changed, and are
		// then respawned if it is raining.
		if (hasParticlesAttached)
			recycle ();
		updateRainParticles ();
	}
	
	/// <summary>
	/// Corners side and side+1 form the edge, wrapping so side 3 uses corners 3 and 0. The normal
	/// is the horizontal direction from cross(edge, up). The quad runs from water height down to y
	/// = -0.5, and its bottom corners are moved 0.01 against the normal.
	/// </summary>
	void addSide(LandPatch landPatch, int side) {
		int indexer = side;
		int miIndexer = (indexer + 1) % 4;
		Vector3[] cornerPoints = landPatch.CornerPoints;
		Vector3 normal = Vector3.Cross (cornerPoints[indexer]-cornerPoints[miIndexer], Vector3.up).normalized;


		const float WATER_OFFSET = 0.01f;
		const float SIDE_HEIGHT = -0.5f;
		int indexCount = vertices.Count;
		float height = landPatch.WaterHeight;

		vertices.Add(new Vector3(cornerPoints[indexer].x, height, cornerPoints[indexer].z));	//Ecken im Uhrzeigersinn
		vertices.Add(new Vector3(cornerPoints[miIndexer].x, height, cornerPoints[miIndexer].z));
		vertices.Add(new Vector3(cornerPoints[miIndexer].x-normal.x*WATER_OFFSET, SIDE_HEIGHT, cornerPoints[miIndexer].z-normal.z*WATER_OFFSET));
		vertices.Add(new Vector3(cornerPoints[indexer].x-normal.x*WATER_OFFSET, SIDE_HEIGHT, cornerPoints[indexer].z-normal.z*WATER_OFFSET));

		normals.Add (normal);
		normals.Add (normal);
		normals.Add (normal);
		normals.Add (normal);
		
		uv.Add (new Vector2 (0, 0));
		uv.Add (new Vector2 (1, 0));
		uv.Add (new Vector2 (1, 1));
		uv.Add (new Vector2 (0, 1));
		
		// Triangles (0,1,3) and (1,2,3) cover the skirt quad.
		materialManager.addIndex (indexCount, AssetManager.Instance.waterEdgeMaterial);
		materialManager.addIndex (indexCount + 1, AssetManager.Instance.waterEdgeMaterial);
		materialManager.addIndex (indexCount + 3, AssetManager.Instance.waterEdgeMaterial);
		
		materialManager.addIndex (indexCount + 1, AssetManager.Instance.waterEdgeMaterial);
		materialManager.addIndex (indexCount + 2, AssetManager.Instance.waterEdgeMaterial);
		materialManager.addIndex (indexCount + 3, AssetManager.Instance.waterEdgeMaterial);
	}

	#region Rain Effects
	public void onRainingChanged(bool raining) {
		updateRainParticles ();
	}
	

	void OnBecameVisible() {
		updateRainParticles ();
	}

	void OnBecameInvisible() {
		if (GameController.Instance.isQuittingGame)
			return;

		detachRainParticles ();
	}

	void updateRainParticles() {
		if (GameController.Instance.park.weatherController != null && GameController.Instance.park.weatherController.IsRaining)
			attachRainParticles ();
		else
			detachRainParticles ();
	}

	/// <summary>
	/// Effects spawn only while the chunk is on screen. Any pending delayed recycle is cancelled
	/// and current effects are removed first, so a patch never gets a doubled set.
	/// </summary>
	void attachRainParticles() {
		if (!meshRenderer.isVisible)
			return;

		StopCoroutine ("recycleDelayed");
		recycle ();
		foreach (LandPatch lp in landPatches) {
			//hide above water
			float waterHeight = lp.WaterHeight;
			if (lp.getHighestHeight () > waterHeight)
				continue;

			Vector3 pos = new Vector3 (lp.x+0.5f, waterHeight, lp.z+0.5f);
			// Each patch gets two effects at its centre. They are parented to this chunk so
			// recycle can find them with GetComponentsInChildren.
			WaterParticleEffect waterParticleEffect = AssetManager.Instance.waterStormWaveGO.Spawn ();
			waterParticleEffect.transform.position = pos;

			waterParticleEffect.transform.parent = transform;
			waterParticleEffect.start ();

			waterParticleEffect = AssetManager.Instance.waterRainSplashGO.Spawn ();
			waterParticleEffect.transform.position = pos;

			waterParticleEffect.transform.parent = transform;
			waterParticleEffect.start ();

			// This flag is set only if at least one patch received effects.
			hasParticlesAttached = true;
		}
	}

	void detachRainParticles() {
		if (!hasParticlesAttached)
			return;
		
		// While visible, emission stops and the effects are recycled after 15 seconds so the
		// existing particles can play out; while hidden, they are recycled at once.
		if (meshRenderer.isVisible)
			StartCoroutine ("recycleDelayed");
		else
			recycle ();
	}

	/// <summary>
	/// This is started by its string name so attachRainParticles can cancel it with StopCoroutine.
	/// </summary>
	IEnumerator recycleDelayed() {
		WaterParticleEffect[] waterParticleEffects = GetComponentsInChildren<WaterParticleEffect>();
		foreach (WaterParticleEffect waterParticleEffect in waterParticleEffects) {
			waterParticleEffect.particleSystemInstance.Stop();
		}

		yield return new WaitForSeconds(15);
		recycle ();
	}

	void recycle() {
		WaterParticleEffect[] waterParticleEffects = GetComponentsInChildren<WaterParticleEffect>();
		foreach (WaterParticleEffect waterParticleEffect in waterParticleEffects) {
			waterParticleEffect.particleSystemInstance.Stop();
			waterParticleEffect.Recycle();
		}


		hasParticlesAttached = false;
	}
	#endregion
}
