/*
 * The button shows only for user-created content. Clicking it opens a confirmation bubble anchored
 * at the button; confirming deletes the file, removes its path from the matching registry and
 * raises OnDeleted.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	/// <summary>
	/// Deletes a savegame, scenario or blueprint file of the player's after asking; built-in content can't be deleted.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class DeleteGameContentButton : MonoBehaviour
	{
		public delegate void OnDeletedHandler();
		public event OnDeletedHandler OnDeleted;

		private AbstractGameContent gameContent;

		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(onClick);
		}

		public void setGameContent(AbstractGameContent gameContent)
		{
			this.gameContent = gameContent;
			this.gameObject.SetActive(gameContent.contentSource == AbstractGameContent.ContentSource.USER_CREATED);
		}

		private void onClick()
		{
			ConfirmationBubble.launch(GetComponent<RectTransform>(), delete);
		}

		private void delete()
		{
			try
			{
				File.Delete(gameContent.path);
			}
			catch (Exception e)
			{
				ErrorWindow.launch(I18N.GetString("Couldn't delete {0}: {1}", gameContent.path, e.Message));
				// A failed delete leaves the registries untouched and does not raise OnDeleted.
				return;
			}

			if (gameContent is BlueprintFile)
			{
				BlueprintManager.Instance.unregisterFile(gameContent.path);
			}
			else
			{
				// Any content that isn't a blueprint is unregistered from both the savegame and
				// the scenario lists, as nothing here tells the two apart.
				SavegameManager.Savegames.unregisterFile(gameContent.path);
				SavegameManager.Scenarios.unregisterFile(gameContent.path);
			}

			if (OnDeleted != null)
			{
				OnDeleted();
			}
		}
	}
}
