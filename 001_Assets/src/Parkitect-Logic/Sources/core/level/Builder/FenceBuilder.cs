/*
 * Builds straight rows of walls along one edge of a run of tiles with a click-drag. On mouse down
 * the normal ghost is hidden. updateDragGhost then fills a reusable pool of preview walls under a
 * "DragGhost" object, one per tile between the drag start and the current end. On release the pool
 * is hidden and a ghost is made again. The row's axis and wall side come from the tile edge
 * nearest the drag start, and TileIterator yields the tiles. build() walks the same tiles and
 * instantiates a wall only where the park accepts the position. isAnchoredToTerrain is decided
 * while the mouse is up and then decides whether walls follow the terrain surface.
 */
using System.Collections.Generic;
using UnityEngine;
public class FenceBuilder : Builder
{
	private Vector3 currentEndDragWorldPosition;

	private GameObject dragGhost;

	private GameObject gridCellProjector;

	private bool isAnchoredToTerrain;

	/// <summary>
	/// Pool of preview walls, grown on demand and reused across drags; entries beyond the current
	/// row length stay inactive.
	/// </summary>
	private List<SerializedMonoBehaviour> dragGhostObjectInstances = new List<SerializedMonoBehaviour>();

	private const float attachmentOffset=0.5f;

	protected override void OnEnable()
	{
		base.OnEnable();
		multiObjectBuildType=Builder.MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS;
		onlyBuildOne=false;
		acceleration=0.9f;
		drag=0.05f;
		clickDragThreshold=0f;
		gridCellProjector=Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
		gridCellProjector.transform.parent=base.transform;
		gridCellProjector.transform.localPosition=new Vector3(0f,1f,0f);
	}

	protected override float getHeightChangeDelta()
	{
		// Reads the step from the prefab itself, so it works before any ghost instance exists.
		return (builtObjectGO as Wall).heightChangeDelta;
	}

	protected override void Update()
	{
		base.Update();
		// Anchoring is only re-evaluated while the button is up, so it stays fixed for the whole
		// drag.
		if (!mouseDown)
		{
			LandPatch terrain=gameController.park.getTerrain(ghostPos);
			if (terrain!=null && !useFixedGhostHeight)
			{
				float y=terrain.getPoint(ghostPos).y;
				// Ghosts within 0.1 units of the terrain point count as anchored. For example,
				// ghost y 2.05 over terrain y 2.0 is anchored.
				isAnchoredToTerrain=Mathf.Abs(ghostPos.y-y)<0.1f;
			}
			else
			{
				isAnchoredToTerrain=false;
			}
		}
		gridCellProjector.transform.position=currentMouseWorldPosition;
	}

	protected override void onMouseDownChanged()
	{
		base.onMouseDownChanged();
		if (mouseDown)
		{
			// The drag begins with its end at the ghost itself, so the first preview is a single
			// tile.
			currentEndDragWorldPosition=ghostPos;
			updateDragGhost();
			ghost.SetActive(value: false);
			return;
		}
		// On release the previews are hidden, not destroyed, so the next drag can reuse them.
		foreach (SerializedMonoBehaviour dragGhostObjectInstance in dragGhostObjectInstances)
		{
			dragGhostObjectInstance.gameObject.SetActive(value: false);
		}
		instantiateGhost();
	}

	protected override void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
	{
		// The preview is rebuilt only when the new point resolves to a different terrain object
		// than the stored end; moving within the same one does nothing.
		if (gameController.park.getTerrain(worldPosition)!=gameController.park.getTerrain(currentEndDragWorldPosition))
		{
			currentEndDragWorldPosition=worldPosition;
			updateDragGhost();
		}
	}

