/*
 * Raises, lowers and flattens the park terrain with the mouse. Each frame, Update turns the
 * pressed point into a tile and its nearest corner, then hands control to changeHeight or flatten
 * depending on toolType. Both tools read the shared mouse-down fields and the size and smoothen
 * settings that the UI sets. changeHeight moves corner heights by one step each time the cursor
 * has been dragged vertically past the screen length of one world unit. flatten previews a
 * rectangle with pooled TerrainQuad markers and levels it to one corner's height on release, and
 * mouse-down changes start and stop the terraforming sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Fabric;

/// <summary>
/// Allows editing the terrain's height.
/// </summary>
public class Terraformer : TabbedBuilderBase
{

    #region shared between all tools
    public GameObject cursorMarkerGO;
    public Text toolSizeText;

    private GameObject[] cursorMarkers;

    /// <summary>
    /// On which tile was the mouse clicked.
    /// </summary>
    private int mouseDownTileX;
    private int mouseDownTileZ;
    /// <summary>
    /// Corner index 0 to 3 of the mouse-down tile nearest the press point: 0 at low x and low z, 1
    /// at high x and low z, 2 at high x and high z, 3 at low x and high z. It is used as the index
    /// into LandPatch.h and into rotations.
    /// </summary>
    private int mouseDownClosestCorner;

    /// <summary>
    /// Selects smoothChangeHeight, which is also handed the park, instead of the plain changeHeight
    /// in both tools.
    /// </summary>
    private bool smoothen = true;

    /// <summary>
    /// Side length in tiles of the square the height tool edits; 0 switches to single-corner mode,
    /// shown as "-" in the size label.
    /// </summary>
    private int size = 1;

    /// <summary>
    /// One downward-facing marker rotation per corner index, used to turn the cursor markers toward
    /// the matching corner.
    /// </summary>
    private Quaternion[] rotations =
    {
        Quaternion.LookRotation(Vector3.down, Vector3.left), Quaternion.LookRotation(Vector3.down, Vector3.back), Quaternion.LookRotation(Vector3.down, Vector3.right), Quaternion.LookRotation(Vector3.down, Vector3.forward)
    };

    private int toolType = 0; //0 = up/down, 1 = flatten

    protected override void OnEnable()
    {
	    base.OnEnable();
	    // One marker per corner of the edited square; in single-corner mode only the first is
	    // shown.
	    cursorMarkers = new GameObject[4];
	    for (int i = 0; i < 4; ++i) {
			cursorMarkers[i] = Instantiate(cursorMarkerGO);
			}

	    planeMarkers = new List<TerrainQuad>();
    }

    protected override void OnDisable()
    {
	    base.OnDisable();
	    // Cleanup is skipped while the game is quitting.
	    if (GameController.Instance.isQuittingGame)
		    return;

		foreach (GameObject go in cursorMarkers)
			Destroy(go);

		foreach (TerrainQuad planeMarker in planeMarkers)
			Destroy(planeMarker.gameObject);
    }

    public void onChangeToolSize(float newSize)
    {
        // The slider value is truncated, so 2.9 gives a 2x2 square and 0.9 gives 0, which is
        // single-corner mode.
        size = (int) newSize;
        if (size < 1)
            toolSizeText.text = "-";
        else
            toolSizeText.text = size + "x" + size;
        
        showHideMarkers();
    }

    public void setToolType(int newToolType)
    {
        toolType = newToolType;
        showHideMarkers();
    }

    public void changeSmoothen(bool enabled)
    {
        smoothen = enabled;
    }

    #endregion

    #region change height tool

    private void showHideMarkers()
    {
        // Only the height tool uses cursor markers, all four in area mode and just the first in
        // single-corner mode; any other tool hides them all.
        if (toolType == 0)
        {
            foreach (TerrainQuad planeMarker in planeMarkers)
                planeMarker.gameObject.SetActive(false);

            cursorMarkers[0].SetActive(true);

            if (size < 1)
            {
                cursorMarkers[1].SetActive(false);
                cursorMarkers[2].SetActive(false);
                cursorMarkers[3].SetActive(false);
            }

            else
            {
                cursorMarkers[1].SetActive(true);
                cursorMarkers[2].SetActive(true);
                cursorMarkers[3].SetActive(true);
            }
        }
        else
        {
            cursorMarkers[0].SetActive(false);
            cursorMarkers[1].SetActive(false);
            cursorMarkers[2].SetActive(false);
            cursorMarkers[3].SetActive(false);
        }
    }

    protected override void Update()
    {
	    base.Update();

	    // A new press counts only off the UI and only over terrain the park reports as a valid
	    // position; otherwise mouseDown is cleared, and an invalid position also skips the rest of
	    // this frame.
	    if (Input.GetMouseButtonDown(0) && !UIUtility.isMouseOverUIElement())
	    {
		    BuilderMousePositionInfo hitInfo = getHitInfo();
		    if (hitInfo.hitSomething)
		    {
				// we offset the world position slightly to assure its within one of the tiles (on the edges the isValidPosition check causes problems)
			    mouseDownWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0f, 0.0001f);

				if (!gameController.park.isValidPosition(mouseDownWorldPosition))
				{
					setMouseDown(false);
					return;
				}

				setMouseDown(true);
		    }
		    else
		    {
			    setMouseDown(false);
		    }
	    }

	    // tile and closest corner of the mouse down position
	    mouseDownTileX = Mathf.FloorToInt(mouseDownWorldPosition.x);
	    mouseDownTileZ = Mathf.FloorToInt(mouseDownWorldPosition.z);

		// Example: a press at x 3.7, z 5.2 gives tile (3, 5), xDiff 0.7 and zDiff 0.2, so corner
		// 1. This runs every frame, so while the button is up the tile and corner follow whatever
		// changeHeight last stored in mouseDownWorldPosition.
		mouseDownClosestCorner = 0;
        float xDiff = mouseDownWorldPosition.x - mouseDownTileX;
        float zDiff = mouseDownWorldPosition.z - mouseDownTileZ;

        if (xDiff < 0.5f)
        {
            if (zDiff < 0.5f)
                mouseDownClosestCorner = 0;

            else
                mouseDownClosestCorner = 3;
        }
        else
        {
            if (zDiff < 0.5f)
                mouseDownClosestCorner = 1;

            else
                mouseDownClosestCorner = 2;
        }

        // Tool 0 edits heights and tool 1 flattens; any other value runs neither.
        if(toolType == 0)
            changeHeight();
        
        else if(toolType == 1)
            flatten();


	    // Releasing only after the tool has run lets flatten still see mouseDown in the release
	    // frame and apply the levelling there.
	    if (Input.GetMouseButtonUp(0))
		    setMouseDown(false);
    }

    private BuilderMousePositionInfo getHitInfo()
    {
	    BuilderMousePositionInfo hitInfo = new BuilderMousePositionInfo();
	    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
	    RaycastHit hit;
	    // Casts only against the Terrain layer; on a miss the returned info keeps hitSomething
	    // false.
	    if (Physics.Raycast(ray, out hit, float.PositiveInfinity, (int) Layers.Terrain))
	    {
		    hitInfo.hitPosition = hit.point;
		    hitInfo.hitSomething = true;
		    hitInfo.hitObject = hit.collider.gameObject;
		    hitInfo.hitLayerMask = 1 << hit.collider.gameObject.layer;
	    }

	    return hitInfo;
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
		    // Releasing hides the flatten preview so it does not stay visible after the drag.
		    foreach (TerrainQuad planeMarker in planeMarkers)
			    planeMarker.gameObject.SetActive(false);
		    EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.buildTerraform.name,
			    EventAction.StopSound);
	    }
    }

    private void changeHeight()
    {
	    // moves the marked tile by moving the mouse up and down, using the distance between a 1unit shift in world space
	    // and its position gotten via world to screen to determine the scale of the shift
	    if (mouseDown)
	    {
		    Vector3 screenPos = Camera.main.WorldToScreenPoint(mouseDownWorldPosition);
		    // moveDistance is how many screen pixels one world unit of height spans at the pressed
		    // point, so the drag needed scales with camera zoom and angle.
		    float moveDistance = Vector3.Distance(Camera.main.WorldToScreenPoint(mouseDownWorldPosition + (Vector3.up * 1f)), screenPos);

		    // The cursor has to move vertically past that distance before any step happens. After
		    // a step the stored point moves to the new height, so screenPos follows and the next
		    // step needs another such drag.
		    if (Mathf.Abs(Input.mousePosition.y - screenPos.y) < moveDistance)
			    return;

		    float dir = 0f;
		    if (Input.mousePosition.y > screenPos.y)
		    {
			    dir = 1f;
		    }
		    else
		    {
			    dir = -1f;
		    }

		    // change one corner
		    if (size == 0)
		    {
			    LandPatch selectedTile = gameController.park.getTerrain(mouseDownTileX, mouseDownTileZ);
			    if (smoothen)
				    selectedTile.smoothChangeHeight(gameController.park, mouseDownClosestCorner, dir);
			    else
				    selectedTile.changeHeight(mouseDownClosestCorner, dir);

			    // Tracking the corner's new height keeps the drag threshold anchored to the edited
			    // corner.
			    mouseDownWorldPosition.y = selectedTile.h[mouseDownClosestCorner];
		    }
		    // change a whole rectangle area
		    else
		    {
			    // The first pass gathers the lowest and highest corner height over the square. The
			    // loops stop at the park's xSize and zSize, so a square starting at tile 8 with
			    // size 4 in a park 10 wide covers only x 8 and 9.
			    float lowestHeight = float.MaxValue;
			    float highestHeight = float.MinValue;

			    for (int x = mouseDownTileX; x < Mathf.Clamp(mouseDownTileX + size, 0, gameController.park.xSize); x++)
			    {
				    for (int z = mouseDownTileZ; z < Mathf.Clamp(mouseDownTileZ + size, 0, gameController.park.zSize); z++)
				    {
						LandPatch landPatch = gameController.park.getTerrain(x, z);
					    lowestHeight = Mathf.Min(lowestHeight, landPatch.getLowestHeight());
					    highestHeight = Mathf.Max(highestHeight, landPatch.getHighestHeight());
				    }
			    }

			    for (int x = mouseDownTileX; x < Mathf.Clamp(mouseDownTileX + size, 0, gameController.park.xSize); x++)
			    {
				    for (int z = mouseDownTileZ; z < Mathf.Clamp(mouseDownTileZ + size, 0, gameController.park.zSize); z++)
				    {
						LandPatch landPatch = gameController.park.getTerrain(x, z);

						// rather redundant code, but it makes it easier to read and theres only 4 repetitive functions
					    if (!smoothen)
					    {
							if (shouldChangeCornerHeight(landPatch, 0, dir, lowestHeight, highestHeight))
								landPatch.changeHeight(0, dir);

							if (shouldChangeCornerHeight(landPatch, 1, dir, lowestHeight, highestHeight))
								landPatch.changeHeight(1, dir);

							if (shouldChangeCornerHeight(landPatch, 2, dir, lowestHeight, highestHeight))
								landPatch.changeHeight(2, dir);

							if (shouldChangeCornerHeight(landPatch, 3, dir, lowestHeight, highestHeight))
								landPatch.changeHeight(3, dir);
					    }
					    else
					    {
							// With smoothing, each corner's resulting height is folded into the
							// running range before the next corner is checked. Later checks in
							// this tile and in later tiles therefore compare against a range that
							// includes earlier edits.
							if (shouldChangeCornerHeight(landPatch, 0, dir, lowestHeight, highestHeight))
								landPatch.smoothChangeHeight(gameController.park, 0, dir);
							lowestHeight = Mathf.Min(lowestHeight, landPatch.h[0]);
							highestHeight = Mathf.Max(highestHeight, landPatch.h[0]);

							if (shouldChangeCornerHeight(landPatch, 1, dir, lowestHeight, highestHeight))
								landPatch.smoothChangeHeight(gameController.park, 1, dir);
							lowestHeight = Mathf.Min(lowestHeight, landPatch.h[1]);
							highestHeight = Mathf.Max(highestHeight, landPatch.h[1]);

							if (shouldChangeCornerHeight(landPatch, 2, dir, lowestHeight, highestHeight))
								landPatch.smoothChangeHeight(gameController.park, 2, dir);
							lowestHeight = Mathf.Min(lowestHeight, landPatch.h[2]);
							highestHeight = Mathf.Max(highestHeight, landPatch.h[2]);

							if (shouldChangeCornerHeight(landPatch, 3, dir, lowestHeight, highestHeight))
								landPatch.smoothChangeHeight(gameController.park, 3, dir);
						}

				    }
			    }

			    // get highest and lowest height for later
			    lowestHeight = float.MaxValue;
			    highestHeight = float.MinValue;

			    for (int x = mouseDownTileX; x < Mathf.Clamp(mouseDownTileX + size, 0, gameController.park.xSize); x++)
			    {
				    for (int z = mouseDownTileZ; z < Mathf.Clamp(mouseDownTileZ + size, 0, gameController.park.zSize); z++)
				    {
						LandPatch landPatch = gameController.park.getTerrain(x, z);
					    lowestHeight = Mathf.Min(lowestHeight, landPatch.getLowestHeight());
					    highestHeight = Mathf.Max(highestHeight, landPatch.getHighestHeight());
				    }
			    }

			    // move the marker
			    mouseDownWorldPosition += Vector3.up * 1f * dir;
		    }
	    }
	    else
	    {
		    // While the button is up, the stored point follows the terrain under the cursor, so
		    // the markers preview where a press would act.
		    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		    RaycastHit hit;
		    if (Physics.Raycast(ray, out hit, float.PositiveInfinity, (int) Layers.Terrain))
		    {
			    mouseDownWorldPosition = hit.point;
		    }
	    }

	    // Markers sit at tile centres at a fixed height of 30. In area mode they mark the four
	    // corner tiles of the square that starts at the mouse-down tile: tile (3, 5) with size 3
	    // puts them at x 3.5 to 5.5 and z 5.5 to 7.5.
	    float xPosition = mouseDownTileX + 0.5f;
	    float zPosition = mouseDownTileZ + 0.5f;
	    if (size >= 1)
	    {
		    cursorMarkers[0].transform.position = new Vector3(xPosition, 30f, zPosition);
		    cursorMarkers[0].transform.rotation = rotations[0];

		    cursorMarkers[1].transform.position = new Vector3(xPosition + (size - 1), 30f, zPosition);
		    cursorMarkers[1].transform.rotation = rotations[1];

		    cursorMarkers[2].transform.position = new Vector3(xPosition + (size - 1), 30f, zPosition + (size - 1));
		    cursorMarkers[2].transform.rotation = rotations[2];

		    cursorMarkers[3].transform.position = new Vector3(xPosition, 30f, zPosition + (size - 1));
		    cursorMarkers[3].transform.rotation = rotations[3];
	    }
	    else
	    {
		    cursorMarkers[0].transform.position = new Vector3(xPosition, 30f, zPosition);
		    // In single-corner mode the one marker is turned toward the chosen corner.
		    cursorMarkers[0].transform.rotation = rotations[mouseDownClosestCorner];
	    }
    }

    /// <summary>
    /// Decides whether one corner takes part in an area step. On flat ground every corner moves;
    /// raising moves only corners at or below the area's lowest height, and lowering moves only
    /// those at or above its highest. Example: with area heights from 1 to 2 and dir 1, a corner at
    /// 1 moves and a corner at 2 does not.
    /// </summary>
    private bool shouldChangeCornerHeight(LandPatch landPatch, int corner, float dir, float lowestAreaHeight, float highestAreaHeight)
	{
		if (lowestAreaHeight == highestAreaHeight)
			return true;

	    if (dir > 0f)
	    {
		    return landPatch.h[corner] <= lowestAreaHeight;
		}
		else
		{
			return landPatch.h[corner] >= highestAreaHeight;
		}
    }

    #endregion


    #region flatten tool

    /// <summary>
    /// Pool of ghost-material quads for the flatten preview. Entries are reused by index, the pool
    /// only grows, and OnDisable destroys them.
    /// </summary>
    private List<TerrainQuad> planeMarkers;

    private void flatten()
    {
        // Every call starts with all markers hidden, so markers beyond this frame's rectangle stay
        // off.
        foreach (TerrainQuad planeMarker in planeMarkers)
		    planeMarker.gameObject.SetActive(false);

	    if (!mouseDown)
		    return;

		// currentMouseWorldPosition keeps its last value when the cursor leaves the terrain.
		BuilderMousePositionInfo hitInfo = getHitInfo ();
		if (hitInfo.hitSomething) {
			// we offset the world position slightly to assure its within one of the tiles (on the edges the isValidPosition check causes problems)
			currentMouseWorldPosition = hitInfo.hitPosition + new Vector3 (0.0001f, 0f, 0.0001f);
		}

	    LandPatch selectedTerrain = gameController.park.getTerrain (mouseDownTileX, mouseDownTileZ);
	    // Every corner in the rectangle is levelled to the height of the pressed tile's corner
	    // nearest the press point.
	    float targetHeight = selectedTerrain.h [mouseDownClosestCorner];

	    // Display the selected landPatches


	    int currentXTile = Mathf.FloorToInt (currentMouseWorldPosition.x);
	    int currentZTile = Mathf.FloorToInt (currentMouseWorldPosition.z);

		// The rectangle includes both the pressed and the current tile in either drag direction: a
		// press on tile (4, 2) dragged to (1, 3) gives x 1 to 4 and z 2 to 3, eight tiles.
		int minX = Mathf.Min (mouseDownTileX, currentXTile);
		int maxX = Mathf.Max (mouseDownTileX, currentXTile);
		int minZ = Mathf.Min (mouseDownTileZ, currentZTile);
        int maxZ = Mathf.Max(mouseDownTileZ, currentZTile);
        

		int currentPlaneMarkerIndex = 0;

	    for (int x = minX; x <= maxX; x++)
	    {
		    for (int z = minZ; z <= maxZ; z++)
		    {
			    TerrainQuad planeMarker;
			    if (currentPlaneMarkerIndex < planeMarkers.Count)
			    {
				    planeMarker = planeMarkers[currentPlaneMarkerIndex];
			    }
			    else
			    {
				    planeMarker = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainQuadGO);
					planeMarker.meshRenderer.sharedMaterial = ghostMaterial;
				    planeMarkers.Add(planeMarker);
			    }

				// Each marker is placed at height 0 at its tile's low x, low z corner.
				planeMarker.transform.position = new Vector3(x, 0f, z);
				planeMarker.gameObject.SetActive(true);

				++currentPlaneMarkerIndex;
		    }
	    }


	    // Heights change only on release. Each corner is changed by its difference to the target,
	    // so a target of 2 and a corner at 3.5 gives -1.5.
	    if (Input.GetMouseButtonUp(0))
	    {
		    for (int x = minX; x <= maxX; x++)
		    {
			    for (int z = minZ; z <= maxZ; z++)
			    {
				    LandPatch currentLandPatch = gameController.park.getTerrain(x, z);

				    for (int i = 0; i < 4; ++i)
				    {
					    float dif = targetHeight - currentLandPatch.h[i];

					    if (smoothen)
					    {
						    currentLandPatch.smoothChangeHeight(gameController.park, i, dif);
					    }
					    else
					    {
						    currentLandPatch.changeHeight(i, dif);
					    }
				    }
			    }
		    }
            
			foreach (TerrainQuad planeMarker in planeMarkers)
				planeMarker.gameObject.SetActive(false);
		}
    }

    #endregion
}
