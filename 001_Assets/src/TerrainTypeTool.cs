/*
 * Paints a terrain type onto a rectangle of tiles dragged out with either mouse button. Awake
 * fills a toggle list with one entry per terrain type, and each entry remembers its index.
 * OnEnable creates the highlight rectangle, which Update redraws every frame from the pressed and
 * current cursor positions. On release, the index held by the active toggle is written to every
 * tile in the rectangle. Pressing and releasing also starts and stops the terraforming sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Fabric;

public class TerrainTypeTool : TabbedBuilderBase
{
    public ToggleGroup terrainTypeToggleGroup;
    public RectTransform terrainTypeContentPanel;
    public TerrainTypeEntry terrainTypeEntryGO;

    /// <summary>
    /// Created in OnEnable and destroyed in OnDisable, so it exists only while the tool is enabled.
    /// </summary>
    private TerrainAreaHighlightRectangle landSelectionHighlight;

	protected override void Awake()
	{
	    base.Awake();

	    int i = 0;
	    foreach (TerrainType type in ScriptableSingleton<AssetManager>.Instance.terrainTypes)
        {
            var entry = Instantiate(terrainTypeEntryGO);
            entry.toggle.group = terrainTypeToggleGroup;
		    // Only the first type starts switched on, so a type is selected before any painting.
		    entry.toggle.isOn = i == 0;
            entry.image.texture = type.groundMaterial.mainTexture;
            // Position in the AssetManager terrainTypes list; this is the value written to
            // LandPatch.TerrainType.
            entry.terrainType = i;
		    entry.transform.SetParent(terrainTypeContentPanel, false);
		    ++i;
	    }
    }

    protected override void OnEnable()
	{
		base.OnEnable();

		landSelectionHighlight = Instantiate (ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO);
		landSelectionHighlight.setMaterial (ghostMaterial);
	}

	protected override void Update()
	{
		base.Update ();

		// Either button starts a selection, but only when the press is off the UI and hits
		// terrain; a miss leaves mouseDown unchanged.
		if ((Input.GetMouseButtonDown (0)
		    || Input.GetMouseButtonDown(1))
			&& !UIUtility.isMouseOverUIElement ()) {
			
			BuilderMousePositionInfo hitInfo = getHitInfo ();
			if (hitInfo.hitSomething) {
				// we offset the world position slightly to assure its within one of the tiles (on the edges the isValidPosition check causes problems)
				mouseDownWorldPosition = hitInfo.hitPosition + new Vector3 (0.0001f, 0f, 0.0001f);
				setMouseDown(true);
			}
		}

		// While the button is held, the current point tracks the cursor and keeps its last value
		// when the cursor leaves the terrain.
		if (mouseDown) {
			BuilderMousePositionInfo hitInfo = getHitInfo ();
			if (hitInfo.hitSomething) {
				// we offset the world position slightly to assure its within one of the tiles (on the edges the isValidPosition check causes problems)
				currentMouseWorldPosition = hitInfo.hitPosition + new Vector3 (0.0001f, 0f, 0.0001f);
			}
		}

	    drawSelectionHighlight();

        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
        {
	        // A release with no selection in progress is ignored.
	        if (!mouseDown)
		        return;

	        setMouseDown(false);

			// Both points are floored to tiles and the range is inclusive: a press at (2.3, 5.8)
			// dragged to (0.6, 3.1) covers x 0 to 2 and z 3 to 5, nine tiles.
			int minX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
			int maxX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
			int minZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
			int maxZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

	        for (int x = minX; x <= maxX; x++)
	        {
		        for (int z = minZ; z <= maxZ; z++)
		        {
			        LandPatch patch = GameController.Instance.park.getTerrain(x, z);
			        // Tiles for which getTerrain returns null are skipped.
			        if (patch != null)
			        {
				        // Both buttons paint the type of the toggle the group reports as active.
				        patch.TerrainType = terrainTypeToggleGroup.GetActive().GetComponent<TerrainTypeEntry>().terrainType;
			        }
		        }
	        }
		}
	}

	protected override void onMouseDownChanged()
	{
		base.onMouseDownChanged();
		if (mouseDown)
		{
			EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.buildTerraform.name,
				EventAction.PlaySound);
		}
		else
		{
			EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.buildTerraform.name,
				EventAction.StopSound);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Cleanup is skipped while the game is quitting.
		if (gameController.isQuittingGame)
			return;

		Destroy(landSelectionHighlight.gameObject);
	}

	private BuilderMousePositionInfo getHitInfo()
	{
		BuilderMousePositionInfo hitInfo = new BuilderMousePositionInfo();
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, float.PositiveInfinity, (int)Layers.Terrain))
		{
			hitInfo.hitPosition = hit.point;
			hitInfo.hitSomething = true;
			hitInfo.hitObject = hit.collider.gameObject;
			hitInfo.hitLayerMask = 1 << hit.collider.gameObject.layer;
		}

		return hitInfo;
	}

	/// <summary>
	/// Shows the same inclusive rectangle the release will paint, or clears it when no selection is
	/// in progress. render is called in both cases.
	/// </summary>
	private void drawSelectionHighlight()
	{
		if (mouseDown)
		{
			int xStart = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
			int xEnd = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));

			int zStart = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
			int zEnd = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

			landSelectionHighlight.setRectangle(xStart, zStart, xEnd, zEnd);
		}
		else
		{
			landSelectionHighlight.clear();
		}
		landSelectionHighlight.render();
	}

}