	private void updateDragGhost()
	{
		LandPatch terrain=gameController.park.getTerrain(mouseDownWorldPosition);
		LandPatch endDragTerrain=gameController.park.getTerrain(currentEndDragWorldPosition);
		// If either end is off the terrain, the previous preview is left as it was.
		if (terrain==null || endDragTerrain==null)
		{
			return;
		}
		if (dragGhost==null)
		{
			dragGhost=new GameObject("DragGhost");
		}
		foreach (SerializedMonoBehaviour dragGhostObjectInstance in dragGhostObjectInstances)
		{
			dragGhostObjectInstance.gameObject.SetActive(value: false);
		}
		// actualBuiltObjects is refilled with the previews, and updatePriceTag at the end works
		// from that list.
		actualBuiltObjects.Clear();
		int closestAttachmentPointIndex=getClosestAttachmentPointIndex(buildStartWorldHitPosition);
		TileIterator tileIterator=new TileIterator();
		tileIterator.startWorldPos=buildStartWorldHitPosition;
		tileIterator.endWorldPos=currentEndDragWorldPosition;
		if (useFixedGhostHeight)
		{
			tileIterator.startWorldPos.y=fixedGhostHeight;
			tileIterator.endWorldPos.y=fixedGhostHeight;
		}
		// A side whose forward has an x component faces along x, so the wall lies along z and the
		// row runs along z; otherwise it runs along x.
		if (LandPatch.attachmentForwards[closestAttachmentPointIndex].x!=0f)
		{
			tileIterator.direction=Vector3.forward;
		}
		else
		{
			tileIterator.direction=Vector3.right;
		}
		int ghostIndex=0;
		foreach (Vector3 item in tileIterator.getNextTilePosition())
		{
			if (ghostIndex>=dragGhostObjectInstances.Count)
			{
				SerializedMonoBehaviour serializedMonoBehaviour = Object.Instantiate(builtObjectGO);
				serializedMonoBehaviour.gameObject.SetActive(value: false);
				serializedMonoBehaviour.transform.parent=dragGhost.transform;
				serializedMonoBehaviour.gameObject.layer=0;
				// Pool entries are marked as non-serialized previews on the default layer, so they
				// act only as visuals.
				serializedMonoBehaviour.dontSerialize=true;
				serializedMonoBehaviour.isPreview=true;
				serializedMonoBehaviour.Initialize();
				dragGhostObjectInstances.Add(serializedMonoBehaviour);
			}
			// Each preview is tinted per tile, so one drag can show some walls as buildable and
			// others not.
			Material material=(GameController.Instance.park.isValidBuildPosition(item) ? ghostMaterialInstance : ghostCantBuildMaterial);
			Utility.turnIntoMaterial(dragGhostObjectInstances[ghostIndex].transform,material);
			LandPatch tileTerrain=gameController.park.getTerrain(item);
			Wall previewWall=dragGhostObjectInstances[ghostIndex].GetComponent<Wall>();
			if (isAnchoredToTerrain)
			{
				// Anchored walls take the terrain's point under the edge position; unanchored ones
				// keep the rounded height from getTileCenterPosition.
				previewWall.transform.position=tileTerrain.getPoint(getAttachmentPosition(item,closestAttachmentPointIndex));
			}
			else
			{
				previewWall.transform.position=getAttachmentPosition(item,closestAttachmentPointIndex);
			}
			previewWall.transform.forward=LandPatch.attachmentForwards[closestAttachmentPointIndex];
			previewWall.onPositionedForPreview();
			previewWall.gameObject.SetActive(value: true);
			actualBuiltObjects.Add(previewWall);
			ghostIndex++;
		}
		updatePriceTag();
	}

	private Vector3 getTileCenterPosition(Vector3 position)
	{
		// The 0.0001 nudge lets values just below a whole number, such as 2.99995, floor to 3
		// rather than 2. The tile center is then floor + 0.5.
		return new Vector3(Mathf.FloorToInt(position.x+0.0001f)+0.5f,getRoundedHeight(position.y),Mathf.FloorToInt(position.z+0.0001f)+0.5f);
	}

	private Vector3 getAttachmentPosition(Vector3 position, int index)
	{
		// Moves from the tile center by half of the chosen attachment direction to reach that side
		// of the tile.
		return getTileCenterPosition(position)+LandPatch.attachmentDirections[index]*0.5f;
	}

	private int getClosestAttachmentPointIndex(Vector3 position)
	{
		var closestIndex=0;
		float closestDistance=float.MaxValue;
		// Tries all four sides and keeps the nearest; a tie keeps the lower index because the
		// comparison is strict.
		for (var i=0;i<4;i++)
		{
			float distance=Vector3.Distance(position,getAttachmentPosition(position,i));
			if (distance<closestDistance)
			{
				closestDistance=distance;
				closestIndex=i;
			}
		}
		return closestIndex;
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position)
	{
		// The tiles come from the stored drag start and end, not from the position argument, so
		// the built row matches the last preview row.
		int attachmentSideIndex=getClosestAttachmentPointIndex(buildStartWorldHitPosition);
		TileIterator tileIterator=new TileIterator();
		tileIterator.startWorldPos=buildStartWorldHitPosition;
		tileIterator.endWorldPos=currentEndDragWorldPosition;
		if (useFixedGhostHeight)
		{
			tileIterator.startWorldPos.y=fixedGhostHeight;
			tileIterator.endWorldPos.y=fixedGhostHeight;
		}
		if (LandPatch.attachmentForwards[attachmentSideIndex].x!=0f)
		{
			tileIterator.direction=Vector3.forward;
		}
		else
		{
			tileIterator.direction=Vector3.right;
		}
		foreach (Vector3 tilePos in tileIterator.getNextTilePosition())
		{
			// Invalid tiles are skipped rather than failing the whole row.
			if (!GameController.Instance.park.isValidBuildPosition(tilePos))
			{
				continue;
			}
			LandPatch currentPatch = gameController.park.getTerrain(tilePos);
			Wall wallInstance = Object.Instantiate(builtObjectGO) as Wall;
			if (isAnchoredToTerrain)
			{
				wallInstance.transform.position=currentPatch.getPoint(getAttachmentPosition(tilePos,attachmentSideIndex));
			}
			else
			{
				wallInstance.transform.position=getAttachmentPosition(tilePos,attachmentSideIndex);
			}
			wallInstance.transform.forward=LandPatch.attachmentForwards[attachmentSideIndex];
			wallInstance.Initialize();
			yield return wallInstance;
		}
	}

