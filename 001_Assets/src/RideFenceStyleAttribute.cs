/*
 * Parameterless Unity property attribute that tags fields and carries no data.
 */
using UnityEngine;

public class RideFenceStyleAttribute : PropertyAttribute
{
    public RideFenceStyleAttribute()
    {
    }
}
