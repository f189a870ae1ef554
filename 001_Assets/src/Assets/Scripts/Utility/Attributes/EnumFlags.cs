using UnityEngine;

// Draws an enum field as a set of flags that can be combined.
public class EnumFlagsAttribute : PropertyAttribute {
}
