using UnityEngine;

[SerializedPosition]
[SerializedRotation]
public class Structure : BuildableObject
{
    public Structure( )
    {
    }
}
