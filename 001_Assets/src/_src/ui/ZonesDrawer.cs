/*
 * Keeps one ZoneVisualization per park zone, rebuilding the whole set from scratch on Start and
 * whenever the park reports a zone added or removed. Old visualizations are destroyed first, and
 * their own OnDestroy releases what they built.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class ZonesDrawer : MonoBehaviour
{
	private List<ZoneVisualization> zoneVisualizations = new List<ZoneVisualization>();

	private void Start()
	{
		this.drawZones();
		GameController.Instance.park.OnZoneAddedOrRemoved += new Park.OnZoneAddedOrRemovedHandler(this.drawZones);
	}

	private void OnDestroy()
	{
		if (GameController.Instance.isQuittingGame)
		{
			return;
		}
		foreach (ZoneVisualization current in this.zoneVisualizations)
		{
			UnityEngine.Object.Destroy(current.gameObject);
		}
		this.zoneVisualizations.Clear();
		// Unsubscribing stops a destroyed drawer from rebuilding on later zone changes.
		GameController.Instance.park.OnZoneAddedOrRemoved -= new Park.OnZoneAddedOrRemovedHandler(this.drawZones);
	}

	public void drawZones()
	{
		foreach (ZoneVisualization current in this.zoneVisualizations)
		{
			UnityEngine.Object.Destroy(current.gameObject);
		}
		this.zoneVisualizations.Clear();
		foreach (Zone current2 in GameController.Instance.park.getZones())
		{
			ZoneVisualization zoneVisualization = UnityEngine.Object.Instantiate<ZoneVisualization>(ScriptableSingleton<UIAssetManager>.Instance.zoneVisualizationGO);
			// setZone builds the visual right after instantiation, before it is stored.
			zoneVisualization.setZone(current2);
			this.zoneVisualizations.Add(zoneVisualization);
		}
	}
}
