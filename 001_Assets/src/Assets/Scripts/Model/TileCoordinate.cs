using ProtoBuf;

// The x/z position of one terrain tile, as a zone stores its tiles in a savegame.
[ProtoContract]
public class TileCoordinate
{
    [ProtoMember(1)]
    public int x;
    [ProtoMember(2)]
    public int z;
}
