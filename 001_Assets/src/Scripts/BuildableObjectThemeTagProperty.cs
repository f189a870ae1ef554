/*
 * Marker attribute that BuildableObject puts on its themeTag string.
 */
using UnityEngine;

public class BuildableObjectThemeTagProperty : PropertyAttribute
{

    public BuildableObjectThemeTagProperty()
    {

    }

}
