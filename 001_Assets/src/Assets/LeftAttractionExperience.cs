/*
 * Experience of leaving an attraction, stored as a station reference. The description falls back
 * to "?" when there is no station or attraction.
 */
using UnityEngine;

public class LeftAttractionExperience : Experience
{
    [SerializedReference] public StationController stationController;

    public LeftAttractionExperience() : base()
    {
    }

    public LeftAttractionExperience(Vector3 position, StationController stationController) : base(position)
    {
        this.stationController = stationController;
    }

    public override bool isEqualTo(Experience other)
    {
        // base.isEqualTo has already checked the type, so the cast holds; a match needs the very
        // same station.
        return base.isEqualTo(other) && ((LeftAttractionExperience)other).stationController == stationController;
    }

    public override string getDescription()
    {
        return I18N.GetString("Left {0}", stationController != null && stationController.getAttraction() != null ? stationController.getAttraction().getCustomizedName() : "?");
    }
}
