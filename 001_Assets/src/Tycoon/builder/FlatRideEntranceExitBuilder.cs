/*
 * Places an entrance or exit for the flat ride in `flatRide` on a tile that touches one side of
 * the ride's footprint. Height and rotation are fixed for the player. The cursor is read on a
 * horizontal plane at the ride's height. `getAutoRotation` turns the piece away from the ride.
 * `canBuildAt` adds the adjacency test after the base checks, and `build` links the new piece to
 * the ride.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlatRideEntranceExitBuilder : BlockBuilder
{
    /// <summary>
    /// Assigned by whoever opens this builder and not saved with it. It must be set before `Start`,
    /// because `Start`, hit testing, placement checks and rotation all read it.
    /// </summary>
    [NonSerialized]
    public FlatRide flatRide;

    protected override void Start()
    {
        base.Start();
        // Some rides need the underground view. In that case the park is switched into underground
        // mode as soon as the builder starts.
        if (flatRide.needsUndergroundViewEnabled())
        {
            gameController.park.forceEnableUndergroundMode();
        }
    }

    protected override bool canChangeHeight()
    {
        return false;
    }

    protected override bool forceUseHeightMarker()
    {
        return true;
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        EntranceExit entranceExit = Instantiate<BuildableObject>(builtObjectGO) as EntranceExit;
        entranceExit.transform.position = position;
        entranceExit.transform.forward = this.forward;
        // Position, facing and the attraction link are all set before `Initialize`, so
        // initialization runs with them in place.
        entranceExit.attraction = this.flatRide;
        entranceExit.Initialize();
        yield return entranceExit;
    }

    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        float distance;
        BuilderMousePositionInfo builderMousePositionInfo = new BuilderMousePositionInfo();
        // The plane is horizontal and passes through the ride's pivot, so the hit point ignores
        // the terrain under the cursor. If the ray never meets the plane, `hitSomething` keeps its
        // default value.
        Plane plane = new Plane(Vector3.up, flatRide.transform.position);
        if (plane.Raycast(ray, out distance))
        {
            builderMousePositionInfo.hitSomething = true;
            builderMousePositionInfo.hitPosition = ray.GetPoint(distance);
        }
        return builderMousePositionInfo;
    }

    protected override void setBuildIndicatorForward()
    {
        // The indicator is turned to face the opposite of the piece's forward direction.
        this.buildIndicator.transform.forward = -this.forward;
    }

    protected override BuildableObject.CanBuild canBuildAt()
    {
        // A failing base result is returned unchanged, so its own message wins over the adjacency
        // message.
        BuildableObject.CanBuild canBuild = base.canBuildAt();
        if (!canBuild.result)
        {
            return canBuild;
        }
        Vector3 bottomLeft = this.flatRide.getBottomLeft();
        Vector3 topRight = this.flatRide.getTopRight();
        // Only the four side strips count, not the diagonal corners. With `bottomLeft` at (2,0,2)
        // and `topRight` at (4,0,5), a ghost at (5.5,0,3.5) passes: z lies in [2,5] and (int)5.5
        // equals 4+1. A ghost at (5.5,0,6.5) fails both tests.
        if (this.ghostPos.z <= topRight.z && this.ghostPos.z >= bottomLeft.z)
        {
            if ((int)this.ghostPos.x == (int)topRight.x + 1 || (int)this.ghostPos.x == (int)bottomLeft.x - 1)
            {
                return canBuild;
            }
        }
        if (this.ghostPos.x <= topRight.x && this.ghostPos.x >= bottomLeft.x)
        {
            if ((int)this.ghostPos.z == (int)topRight.z + 1 || (int)this.ghostPos.z == (int)bottomLeft.z - 1)
            {
                return canBuild;
            }
        }
        // The base result is reused, so only its flag and message change here.
        canBuild.result = false;
        canBuild.message = I18N.GetString("This has to be placed next to {0}.", flatRide.getCustomizedName());
        return canBuild;
    }

    protected override Vector3 getAutoRotation()
    {
        Vector3 bottomLeft = this.flatRide.getBottomLeft();
        Vector3 topRight = this.flatRide.getTopRight();
        // These comparisons use the raw float coordinates, with no truncation. A ghost left of the
        // footprint faces `Vector3.left`, so the piece points away from the ride. Corners and
        // positions inside the footprint keep the current forward.
        if (this.ghostPos.z <= topRight.z && this.ghostPos.z >= bottomLeft.z)
        {
            if (this.ghostPos.x < bottomLeft.x)
            {
                return Vector3.left;
            }
            if (this.ghostPos.x > topRight.x)
            {
                return Vector3.right;
            }
        }
        if (this.ghostPos.x >= bottomLeft.x && this.ghostPos.x <= topRight.x)
        {
            if (this.ghostPos.z > topRight.z)
            {
                return Vector3.forward;
            }
            if (this.ghostPos.z < bottomLeft.z)
            {
                return Vector3.back;
            }
        }
        return this.forward;
    }
}