	protected override void onGhostTargetPositionChanged()
	{
		base.onGhostTargetPositionChanged();
		Wall componentInChildren = ghost.GetComponentInChildren<Wall>();
		Vector3 originalPosition = componentInChildren.transform.position;
		Vector3 originalForward = componentInChildren.transform.forward;
		// The ghost's wall is moved to the target spot only while onPositionedForPreview runs,
		// then restored, so its placement inside the ghost hierarchy is unchanged.
		componentInChildren.transform.position=ghostPos;
		componentInChildren.transform.forward=forward;
		componentInChildren.onPositionedForPreview();
		componentInChildren.transform.position=originalPosition;
		componentInChildren.transform.forward=originalForward;
	}

	protected override Vector3 getAutoRotation()
	{
		// The wall faces out of the tile side nearest the mouse; manual rotation is disabled
		// below, so this is the only source of facing.
		return LandPatch.attachmentForwards[getClosestAttachmentPointIndex(currentMouseWorldPosition)];
	}

	protected override void Kill()
	{
		base.Kill();
		if (dragGhost!=null)
		{
			Object.Destroy(dragGhost);
		}
		for (int i=dragGhostObjectInstances.Count-1;i>=0;i--)
		{
			Object.Destroy(dragGhostObjectInstances[i]);
		}
		// Clearing the list makes the next drag create fresh pool entries.
		dragGhostObjectInstances.Clear();
	}

	protected override void onEscapeBuilding()
	{
		base.onEscapeBuilding();
		instantiateGhost();
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		// Every build position snaps to the midpoint of the nearest tile edge.
		return getAttachmentPosition(position,getClosestAttachmentPointIndex(position));
	}

	protected override float getGhostOffsetY()
	{
		return 0f;
	}

	protected override bool canManuallyRotate()
	{
		return false;
	}

	protected override void instantiateBuildIndicator()
	{
	}

	protected override void instantiateNoBuildIndicator()
	{
	}

	protected override void startAnimateSpawn(BuildableObject builtObject)
	{
		builtObject.OnStarted+=delegate
		{
			(builtObject as Deco).startAnimateSpawn(ghostVelocity);
		};
	}
}
/// <summary>
/// Yields tile positions in a straight line from startWorldPos toward endWorldPos along the axis in
/// direction. It keeps the start's y and skips positions without terrain.
/// </summary>
internal class TileIterator
{
	public Vector3 startWorldPos;

	public Vector3 endWorldPos;

	public Vector3 direction;

	public IEnumerable<Vector3> getNextTilePosition()
	{
		Vector3 endTilePos=endWorldPos;
		endTilePos.x=Mathf.FloorToInt(endTilePos.x);
		endTilePos.z=Mathf.FloorToInt(endTilePos.z);
		Vector3 startTilePos=startWorldPos;
		startTilePos.x=Mathf.FloorToInt(startTilePos.x);
		startTilePos.z=Mathf.FloorToInt(startTilePos.z);
		// Both ends are floored to whole tiles and the off-axis part of the delta is dropped.
		// Start (2.3, 5.8) to end (3.9, 9.1) along forward gives delta (0, 0, 4), so 5 tiles at z
		// = 5 to 9, x = 2.
		Vector3 tileDelta=endTilePos-startTilePos;
		tileDelta.y=0f;
		if (direction.x!=0f)
		{
			tileDelta.z=0f;
		}
		else
		{
			tileDelta.x=0f;
		}
		Vector3 normalized=tileDelta.normalized;
		// A zero delta gives a count of 1, so only the start tile is visited. A negative delta
		// such as -3 steps backward over 4 tiles.
		int tileCount=Mathf.RoundToInt(tileDelta.magnitude)+1;
		Vector3 tilePos=startWorldPos;
		for (int i=0;i<tileCount;i++)
		{
			if (i>0)
			{
				tilePos+=normalized;
			}
			// Flooring after every step keeps each yielded position on the tile's lower corner.
			tilePos.x=Mathf.FloorToInt(tilePos.x);
			tilePos.z=Mathf.FloorToInt(tilePos.z);
			LandPatch currentPatch = GameController.Instance.park.getTerrain(tilePos);
			if (currentPatch!=null)
			{
				yield return tilePos;
			}
		}
	}
}
