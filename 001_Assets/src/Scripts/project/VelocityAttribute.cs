/*
 * VelocityAttribute is a PropertyAttribute that carries an optional tooltip string, which is empty
 * by default.
 */
using UnityEngine;

public class VelocityAttribute : PropertyAttribute
{
    public readonly string tooltip;

    public VelocityAttribute(string tooltip = "")
    {
        this.tooltip = tooltip;
    }
}
