using UnityEngine;

namespace Parkitect.UI
{
	// The vertical line from an object being raised or lowered to the height it came from.
	[RequireComponent(typeof(LineRenderer))]
	public class HeightLineDrawer : MonoBehaviour
	{
		private LineRenderer lineRenderer;

		private void Awake()
		{
			this.lineRenderer = base.GetComponent<LineRenderer>();
			this.lineRenderer.useWorldSpace = true;
			this.lineRenderer.positionCount = 2;
			this.setPoints(Vector3.zero, Vector3.zero);
		}

		public void setPoints(Vector3 from, Vector3 to)
		{
			this.lineRenderer.SetPosition(0, from);
			this.lineRenderer.SetPosition(1, to);
		}
	}
}
