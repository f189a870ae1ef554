/*
 * Records that a person took a rest, at an optional position, with a localized description.
 */
using UnityEngine;

public class RestedExperience : Experience
{
    public RestedExperience() : base()
    {
    }
    
    public RestedExperience(Vector3 position) : base(position)
    {
    }
    
    public override string getDescription()
    {
        return I18N.GetString("Took a rest");
    }
}
