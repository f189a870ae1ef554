/*
 * Draws one park zone on the terrain as a translucent fill over its land patches, with border
 * quads on each patch edge that faces a patch outside the zone, and a floating name label. setZone
 * builds all of this and subscribes to the zone's name and colour events, so the label and
 * materials update in place. OnDestroy unsubscribes, returns the border quads to their pool and
 * destroys the highlight and the label.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class ZoneVisualization : MonoBehaviour
{
	public Material zoneTileMaterial;

	public Material zoneBorderTileMaterial;

	public Material zoneBorderTileMaterialInstance;

	private TerrainAreaHighlight zoneAreaHighlight;

	private UIWorldSpaceText nameText;

	private Material zoneMaterialInstance;

	private Zone zone;

	private List<TerrainQuad> zoneTiles = new List<TerrainQuad>();

	public void setZone(Zone zone)
	{
		this.zone = zone;
		this.nameText = UnityEngine.Object.Instantiate<UIWorldSpaceText>(ScriptableSingleton<UIAssetManager>.Instance.uiCenteredWorldSpaceTextGO);
		// Material copies let each zone carry its own colour without changing the shared assets.
		this.zoneMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.zoneTileMaterial);
		this.zoneBorderTileMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.zoneBorderTileMaterial);
		this.zoneAreaHighlight = UnityEngine.Object.Instantiate<TerrainAreaHighlight>(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightGO);
		this.zoneAreaHighlight.setMaterial(this.zoneMaterialInstance);
		this.zoneAreaHighlight.transform.parent = base.transform;
		foreach (LandPatch current in zone.getLandPatches())
		{
			this.zoneAreaHighlight.addLandPatch(current);
			foreach (LandPatchNeighbour current2 in current.getAdjacent())
			{
				LandPatch landPatch = current2.landPatch;
				// Neighbours in any other zone, or in none, count as outside; a patch with two
				// outside neighbours gets two quads.
				if (landPatch.Zone != zone)
				{
					TerrainQuad terrainQuad = ScriptableSingleton<AssetManager>.Instance.terrainQuadGO.Spawn<TerrainQuad>();
					terrainQuad.meshRenderer.sharedMaterial = this.zoneBorderTileMaterialInstance;
					// Each quad sits at the patch centre, half a unit in on x and z, and faces the
					// outside neighbour.
					terrainQuad.transform.position = new Vector3((float)current.x + 0.5f, 0f, (float)current.z + 0.5f);
					terrainQuad.transform.forward = landPatch.BaseCenterPosition - current.BaseCenterPosition;
					terrainQuad.project();
					terrainQuad.transform.parent = base.transform;
					this.zoneTiles.Add(terrainQuad);
				}
			}
		}
		this.zoneAreaHighlight.render();
		this.updateNameUI();
		this.updateColorUI();
		this.zone.OnNameChanged += new Zone.OnNameChangedHandler(this.updateNameUI);
		this.zone.OnColorChanged += new Zone.OnColorChangedHandler(this.updateColorUI);
	}

	private void OnDestroy()
	{
		if (GameController.Instance.isQuittingGame)
		{
			return;
		}
		this.zone.OnNameChanged -= new Zone.OnNameChangedHandler(this.updateNameUI);
		this.zone.OnColorChanged -= new Zone.OnColorChangedHandler(this.updateColorUI);
		UnityEngine.Object.Destroy(this.zoneAreaHighlight.gameObject);
		foreach (TerrainQuad current in this.zoneTiles)
		{
			// The quads came from Spawn, so they go back to the pool instead of being destroyed.
			current.Recycle<TerrainQuad>();
		}
		UnityEngine.Object.Destroy(this.nameText.gameObject);
	}

	private void updateNameUI()
	{
		this.nameText.text.text = this.zone.Name;
		this.nameText.text.color = this.zone.Color;
		this.nameText.transform.position = this.zone.getCenterPoint();
	}

	private void updateColorUI()
	{
		Color color = this.zone.Color;
		// The fill uses the zone colour at 0.2 alpha while the border uses it opaque; the label is
		// refreshed too so that its colour follows.
		color.a = 0.2f;
		this.zoneMaterialInstance.color = color;
		this.zoneBorderTileMaterialInstance.color = this.zone.Color;
		this.updateNameUI();
	}
}
