/*
 * Marker attribute that BuildableObject puts on its categoryTag string.
 */
using UnityEngine;

public class BuildableObjectCategoryTagProperty : PropertyAttribute
{
    public BuildableObjectCategoryTagProperty()
    {
    }
}
