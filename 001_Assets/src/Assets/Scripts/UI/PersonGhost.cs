/*
 * Short-lived ghost that rises one unit over half a second with a Hermite ease, faces away from
 * the camera, sways, and destroys itself when the rise finishes.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class PersonGhost : MonoBehaviour
	{
		private Vector3 startPos;

		private float t;

		private void Start ()
		{
			transform.parent = GameController.Instance.park.unclassifiedParent.transform;
			// The start point is taken after reparenting. Assigning transform.parent keeps the
			// world position.
			startPos = transform.position;

			updatePosition();
		}

		private void Update()
		{
			updatePosition();

			t = Mathf.Clamp01(t + Time.deltaTime * 2);
			
			Vector3 p = transform.position;
			
			p.y = startPos.y + Mathfx.Hermite(0, 1, t);
			// The x and z offsets use the same one-second sine, so the sway runs diagonally, up to
			// 0.1 units either way.
			p.x = startPos.x + Mathf.Sin(Time.time * Mathf.PI * 2) * 0.1f;
			p.z = startPos.z + Mathf.Sin(Time.time * Mathf.PI * 2) * 0.1f;

			transform.position = p;

			if (t >= 1)
			{	
				Destroy(gameObject);
			}
		}

		private void updatePosition()
		{
			transform.forward = transform.position - Camera.main.transform.position;
		}
	}
}
