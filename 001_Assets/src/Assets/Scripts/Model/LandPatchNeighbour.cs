/// <summary>
/// Pairs an adjacent land patch with the side number it lies on.
/// </summary>
public class LandPatchNeighbour {
    public LandPatch landPatch;
    public int side;

}
