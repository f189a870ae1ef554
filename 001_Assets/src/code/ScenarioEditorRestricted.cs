/*
 * Waits two frames after Start, then leaves its GameObject active only when GameController reports
 * that the game is in the scenario editor.
 */
namespace Parkitect.UI
{
	using System.Collections;
	using UnityEngine;

	public class ScenarioEditorRestricted : MonoBehaviour
	{
		public void Start()
		{
			this.StartCoroutine(this.updateVisibility());
		}

		private IEnumerator updateVisibility()
		{
			yield return null;
			yield return null;

			this.gameObject.SetActive(GameController.Instance.isInScenarioEditor);
		}
	}
}
