using UnityEngine;

///<summary>
///Base for the non-saved helper objects spawned into the world (effects and the like).
///</summary>
public abstract class Entity : MonoBehaviour {
}
