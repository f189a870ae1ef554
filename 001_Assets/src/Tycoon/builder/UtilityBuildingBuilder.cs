using System.Collections.Generic;
using UnityEngine;

public class UtilityBuildingBuilder : Builder
{
    protected override void OnEnable()
    {
        base.OnEnable();
        this.acceleration = 0.04f;
        this.drag = 0.45f;
    }

    protected override Vector3 getAutoRotation()
    {
        Vector3 result = Vector3.zero;
        Block block = null;
        // The ghost is moved to `ghostPos` for the scan and put back at the end, so the scan runs
        // at the snapped position while the shown position is left untouched.
        Vector3 position = this.ghost.transform.position;
        this.ghost.transform.position = this.ghostPos;
        for (int i = 0; i < this.utilityBuilding.xSize; i++)
        {
            for (int j = 0; j < this.utilityBuilding.zSize; j++)
            {
                Vector3 tilePos = this.utilityBuilding.getTilePos(i, j);
                List<BlockNeighbour> list = this.gameController.park.blockData.findAdjacent(tilePos, false);
                foreach (BlockNeighbour blockNeighbour in list)
                {
                    // Blocks inside the footprint are skipped. So are paths more than 0.1 higher
                    // or lower than the tile.
                    if (!this.utilityBuilding.isPositionInside(blockNeighbour.block.centerPosition))
                    {
                        if (blockNeighbour.block is Path)
                        {
                            Vector3 toNeighbour = blockNeighbour.block.centerPosition - tilePos;
                            if (Mathf.Abs(toNeighbour.y) < 0.1f)
                            {
                                if (!(block == null))
                                {
                                    // Among the candidates, the path whose center is nearest the
                                    // mouse wins, compared by squared distance. On a tie the
                                    // earlier one stays. A path 0.8 from the cursor beats one 1.5
                                    // away.
                                    if ((blockNeighbour.block.centerPosition - this.currentMouseWorldPosition).sqrMagnitude >= (block.centerPosition - this.currentMouseWorldPosition).sqrMagnitude)
                                    {
                                        continue;
                                    }
                                }
                                // The result is the horizontal offset from the building's tile to
                                // the chosen path. If no path qualifies, it stays zero.
                                result = toNeighbour;
                                result.y = 0f;
                                block = blockNeighbour.block;
                            }
                        }
                    }
                }
            }
        }
        this.ghost.transform.position = position;
        return result;
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        this.utilityBuilding = (buildableObjectInstance as UtilityBuilding);
    }

