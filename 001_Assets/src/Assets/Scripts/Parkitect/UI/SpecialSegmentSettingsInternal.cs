/// <summary>
/// Holds a segment prefab together with a float curve angle; unlike the two button classes, it is
/// not marked Serializable.
/// </summary>
public class SpecialSegmentSettingsInternal
{
    public Prefabs segmentPrefab;
    public float curveAngle;
}
