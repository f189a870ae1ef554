using UnityEngine;

public abstract class Person : SerializedMonoBehaviour, IPathfindingAgent, IAttractionRider
{
}
