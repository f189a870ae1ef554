/*
 * Records that a person left the park, at an optional position, with a localized description.
 */
using UnityEngine;

public class LeftParkExperience : Experience
{
    public LeftParkExperience() : base()
    {
    }
    
    public LeftParkExperience(Vector3 position) : base(position)
    {
    }

    public override string getDescription()
    {
        return I18N.GetString("Left the park");
    }
}
