/*
 * Holds the end bone that MonorailCar places at the previous car's back joint.
 */
using UnityEngine;

public class MonorailAccordion : MonoBehaviour
{
	public Transform endBone;
}
