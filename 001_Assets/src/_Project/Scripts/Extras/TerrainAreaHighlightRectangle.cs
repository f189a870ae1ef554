/*
 * Keeps a rectangle of land patches highlighted as its corners change, using the add and remove
 * methods inherited from TerrainAreaHighlight. The first setRectangle call after a clear adds
 * every patch in the rectangle. Later calls compare the new corners with the saved ones and add or
 * remove only the strips along each edge that changed. The cleared flag and the saved corners
 * decide which of these two paths runs, so clear must be called whenever the highlight is emptied.
 */
using UnityEngine;

public class TerrainAreaHighlightRectangle : TerrainAreaHighlight
{

    /// <summary>
    /// These corners hold the last sorted rectangle as inclusive bounds; they stay -1 until the
    /// first setRectangle and are only compared while cleared is false.
    /// </summary>
    int startX = -1;
    int startZ = -1;
    int endX = -1;
    int endZ = -1;
    bool cleared = true;

    void Awake()
    {
        chunkSize = 5;
    }

    public override void clear()
    {
        base.clear();
        // The base clear emptied the highlight, so the next setRectangle must rebuild in full
        // rather than compare against the old corners.
        cleared = true;
    }

    public void setRectangle(int newStartX, int newStartZ, int newEndX, int newEndZ)
    {
        //skip request if same as before
        if (!cleared && newStartX == startX && newStartZ == startZ && newEndX == endX && newEndZ == endZ) return;

        //start at lowest values
        if (newStartX > newEndX)
        {
            // Swapping makes start at most end so the loops run; corners given as x 5 to 2 become
            // 2 to 5.
            int temp = newStartX;
            newStartX = newEndX;
            newEndX = temp;
        }
        if (newStartZ > newEndZ)
        {
            int temp = newStartZ;
            newStartZ = newEndZ;
            newEndZ = temp;
        }

        //if showing first square then generate chunk instead of recalculating every land patch
        if (cleared)
        {
            for (int x = newStartX; x <= newEndX; x++)
            {
                for (int z = newStartZ; z <= newEndZ; z++)
                {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);
                    addLandPatch(landPatch);
                }
            }
            cleared = false;
        }
        //recalculate largest rectangle using top,left,bottom and right lines from both old and new settings
        else
        {
            //left
            bool increase = (newStartX < startX);
            // The left strip covers the columns between the old and new startX. Old 3 and new 1
            // adds x=1,2 over the new Z range; new 5 removes x=3,4 over the old Z range.
            for (int x = Mathf.Min(startX, newStartX); x < Mathf.Max(startX, newStartX); x++)
            {
                for (int z = (increase ? newStartZ : startZ); z <= (increase ? newEndZ : endZ); z++)
                {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);
                    if (landPatch == null) continue;
                    if (increase) addLandPatch(landPatch);
                    else removeLandPatch(landPatch);
                }
            }
            //right
            increase = (newEndX > endX);
            // The +1 skips the column both rectangles share, because endX is inclusive: old 6 and
            // new 8 adds x=7,8.
            for (int x = Mathf.Min(endX, newEndX) + 1; x <= Mathf.Max(endX, newEndX); x++)
            {
                for (int z = (increase ? newStartZ : startZ); z <= (increase ? newEndZ : endZ); z++)
                {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);
                    if (landPatch == null) continue;
                    if (increase) addLandPatch(landPatch);
                    else removeLandPatch(landPatch);
                }
            }
            //bottom
            increase = (newStartZ < startZ);
            // The bottom and top strips work the same way on rows, spanning the full X range of
            // whichever rectangle is larger.
            for (int z = Mathf.Min(startZ, newStartZ); z < Mathf.Max(startZ, newStartZ); z++)
            {
                for (int x = (increase ? newStartX : startX); x <= (increase ? newEndX : endX); x++)
                {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);
                    if (landPatch == null) continue;
                    if (increase) addLandPatch(landPatch);
                    else removeLandPatch(landPatch);
                }
            }
            //top
            increase = (newEndZ > endZ);
            for (int z = Mathf.Min(endZ, newEndZ) + 1; z <= Mathf.Max(endZ, newEndZ); z++)
            {
                for (int x = (increase ? newStartX : startX); x <= (increase ? newEndX : endX); x++)
                {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);
                    if (landPatch == null) continue;
                    if (increase) addLandPatch(landPatch);
                    else removeLandPatch(landPatch);
                }
            }
        }

        //save settings
        startX = newStartX;
        // The corners are saved on both paths so the next call compares against this rectangle.
        startZ = newStartZ;
        endX = newEndX;
        endZ = newEndZ;
        return;
    }

}