    private void instantiateBuildIndicatorBlueprints(GameObject bluePrintSprite)
    {
        this.buildIndicator = new GameObject("BuildIndicator");
        for (int i = 0; i < this.utilityBuilding.xSize; i++)
        {
            for (int j = 0; j < this.utilityBuilding.zSize; j++)
            {
                Vector3 tilePos = this.utilityBuilding.getTilePos(i, j);
                GameObject gameObject = Instantiate<GameObject>(bluePrintSprite);
                gameObject.transform.parent = this.buildIndicator.transform;
                // Each tile gets a blueprint sprite, plus a grid projector one unit above it. Both
                // are converted into the building's local space.
                gameObject.transform.localPosition = this.utilityBuilding.transform.InverseTransformPoint(tilePos);
                GameObject gridCellProjector = Instantiate<GameObject>(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
                gridCellProjector.transform.parent = this.buildIndicator.transform;
                gridCellProjector.transform.localPosition = this.utilityBuilding.transform.InverseTransformPoint(tilePos + new Vector3(0f, 1f, 0f));
            }
        }
    }

    protected override void instantiateBuildIndicator()
    {
        this.instantiateBuildIndicatorBlueprints(this.blueprintSpriteGO);
        GameObject gameObject = Instantiate<GameObject>(this.buildIndicatorGO);
        gameObject.transform.parent = this.buildIndicator.transform;
        if (this.utilityBuilding.hasEntrance)
        {
            // When the building has an entrance, the arrow indicator is placed on the entrance
            // tile and faces outward along the entrance forward.
            Vector3 tilePos = this.utilityBuilding.getTilePos(this.utilityBuilding.entranceX, this.utilityBuilding.entranceZ);
            gameObject.transform.localPosition = this.utilityBuilding.transform.InverseTransformPoint(tilePos);
            gameObject.transform.forward = this.utilityBuilding.transform.InverseTransformDirection(this.utilityBuilding.getEntranceForward());
        }
    }

    protected override void instantiateNoBuildIndicator()
    {
        this.instantiateBuildIndicatorBlueprints(this.blueprintNoBuildSpriteGO);
        GameObject gameObject = Instantiate<GameObject>(this.noBuildIndicatorGO);
        gameObject.transform.parent = this.buildIndicator.transform;
        gameObject.transform.position = Vector3.zero;
        // The no-build marker is scaled by the smaller footprint side, so a 2×3 building doubles
        // it.
        gameObject.transform.localScale *= (float)Mathf.Min(this.utilityBuilding.xSize, this.utilityBuilding.zSize);
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        UtilityBuilding utilityBuildingInstance = Instantiate<BuildableObject>(this.builtObjectGO) as UtilityBuilding;
        utilityBuildingInstance.transform.position = position;
        utilityBuildingInstance.transform.forward = this.forward;
        utilityBuildingInstance.Initialize();
        yield return utilityBuildingInstance;
        yield break;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        // The sizes are taken for the current forward, so a rotated building snaps by its turned
        // footprint.
        int xSizeReal = this.utilityBuilding.getXSizeReal(this.forward);
        int zSizeReal = this.utilityBuilding.getZSizeReal(this.forward);
        // Odd sizes get a 0.5 offset and even sizes get 0. Size 3 gives 1.5 − 1 = 0.5, and size 2
        // gives 1 − 1 = 0. For x = 3.6 this yields 3.5 or 3.0. The tiny addition before flooring
        // keeps 4.99995 from dropping to 4.
        float xOffset = (float)xSizeReal / 2f - (float)(xSizeReal / 2);
        float zOffset = (float)zSizeReal / 2f - (float)(zSizeReal / 2);
        return new Vector3((float)Mathf.FloorToInt(position.x + 0.0001f) + xOffset, (float)this.getRoundedHeight(position.y), (float)Mathf.FloorToInt(position.z + 0.0001f) + zOffset);
    }

    protected override void spawnDust(BuildableObject builtObjectInstance, Vector3 position)
    {
        UtilityBuilding utilityBuilding = builtObjectInstance as UtilityBuilding;
        // Dust is spawned along all four edges of the footprint, so each corner tile gets two
        // puffs.
        for (int i = 0; i < utilityBuilding.xSize; i++)
        {
            this.spawnDustAt(utilityBuilding, i, 0, builtObjectInstance.transform.TransformDirection(Vector3.back));
            this.spawnDustAt(utilityBuilding, i, utilityBuilding.zSize - 1, builtObjectInstance.transform.TransformDirection(Vector3.forward));
        }
        for (int j = 0; j < utilityBuilding.zSize; j++)
        {
            this.spawnDustAt(utilityBuilding, 0, j, builtObjectInstance.transform.TransformDirection(Vector3.left));
            this.spawnDustAt(utilityBuilding, utilityBuilding.xSize - 1, j, builtObjectInstance.transform.TransformDirection(Vector3.right));
        }
    }

    private void spawnDustAt(UtilityBuilding utilityBuildingInstance, int x, int z, Vector3 direction)
    {
        Vector3 tilePos = utilityBuildingInstance.getTilePos(x, z);
        GameObject gameObject = Instantiate<GameObject>(this.plopParticlesGO);
        // Each puff sits half a direction vector outside the tile's position and faces outward.
        gameObject.transform.position = tilePos + direction / 2f;
        gameObject.transform.forward = direction;
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        UtilityBuilding utilityBuilding = builtObjectInstance as UtilityBuilding;
        // Shake grows with area. A 4×5 building gives 20 × 0.005 = 0.1.
        return (float)utilityBuilding.xSize * (float)utilityBuilding.zSize * 0.005f;
    }

    protected override float getShockAmount(BuildableObject builtObjectInstance)
    {
        UtilityBuilding utilityBuilding = builtObjectInstance as UtilityBuilding;
        // Integer division keeps this small. A 3×3 building gives 9/20 = 0, raised to 1, and a
        // 10×10 building gives 5.
        return (float)Mathf.Max(1, utilityBuilding.xSize * utilityBuilding.zSize / 20);
    }

    protected override void playSpawnSound(BuildableObject builtObject)
    {
        // Both the building's own spawn sound and the builder's default spawn sound are posted.
        Fabric.EventManager.Instance.PostEvent(builtObject.spawnSound.name);
        Fabric.EventManager.Instance.PostEvent(this.defaultSpawnSound.name);
    }

    public GameObject blueprintSpriteGO;

    public GameObject blueprintNoBuildSpriteGO;

    public GameObject buildIndicatorGO;

    public GameObject noBuildIndicatorGO;

    private UtilityBuilding utilityBuilding;
}
