/*
 * Experience of entering an attraction, stored as a reference to its station. The description
 * shows the attraction's customized name, or "?" when the station or attraction is missing.
 */
using UnityEngine;

public class EnteredAttractionExperience : Experience
{
    [SerializedReference] public StationController stationController;

    public EnteredAttractionExperience() : base()
    {
    }

    public EnteredAttractionExperience(Vector3 position, StationController stationController) : base(position)
    {
        this.stationController = stationController;
    }

    public override bool isEqualTo(Experience other)
    {
        // The cast holds because base.isEqualTo already required the same type; two entries match
        // only for the same station.
        return base.isEqualTo(other) && ((EnteredAttractionExperience)other).stationController == stationController;
    }

    public override string getDescription()
    {
        return I18N.GetString("Entered {0}", stationController != null && stationController.getAttraction() != null ? stationController.getAttraction().getCustomizedName() : "?");
    }
}
