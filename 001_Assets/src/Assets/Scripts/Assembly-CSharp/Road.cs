/*
 * On start, a road piece clears ground decorators from the terrain half a unit behind it, at one
 * point half a unit to each side.
 */
using UnityEngine;

public class Road : MonoBehaviour
{
	private void Start()
	{
		Park park = GameController.Instance.park;
		park.getTerrain(base.transform.position - base.transform.forward * 0.5f + base.transform.right * 0.5f).removeGroundDecorators();
		park.getTerrain(base.transform.position - base.transform.forward * 0.5f - base.transform.right * 0.5f).removeGroundDecorators();
	}
}
