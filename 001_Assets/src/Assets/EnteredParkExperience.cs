/*
 * Records that a person entered the park, at an optional position, with a localized description.
 */
using UnityEngine;

public class EnteredParkExperience : Experience
{
    public EnteredParkExperience() : base()
    {
    }
    
    public EnteredParkExperience(Vector3 position) : base(position)
    {
    }

    public override string getDescription()
    {
        return I18N.GetString("Entered the park");
    }
}
