/// <summary>
/// Transport system block whose override spawns no tile, while supports and connections still
/// apply.
/// </summary>
[System.Serializable]
public class TransportSystemConnector : TransportSystem
{
    protected override void spawnCorrectTile()
    {
    }
}
