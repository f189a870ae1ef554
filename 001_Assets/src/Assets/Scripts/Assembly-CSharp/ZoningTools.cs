/*
 * Zoning tool. A left or right mouse drag over the terrain selects a rectangle of whole tiles,
 * drawn as a highlight while the button is held. On release, a left drag assigns the tiles to the
 * zone under the drag start, or to a new zone with a random colour and the first free numbered
 * name. A right drag clears the zone from the tiles. The zones list is rebuilt whenever the park
 * adds or removes a zone. The drawer and highlight exist only while the tool is enabled.
 */
using System.Linq;
using UnityEngine;

public class ZoningTools : TabbedBuilderBase {
	public Material zoneTileMaterial;
	public Transform zoneListContent;

	TerrainAreaHighlightRectangle landSelectionHighlight;
	ZonesDrawer zonesDrawer;

	public override GameController.GameFeature getDisallowedFeatures() {
		return GameController.GameFeature.Picking | GameController.GameFeature.Delete | GameController.GameFeature.DragDelete;
	}

	protected override void OnEnable() {
		base.OnEnable();

		zonesDrawer = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.zonesDrawerGO);
		updateZonesList();
		gameController.park.OnZoneAddedOrRemoved += updateZonesList;

		landSelectionHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO);
		landSelectionHighlight.setMaterial(ghostMaterial);
	}

	protected override void Update() {
		base.Update();

		// A drag starts only on a press that is outside the UI and hits something with the
		// raycast.
		if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
			if (!UIUtility.isMouseOverUIElement()) {
				BuilderMousePositionInfo hitInfo = getHitInfo();

				if (hitInfo.hitSomething) {
					mouseDownWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0.0f, 0.0001f);
					setMouseDown(true);
				}
			}
		}

		if (mouseDown) {
			BuilderMousePositionInfo hitInfo = getHitInfo();
			if (hitInfo.hitSomething) {
				currentMouseWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0.0f, 0.0001f);
			}
		}

		drawSelectionHighlight();

		if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)) {
			if (!mouseDown)
				return;

			setMouseDown(false);

			// A left release assigns a zone. Otherwise the right button was released and the tiles
			// are cleared. If both are released in the same frame, the left button wins.
			bool zone = Input.GetMouseButtonUp(0);

			// Flooring both ends makes the range cover every tile the drag touched. For example, a
			// drag from x 2.3 to 5.8 covers tiles 2 to 5 inclusive.
			int minX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
			int maxX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));

			int minZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
			int maxZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

			// The target zone comes only from the tile under the drag start, not from the rest of
			// the selection.
			LandPatch pointedOnPatch = GameController.Instance.park.getTerrain(Mathf.FloorToInt(mouseDownWorldPosition.x), Mathf.FloorToInt(mouseDownWorldPosition.z));

			Zone mostlyPointedAtZone = null;

			if (pointedOnPatch != null) {
				mostlyPointedAtZone = pointedOnPatch.Zone;
			}

			bool createNewZone = false;
			// A right drag never creates a zone. Starting on an unzoned tile, it just clears the
			// rectangle.
			if (mostlyPointedAtZone == null && zone) {
				mostlyPointedAtZone = new Zone();
				mostlyPointedAtZone.Color = Utility.RandomSaturatedColor();

				// Tries "Zone #1", "Zone #2" and so on until no existing zone has that name. For
				// example, with #1 and #2 taken, the new zone is #3.
				int number = 1;
				do {
					mostlyPointedAtZone.Name = I18N.GetString("Zone #{0}", number++);
				} while (GameController.Instance.park.getZones().Any(z => z.Name == mostlyPointedAtZone.Name));
				
				createNewZone = true;
			}

			for (int x = minX; x <= maxX; x++) {
				for (int z = minZ; z <= maxZ; z++) {
					LandPatch patch = GameController.Instance.park.getTerrain(x, z);
					// Coordinates with no land patch are skipped.
					if (patch == null)
						continue;

					if (zone) {
						patch.Zone = mostlyPointedAtZone;
					} else {
						patch.Zone = null;
					}
				}
			}

			// A new zone is added to the park only after its tiles are set. Otherwise only the
			// drawer is refreshed.
			if (createNewZone) {
				GameController.Instance.park.addZone(mostlyPointedAtZone);
			} else {
				zonesDrawer.drawZones();
			}
		}
	}

	protected override void OnDisable() {
		base.OnDisable();

		// While the game is quitting, the cleanup and unsubscription below are skipped.
		if (GameController.Instance.isQuittingGame) {
			return;
		}
		
		Destroy(landSelectionHighlight.gameObject);
		Destroy(zonesDrawer.gameObject);

		gameController.park.OnZoneAddedOrRemoved -= updateZonesList;
	}

	private BuilderMousePositionInfo getHitInfo() {
		BuilderMousePositionInfo mousePositionInfo = new BuilderMousePositionInfo();

		Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		int layerMask = 4096;

		RaycastHit hitInfo;
		bool hitSomething = Physics.Raycast(mouseRay, out hitInfo, float.PositiveInfinity, layerMask);
		if (hitSomething) {
			mousePositionInfo.hitPosition = hitInfo.point;
			mousePositionInfo.hitSomething = true;
			mousePositionInfo.hitObject = hitInfo.collider.gameObject;
			// Converts the hit object's layer into a single-bit mask.
			mousePositionInfo.hitLayerMask = 1 << hitInfo.collider.gameObject.layer;
		}

		return mousePositionInfo;
	}

	private void updateZonesList() {
		// Replaces all entries with one entry per zone the park currently has.
		foreach (Transform child in zoneListContent) {
			Destroy(child.gameObject);
		}

		foreach (Zone z in GameController.Instance.park.getZones()) {
			Parkitect.UI.ZoneEntry zoneUIEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.zoneEntryGO);
			zoneUIEntry.setZone(z);
			zoneUIEntry.transform.SetParent(zoneListContent, false);
		}
	}

	void drawSelectionHighlight() {
		if (mouseDown) {
			int minX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
			int maxX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));

			int minZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
			int maxZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

			landSelectionHighlight.setRectangle(minX, minZ, maxX, maxZ);
		} else {
			landSelectionHighlight.clear();
		}
		// Renders every frame, whether the rectangle was just set or cleared.
		landSelectionHighlight.render();
	}
}
