using UnityEngine;

// Builds the park entrance in the scenario editor. The entrance has to straddle the park border, so the builder turns it
// to face from the land outside the park towards the park.
public class ParkEntranceBuilder : UtilityBuildingBuilder
{
    protected override Vector3 getAutoRotation()
    {
        foreach (Vector3 direction in new Vector3[] { Vector3.forward, Vector3.right, Vector3.back, Vector3.left })
        {
            LandPatch inFront = this.gameController.park.getTerrain(this.ghostPos + direction);
            LandPatch behind = this.gameController.park.getTerrain(this.ghostPos - direction);
            if (inFront != null && behind != null && inFront.BelongsToPark && !behind.BelongsToPark)
            {
                return direction;
            }
        }
        return Vector3.zero;
    }
}
