/*
 * Unity property attribute with no data, applied to Deco's researchPackage field.
 */
using UnityEngine;

public class DecoResearchCategoryProperty : PropertyAttribute
{
    public DecoResearchCategoryProperty( )
    {
    }
}
