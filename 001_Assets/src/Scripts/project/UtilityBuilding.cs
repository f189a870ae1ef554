/*
 * UtilityBuilding is the base for buildings that cover a grid of xSize by zSize tiles. Initialize
 * spawns one UtilityBuildingPlatform block per tile, unless the object is a preview or
 * spawnBuildingPlatforms is off. It marks and orients the entrance tile and registers the building
 * with the park. getTilePos turns tile indices into world positions centred on the transform, and
 * price, build validity, bounds tests and gizmos all rely on it. onKill kills the platforms and
 * unregisters the building.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializedPosition, SerializedRotation]
public class UtilityBuilding : BuildableObject
{
    public int xSize;
    public int zSize;
    public bool spawnBuildingPlatforms = true;
    public bool hasEntrance = true;
    
    [SerializeField, OnlyVisibleIf("hasEntrance", true)]
    private Vector3 entranceForward = Vector3.forward;
    
    [OnlyVisibleIf("hasEntrance", true)]
    public int entranceX;
    [OnlyVisibleIf("hasEntrance", true)]
    public int entranceZ;

    [Serialized]
    private string customizedName;

    public UtilityBuildingPlatform entrance { get; private set; }
    protected List<UtilityBuildingPlatform> platformTiles = new List<UtilityBuildingPlatform>();

    protected override void Reset()
    {
        base.Reset();
        collidesWith = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain;
    }

    public override void Initialize()
    {
        base.Initialize();
        // Preview objects spawn no tiles and are not registered, so a placement ghost does not
        // change the park.
        if (!isPreview && this.spawnBuildingPlatforms)
        {
            spawnPlatformTiles();
        }

        if (!isPreview)
        {
            gameController.park.addUtilityBuilding(this);
        }
    }

    public override Builder instantiateBuilder()
    {
        Builder builder = Instantiate(ScriptableSingleton<AssetManager>.Instance.utilityBuildingBuilderGO);
        builder.builtObjectGO = this;
        return builder;
    }

    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        // Each platform adds its own belonging objects after the base class has added the
        // building's.
        foreach (UtilityBuildingPlatform buildingPlatform in platformTiles)
        {
            buildingPlatform.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        }
    }

    protected virtual void spawnPlatformTiles()
    {
        // Existing tiles are killed and the list is cleared first, so calling this again rebuilds
        // the grid instead of doubling it.
        foreach (UtilityBuildingPlatform platform in this.platformTiles)
        {
            platform.Kill();
        }
        this.platformTiles.Clear();
        for (int i = 0; i < this.xSize; i++)
        {
            for (int j = 0; j < this.zSize; j++)
            {
                spawnPlatformTile(i, j);
            }
        }
    }

    /// <summary>
    /// When there is no terrain under the tile, this returns null without spawning anything. A
    /// building can therefore end up with fewer than xSize*zSize tiles and no entrance, and callers
    /// must handle null.
    /// </summary>
    protected UtilityBuildingPlatform spawnPlatformTile(int x, int z)
    {
        Vector3 tilePos = getTilePos(x, z);
        var lpt = gameController.park.getTerrain(tilePos);
        if (lpt == null)
        {
            return null;
        }
        
        UtilityBuildingPlatform platform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<UtilityBuildingPlatform>(Prefabs.UtilityBuildingPlatform);
        platform.transform.parent = transform;
        platform.transform.position = tilePos;
        platform.utilityBuilding = this;

        // isEntrance must be set before Initialize, and it is true only when hasEntrance is on and
        // the tile matches (entranceX, entranceZ).
        platform.isEntrance = hasEntrance && (x == entranceX && z == entranceZ);
        
        platform.Initialize();

        this.platformTiles.Add(platform);

        if (platform.isEntrance)
        {
            entrance = platform;
            entrance.transform.forward = getEntranceForward();
        }
        return platform;
    }

    protected override void onKill()
    {
        base.onKill();
        foreach (UtilityBuildingPlatform platform in this.platformTiles)
        {
            platform.Kill();
        }

        gameController.park.removeUtilityBuilding(this);
    }

    public override float getRealPrice()
    {

        // The base price is split evenly across the tiles and each share is scaled by its
        // terrain's multiplier, or by 1 where there is no terrain. For example, a base price of
        // 300 on a 3x2 building gives 50 per tile, and a tile with a multiplier of 1.5 adds 75.
        float priceForOneTile = base.getRealPrice() / (this.xSize * this.zSize);
        float price = 0;
        for (int x = 0; x < getXSizeReal(); x++)
        {
            for (int z = 0; z < getZSizeReal(); z++)
            {
                Vector3 pos = getTilePos(x, z);
                LandPatch terrain = this.gameController.park.getTerrain(pos);
                float multiplier = 1;
                if (terrain != null)
                {
                    multiplier = terrain.calculateExtraBuildingCostsMultiplier(pos);
                }
                price += priceForOneTile * multiplier;
            }
        }

        return price;
    }

    public int getXSizeReal()
    {
        return getXSizeReal(this.transform.forward);
    }

    public int getXSizeReal(Vector3 forward)
    {
        // When forward lies mostly along the world x axis (|dot with world forward| < 0.5), the
        // sizes swap, so a 3x2 building turned 90 degrees reports x = 2 and z = 3.
        if (Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f)
        {
            return this.zSize;
        }

        return this.xSize;
    }

    public int getZSizeReal()
    {
        return getZSizeReal(this.transform.forward);
    }

    public int getZSizeReal(Vector3 forward)
    {
        if (Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f)
        {
            return this.xSize;
        }

        return this.zSize;
    }
    
    public Vector3 getTilePos(int x, int z)
    {
        // The local tile centres are placed symmetrically around the origin. For xSize 3: cx = 1
        // and the offset is 0, giving x = -1, 0, 1. For xSize 2: cx = 1 and the offset is 0.5,
        // giving x = -0.5, 0.5.
        int cx = this.xSize / 2;
        int cz = this.zSize/ 2;

        float offsetX = 0.5f - (this.xSize / 2f - this.xSize / 2);
        float offsetZ = 0.5f - (this.zSize / 2f - this.zSize / 2);

        // TransformPoint applies the building's position, rotation and scale to the local tile
        // centre.
        return this.transform.TransformPoint(new Vector3(x - cx + offsetX, 0, z - cz + offsetZ));
    }

    public bool isPositionInside(Vector3 position)
    {
        // The box spans the centres of the first and last tiles plus half a tile on each side in x
        // and z. Height is ignored.
        Vector3 start = this.getTilePos(0, 0);
        Vector3 end = this.getTilePos(this.xSize - 1, this.zSize - 1);

        Vector3 min = Vector3.Min(start, end);
        Vector3 max = Vector3.Max(start, end);
        return (position.x >= min.x - 0.5f && position.x <= max.x + 0.5f && 
                position.z >= min.z - 0.5f && position.z <= max.z + 0.5f);
    }

    protected override bool isValidBuildPosition()
    {
        // Every tile must pass the park's check; the first failure ends the test.
        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                Vector3 tilePos = getTilePos(x, z);
                if (!GameController.Instance.park.isValidBuildPosition(tilePos))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public Vector3 getEntranceForward()
    {
        // entranceForward is in local space and is turned into a world direction here.
        return this.transform.TransformDirection(this.entranceForward);
    }

    public string getCustomizedName()
    {
        // With no custom name set, the building's default name is used.
        if (customizedName != null)
        {
            return customizedName;
        }
        return getName();
    }

    void OnDrawGizmosSelected()
    {
        if (hasEntrance)
        {
            Gizmos.color = new Color(0, 1, 0, 0.4f);
            Gizmos.DrawCube(getTilePos(this.entranceX, this.entranceZ) + this.transform.up * 0.5f, Vector3.one * 1.01f);
            Gizmos.DrawCube(getTilePos(this.entranceX, this.entranceZ) + this.transform.up * 0.05f + getEntranceForward(), new Vector3(1, 0.1f, 1));
        }
    }
}
