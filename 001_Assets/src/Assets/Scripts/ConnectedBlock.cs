/*
 * A block that can be switched into a slope. As a slope it reaches two cells high: it registers an
 * extra cell above itself, uses a two-unit-tall bounding box, and its walking surface falls
 * linearly along local z. Neighbour searches then also cover the level above. Movement from a
 * slope is allowed only along its facing axis and only to blocks whose edge height matches.
 */
using UnityEngine;

using System.Collections.Generic;


public class ConnectedBlock : Block {

	[Serialized][DontSerializeIfValue(false)]
	public bool slope {get; private set;}

    // Use this for initialization
    public override void Initialize () {
        // Init block
        base.Initialize();

        // If slope, update walkable properties
        if(slope)
        {
            // Reapplies the slope state after loading, because the setter logic in setSlope
            // doesn't run during initialisation.
            walkableFlag = WalkableFlagType.DIRECTIONAL;
			setSlopeCollider();
        }
    }

    public void setSlope(bool slope) {
		// Returning early when nothing changes avoids resetting the bounds for no reason.
		if(this.slope == slope) {
			return;
		}

        this.slope = slope;

        if(slope)
        {
			setSlopeCollider();
        }
		// Set back to a block
		else {
			BoundingBox boundingBox = GetComponent<BoundingBox>();
			// Restores the plain one-unit cube whose centre is at y 0.5, so it spans y 0 to 1.
			boundingBox.setBounds(new Bounds(new Vector3(0, 0.5f, 0), new Vector3(1, 1, 1)));
		}
    }

	protected virtual void setSlopeCollider() {
		// Update collider
		BoundingBox boundingBox = GetComponent<BoundingBox>();
		// A centre at y 1 with height 2 spans y 0 to 2, which covers both the slope's cell and the
		// cell above it.
		boundingBox.setBounds(new Bounds(Vector3.up, new Vector3(1f, 2f, 1f)));
	}

    public override bool isUnderground() {
        if(slope)
        {
			LandPatch park = gameController.park.getTerrain(centerPosition);

			// Compare slope with surrounding terrain points
			return park.getPoint(centerPosition + transform.forward / 3f).y - getTopSideY(centerPosition + transform.forward / 3f) > 0.1f ||
			park.getPoint(centerPosition - transform.forward / 3f).y - getTopSideY(centerPosition - transform.forward / 3f) > 0.1f;

        }
        else {
            return base.isUnderground();
        }
    }

    public override bool isUnderwater() {
        if(slope)
        {
			LandPatch patch = gameController.park.getTerrain(centerPosition);

			if(patch.hasWater()) {
				return patch.WaterHeight - getTopSideY(centerPosition + transform.forward / 3f) > 0.1f ||
					   patch.WaterHeight - getTopSideY(centerPosition - transform.forward / 3f) > 0.1f;
			}
			return false;
        }
        else {
            return base.isUnderwater();
        }
    }
    
    // Register blocks
    protected override void registerBlock() {
        base.registerBlock();
        
        // If slope, register extra block to prevent path finding from moving underneath the veritcal part of the slope
        if(slope)
        {
            // Uses Floor for x and z and Round for y, and onKill must remove this same cell above.
            blockData.addBlock(this, Mathf.FloorToInt(transform.position.x), Mathf.RoundToInt(transform.position.y + 1), Mathf.FloorToInt(transform.position.z));
        }
    }

    protected override bool isValidBuildPosition() {
        if (!(base.isValidBuildPosition ()))
            return false;

        if (slope) {
            // A slope also needs the cell one level up to be buildable, since it occupies that
            // cell as well.
            return gameController.park.isValidBuildPosition (new Vector3 (transform.position.x, Mathf.RoundToInt (transform.position.y + 1), transform.position.z));
        } 

        return true;
    }
    
    protected override void onKill() {
        if(slope)
        {
            // Removes the extra upper cell that registerBlock added, so none is left behind in
            // blockData.
            IntVector3 vPos = intPosition + IntVector3.up;
            blockData.removeBlock(this, vPos.x, vPos.y, vPos.z);
        }
        base.onKill();
    }
    
    public override float getLocalBottomSideY(Vector3 atLocalPosition) {
        return getSurfaceY(atLocalPosition);
    }
    
    public override float getLocalTopSideY(Vector3 atLocalPosition) {
        return getSurfaceY(atLocalPosition);
    }

    // When on an incline, return adjusted elevation for agents
    private float getSurfaceY(Vector3 atLocalPosition) {
        if(slope) {
            // Local z -0.5 gives 1, z 0 gives 0.5 and z 0.5 gives 0, so the surface is high at the
            // back edge and low at the front; the clamp keeps it within 0 to 1.
            return Mathf.Clamp01(-atLocalPosition.z + 0.5f);
        }
        else {
            return base.getLocalTopSideY(atLocalPosition);
        }
    }

	public override List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, BlockData blockData, bool includeDiagonal = true) {

		List<BlockNeighbour> adjacentBlocks = base.findAdjacent(relativeToPosition, blockData, includeDiagonal);

		if(slope) {
			// Neighbours one unit higher are added so that the upper end of the slope connects to
			// blocks at that level.
			List<BlockNeighbour> slopeAdjacentBlocks = base.findAdjacent(relativeToPosition + Vector3.up, blockData, includeDiagonal);
			for(int b = 0; b < slopeAdjacentBlocks.Count; b++) {
				adjacentBlocks.Add(slopeAdjacentBlocks[b]);
			}
			return adjacentBlocks;
		}

		return adjacentBlocks;
	}

    protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward) {

        if(otherBlock == null)
        {
            return false;
        }

		// Head to head travel at the same altitude
        if(slope) {
			Vector3 otherDirection = (otherBlock.transform.position - transform.position);
			otherDirection.y = 0;
			otherDirection.Normalize();
            float facingDot = Vector3.Dot(forward, otherDirection);

            // Compares the other block's top at its edge facing this block with this block's top
            // at the shared edge.
            float dY = otherBlock.getTopSideY(otherBlock.centerPosition - otherDirection/2f) - 				getTopSideY(centerPosition + otherDirection/2f);
            
            // |dot| > 0.5 keeps the direction within 60° of the facing axis, in either direction,
            // and the heights must agree within 0.25.
            return Mathf.Abs(facingDot) > 0.5f && Mathf.Abs(dY) < 0.25f;
        }

        return base.canMoveFromThisTo(otherBlock, forward);
    }

	public virtual void animateSpawn(int i, int length) {
		
	}

	public void updateTile() {
		// Runs spawnDecorators through DelayedExecution on this object rather than calling it
		// directly.
		DelayedExecution.add(gameObject, spawnDecorators );
	}
}
