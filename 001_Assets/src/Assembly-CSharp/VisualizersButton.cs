/*
 * Spawns the windowGO prefab as a new UI window on click.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class VisualizersButton : MonoBehaviour
	{
		public UIWindow windowGO;

		public void onClick()
		{
			UIWindowsController.Instance.spawnWindowFromPrefab(windowGO);
		}
	}
}
