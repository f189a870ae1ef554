/*
 * UtilityBuildingPlatform is one Block tile of a utility building. It is not destroyable on its
 * own and is not serialized. Outside preview it triggers a connectivity remap whenever it is
 * initialized or killed. Info-window and destruction clicks are passed on to its building.
 * Movement is allowed freely between tiles of the same building, and outward only from the
 * entrance tile in the given forward direction. The entrance tile also draws a connector tile
 * toward each adjacent path.
 */
using UnityEngine;

[System.Serializable]
public class UtilityBuildingPlatform : Block
{
    public UtilityBuilding utilityBuilding { get; set; }
    [System.NonSerialized]
    public bool isEntrance;
    private GameObject tile;
    
    protected override void Awake()
    {
        base.Awake();
        this.setCanBeDestroyed(false);
        // The tile itself is never saved; UtilityBuilding.Initialize spawns the tiles.
        this.dontSerialize = true;
    }

    public override void Initialize()
    {
        base.Initialize();
        if (!isPreview)
        {
            ConnectivityMapper.Instance.triggerRemapping();
        }
    }
    
    protected override void onKill()
    {
        base.onKill();

        if (!isPreview)
        {
            ConnectivityMapper.Instance.triggerRemapping();
        }
    }

    /// <summary>
    /// The tile reports its building's root, or null when no building is assigned.
    /// </summary>
    public override SerializedMonoBehaviour getRootObject()
    {
        if (utilityBuilding == null)
        {
            return null;
        }

        return utilityBuilding.getRootObject();
    }

    protected override void spawnDecorators()
    {
        base.spawnDecorators();
        this.spawnCorrectTile();
    }

    private void spawnCorrectTile()
    {
        // The old connector visuals are destroyed first, so each decorator pass rebuilds them
        // instead of piling them up.
        if (tile != null)
        {
            Destroy(this.tile);
            this.tile = null;
        }

        if (!isEntrance)
        {
            return;
        }
        
        // One connector mesh is made per connected Path, using that path's style material. The
        // first mesh is parented to the tile and later ones to the first mesh, and each is turned
        // toward its own path.
        foreach (var connection in this.getConnected())
        {
            if (!(connection.block is Path))
            {
                continue;
            }

            Path path = (Path) connection.block;
            GameObject newTile = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.pathTileMapper.tileShopConnectorGO);
            newTile.GetComponent<Renderer>().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.pathStyles.getPathStyle(path.pathStyleID).material;
            if (this.tile == null)
            {
                this.tile = newTile;
                this.tile.transform.parent = transform;
                // The first mesh sits 0.004 units above the tile's origin.
                this.tile.transform.localPosition = new Vector3(0, 0.004f, 0);
            }
            else
            {
                newTile.transform.parent = this.tile.transform;
                newTile.transform.localPosition = Vector3.zero;
            }
            newTile.transform.forward = connection.block.centerPosition - centerPosition;
        }
    }

    protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
    {
        // Moves between tiles of the same building fall through to the base rules.
        if (otherBlock is UtilityBuildingPlatform && ((otherBlock as UtilityBuildingPlatform).utilityBuilding == utilityBuilding))
        {
            return base.canMoveFromThisTo(otherBlock, forward);
        }
        
        if (isEntrance)
        {
            Vector3 directionToOtherBlock = (otherBlock.transform.position - transform.position).normalized;
            // The move is allowed only if the given forward and the direction to the other block
            // are within 60 degrees, since cos 60° = 0.5. Tiles that are not the entrance never
            // lead out of the building.
            return Vector3.Dot(forward, directionToOtherBlock) > 0.5f;
        }
        
        return false;
    }

    public override bool canPathThrough()
    {
        return false;
    }

    protected override bool canBeSplitByWalls()
    {
        return false;
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        // A tile can only be wandered onto from another platform tile, and only if the base class
        // also allows it.
        return fromBlock is UtilityBuildingPlatform && base.canBeWanderedOn(fromBlock, byPerson);
    }

    public override void onOpenInfoWindow()
    {
        this.utilityBuilding.onOpenInfoWindow();
    }

    public override void onDestructionClick()
    {
        this.utilityBuilding.onDestructionClick();
    }
}
