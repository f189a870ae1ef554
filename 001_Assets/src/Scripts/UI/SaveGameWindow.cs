/*
 * Save dialog. It chooses scenarios in the scenario editor and savegames otherwise, and it keeps
 * the loaded file's extension if that manager accepts it. The file name is prefilled from the
 * loaded savegame or from the park name. onSave asks before overwriting any existing file other
 * than the one loaded, and doSave writes the file and closes the window.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	using Path = System.IO.Path;
	public class SaveGameWindow : UIWindow
	{
		[SerializeField] private SavegamePicker savegamePicker;
		[SerializeField] private InputField filenameInput;
		[SerializeField] private Text fileExtensionText;
		[SerializeField] private Button saveButton;

		private string usedFileExtension;

		protected override void Awake()
		{
			base.Awake();

			this.savegamePicker.OnSelectionChanged += onSelectedSavegameEntry;

			SavegameManager savegameManager = GameController.Instance.isInScenarioEditor ? SavegameManager.Scenarios : SavegameManager.Savegames;

			// With no savegame loaded, GetExtension returns null. Any extension missing from
			// acceptedExtensions falls back to the manager's default.
			this.usedFileExtension = Path.GetExtension(GameController.Instance.loadedSavegamePath);
			if (!savegameManager.acceptedExtensions.Contains(this.usedFileExtension))
				this.usedFileExtension = savegameManager.fileExtension;
			
			savegamePicker.setSavegameManager(savegameManager);
			this.fileExtensionText.text = this.usedFileExtension;
		}

		protected override void Start()
		{
			base.Start();

			if (GameController.Instance.loadedSavegamePath != null)
			{
				// Selecting the loaded file raises OnSelectionChanged, which copies its name into
				// the input.
				savegamePicker.setSelectedSavegameEntry(GameController.Instance.loadedSavegamePath);
			}
			else
			{
				filenameInput.text = GameController.Instance.park.parkName;
			}

			// A double-click selects the entry and saves at once, still asking before an
			// overwrite.
			this.savegamePicker.OnDoubleClicked += (savegameEntry) =>
			                                       {
				                                       this.onSelectedSavegameEntry(savegameEntry);
				                                       this.onSave();
			                                       };
		}

		private void onSelectedSavegameEntry(SavegameEntry savegameEntry)
		{
			if (savegameEntry == null)
				return;

			this.filenameInput.text = Path.GetFileNameWithoutExtension(savegameEntry.savegameFile.path);
		}

		public void onSave()
		{
			string filePath = this.getFilePath();
			if (filePath.Length <= 0)
				return;

			// Both paths are expanded with GetFullPath so relative and absolute forms compare
			// equal. Saving over the file that is loaded skips the question.
			if (string.IsNullOrEmpty(GameController.Instance.loadedSavegamePath) || !Path.GetFullPath(filePath).Equals(Path.GetFullPath(GameController.Instance.loadedSavegamePath)))
			{
				if (File.Exists(filePath))
				{
					UI.ConfirmationWindow.launch(I18N.GetString("The file \"{0}\" already exists.\nAre you sure that you want to replace it?", filePath), this.doSave);
					return;
				}
			}

			this.doSave();
		}

		public void onFileNameChanged()
		{
			// An empty file name disables the button.
			this.saveButton.interactable = !string.IsNullOrEmpty(this.filenameInput.text);
		}

		private void doSave()
		{
			// The path is read again here, so if the overwrite question was shown, the name in the
			// input when it is confirmed is the one saved.
			GameController.Instance.saveGame(this.getFilePath(), true);
			this.onClose();
		}

		private string getFilePath()
		{
			// Example: name "Park1" with ".scenario" gives scenariosPath + "Park1.scenario"; any
			// other extension goes under savegamesPath.
			return usedFileExtension == ".scenario" ? GameController.scenariosPath + filenameInput.text + this.usedFileExtension : GameController.savegamesPath + filenameInput.text + this.usedFileExtension;
		}

		public void onClose()
		{
			windowFrame.close();
		}
	}
}
