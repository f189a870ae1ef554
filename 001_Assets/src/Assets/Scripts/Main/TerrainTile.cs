// The earlier name of a terrain tile (now LandPatch); only its ownership names are still used.
public static class TerrainTile
{
    public static class OwnershipState
    {
        // land the park neither owns nor can buy
        public const LandPatch.OwnershipState NOT_OWNED = LandPatch.OwnershipState.NONE;
    }
}
