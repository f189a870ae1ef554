/*
 * Draws a debug window that sets land ownership by dragging over the terrain. Update records the
 * screen point of a press; on release, it casts rays from both points and applies a state to every
 * land patch in the rectangle between the hits. drawUI draws nothing.
 */
using UnityEngine;

public class LandOwnershipMenu : DebugWindow
{
    /// <summary>
    /// Screen position of the press, or Vector3.zero when no drag is pending; it is reset while the
    /// mouse is over UI.
    /// </summary>
    private Vector3 mouseDown;

    protected override void drawUI()
    {
    }

    private void Update()
    {
        if (UIUtility.isMouseOverUIElement())
        {
            this.mouseDown = Vector3.zero;
        }
        else
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                this.mouseDown = Input.mousePosition;
            if (this.mouseDown == Vector3.zero)
                return;
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                Vector3 downPoint = Vector3.zero;
                Vector3 upPoint = Vector3.zero;
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hitInfo;
                // Casts through layer mask 4096; a corner whose ray hits nothing stays at the
                // world origin.
                if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, 4096))
                    upPoint = hitInfo.point;
                ray = Camera.main.ScreenPointToRay(this.mouseDown);
                if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, 4096))
                    downPoint = hitInfo.point;
                LandPatch.OwnershipState ownershipState = LandPatch.OwnershipState.NONE;
                // A left release sets OWNED, and a right release sets NONE.
                if (Input.GetMouseButtonUp(0))
                    ownershipState = LandPatch.OwnershipState.OWNED;
                // Coordinates are truncated and the bounds inclusive: a press at x 2.7, z 5.2 and
                // a release at x 0.4, z 3.9 cover x 0 to 2 and z 3 to 5, nine patches.
                int minX = (int) Mathf.Min(downPoint.x, upPoint.x);
                int maxX = (int) Mathf.Max(downPoint.x, upPoint.x);
                int minZ = (int) Mathf.Min(downPoint.z, upPoint.z);
                int maxZ = (int) Mathf.Max(downPoint.z, upPoint.z);
                for (int x = minX; x <= maxX; ++x)
                {
                    for (int z = minZ; z <= maxZ; ++z)
                    {
                        LandPatch terrain = this.gameController.park.getTerrain(x, z);
                        // Cells for which getTerrain returns null are skipped.
                        if (terrain != null)
                            terrain.Ownership = ownershipState;
                    }
                }
            }
        }
    }

    public override string getName()
    {
        return "Land Ownership";
    }
}
