using UnityEngine;

/// <summary>
/// A look an employee can be hired in: the body parts to build them from and the default custom colors.
/// </summary>
[CreateAssetMenu]
public class EmployeeCostume : ReferenceableScriptableObject
{
    public string costumeName;
    public BodyPartsContainer bodyPartsContainer;
    public Color[] customColors = new Color[0];
}
