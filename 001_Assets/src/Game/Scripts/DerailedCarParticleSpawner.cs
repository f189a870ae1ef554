/*
 * Spawns a small particle effect at each contact point every time this object starts a collision.
 */
using UnityEngine;

public class DerailedCarParticleSpawner : MonoBehaviour
{
	private void OnCollisionEnter(Collision collision)
	{
		ContactPoint[] contacts = collision.contacts;
		foreach (ContactPoint contactPoint in contacts)
		{
			Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO, contactPoint.point, Quaternion.identity);
		}
	}
}
