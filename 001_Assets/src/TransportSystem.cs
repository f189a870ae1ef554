/*
 * Places one transport system block. It chooses a tile from its neighbour bitmask, or a ramp when
 * sloped, and adds a support pillar on alternating positions raised over land. Creating or
 * removing a non-preview block triggers a connectivity remap. Only other transport system blocks
 * are accepted as neighbours. animateSpawn lets the tile rise into place after a staggered delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransportSystem : ConnectedBlock
{
    /// <summary>
    /// The tile object currently shown; it is replaced whenever the decorators respawn.
    /// </summary>
    private GameObject tile;

    public override void Initialize()
    {
        base.Initialize();

        if (!this.isPreview)
            ConnectivityMapper.Instance.triggerRemapping();
    }

    protected override void onKill()
    {
        base.onKill();

        if (!this.isPreview)
            ConnectivityMapper.Instance.triggerRemapping();
    }

    protected override void spawnDecorators()
    {
        // Supports are placed before the tile, so the recursive collider pass in spawnCorrectTile
        // also reaches the new pillar.
        this.spawnPlatformAndSupports();

        this.spawnCorrectTile();
    }

    protected virtual void spawnCorrectTile()
    {
        // destroy current tile
        if (this.tile != null)
        {
            Destroy(this.tile);
            this.tile = null;
        }

        var tileMask = this.getTileMappingBitmask();
        // Ramps use a fresh ramp instance with its rotation reset; flat tiles come from the tile
        // mapper by bitmask.
        if (this.slope)
            this.tile = Instantiate(AssetManager.Instance.transportSystemTileMapper.tileRamp);
        else
            this.tile = AssetManager.Instance.transportSystemTileMapper.getTileFor(tileMask);

        // Parenting at local zero keeps the tile at the block's position.
        this.tile.transform.parent = this.transform;
        this.tile.transform.localPosition = Vector3.zero;
        if (this.slope)
            this.tile.transform.localRotation = Quaternion.identity;

        if (!this.isPreview)
        {
            // Previews get neither selection colliders nor batching.
            Utility.attachMouseSelectionCollidersRecursive(this.transform);
            RuntimeBatcher.Instance.addToBatchQueue(this.gameObject);
        }
    }

    protected override bool canConnectWith(Block toBlock, Vector3 forward)
    {
        // Requires both a TransportSystem neighbour and the base rule.
        if (toBlock is TransportSystem && base.canConnectWith(toBlock, forward))
            return true;
        return false;
    }

    protected override void spawnPlatformAndSupports()
    {
        // remove supports
        if (this.supports != null)
        {
            foreach (var oldSupport in this.supports)
                Destroy(oldSupport.gameObject);
            // Old pillars are cleared first, so a block that no longer qualifies ends up with
            // none. The parity test below keeps supports only where x % 2 differs from z % 2, for
            // example at (3, 4) but not at (2, 4).
            this.supports.Clear();
        }

        // only supports if diagonal
        if (this.intPosition.x%2 == this.intPosition.z%2)
            return;

        // check if on land
        var terrain = this.gameController.park.getTerrain(this.centerPosition);
        // Off-terrain positions get no support.
        if (terrain == null)
            return;

        // check if below terrain
        var currentBottomSideY = this.centerPosition.y + this.getLocalBottomSideY(Vector3.zero);
        var lowestLandHeight = terrain.getLowestHeight();
        if (currentBottomSideY <= lowestLandHeight)
            return;

        var position = this.centerPosition;
        // The pillar top sits 0.2 below the block's underside, and a gap to the ground of 0.25 or
        // less gets no pillar.
        position.y = this.getBottomSideY(position) - 0.2f;

        var terrainHeight = terrain.getPoint(position);
        if (position.y - terrainHeight.y <= 0.25f)
            return;

        if (this.supports == null)
            this.supports = new List<Support>();

        var support = Instantiate(this.getSupportPrefab()).GetComponent<SupportPillar>();
        support.transform.parent = this.transform;
        support.transform.position = position;
        // Nudged a further 0.04 down; setBottom receives the sampled terrain point.
        support.transform.Translate(0f, -0.04f, 0f);
        support.setBottom(terrainHeight);
        support.Initialize();
        this.supports.Add(support);
    }

    protected override GameObject getSupportPrefab()
    {
        return AssetManager.Instance.transportSystemTileMapper.supportPillarGO;
    }

    public override float getLocalBottomSideY(Vector3 atLocalPosition)
    {
        // The underside lies 0.2 above, and the top 0.8 above, the base values.
        return 0.2f + base.getLocalBottomSideY(atLocalPosition);
    }

    public override float getLocalTopSideY(Vector3 atLocalPosition)
    {
        return 0.8f + base.getLocalTopSideY(atLocalPosition);
    }

    public override void animateSpawn(int i, int length)
    {
        this.StartCoroutine(this.spawnAnimation(i, length));
    }

    private IEnumerator spawnAnimation(int i, int length)
    {
        // Waits for the end of the frame before reading the tile position.
        yield return new WaitForEndOfFrame();

        // Staggered start: the i-th block waits i * 0.02 unscaled seconds, for example 0.2 for i =
        // 10.
        var delay = i*0.02f;

        var tilePos = Vector3.zero;
        var tileTargetY = 0f;
        var tileStartY = 0f;

        var scale = Vector3.zero;

        if (this.tile != null)
        {
            tilePos = this.tile.transform.position;
            tileTargetY = tilePos.y;


            // The tile starts 0.5 below its target at zero scale, hidden until the loop begins.
            tilePos.y -= 0.5f;
            tileStartY = tilePos.y;

            this.tile.transform.localScale = scale;
            this.tile.transform.position = tilePos;
        }

        if (this.supports != null)
        {
            foreach (var support in this.supports)
                support.animateSpawn(delay);
        }

        // Unscaled waits keep the animation running when game time is paused or slowed.
        yield return this.StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(delay));

        ShockwaveController.Instance.addShockwave(this.transform.position, 0.3f);
        var plopParticles = (GameObject) Instantiate(AssetManager.Instance.plopParticlesGO);
        plopParticles.transform.position = this.transform.position;

        for (var t = 0f; t < 1f;)
        {
            // t gains twice the unscaled frame time, so the rise takes about half a second; scale
            // jumps to one on the first step.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime*2f);
            scale = Vector3.one;

            if (this.tile != null)
            {
                tilePos.y = Mathfx.Berp(tileStartY, tileTargetY, t);
                this.tile.transform.position = tilePos;
                this.tile.transform.localScale = scale;
            }

            yield return null;
        }
    }
}
