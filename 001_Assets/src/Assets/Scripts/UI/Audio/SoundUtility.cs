/*
 * Empty component class with no fields or behaviour.
 */
using UnityEngine;

public class SoundUtility : MonoBehaviour
{
}
