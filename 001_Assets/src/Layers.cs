// Physics raycast masks of the Unity layers the terrain tools aim at.
public enum Layers
{
    Water = 1 << 4,
    Terrain = 1 << 12
}
