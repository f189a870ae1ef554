/*
 * Window for choosing a savegame to load. The Load button and a double-click in the picker both go
 * through loadSavegame, which raises OnLoad with the chosen entry and then closes the window.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Parkitect.UI;
using Random = UnityEngine.Random;

namespace Parkitect.UI
{
	public class LoadGameWindow : UIWindow
	{
		public delegate void OnLoadHandler(SavegameEntry selectedSavegameEntry);

		public event OnLoadHandler OnLoad;

		[SerializeField] public SavegamePicker savegamePicker;

		protected override void Start()
		{
			base.Start();

			this.savegamePicker.OnDoubleClicked += loadSavegame;
		}

		public void onLoadClicked()
		{
			this.loadSavegame(this.savegamePicker.getSelectedSavegameEntry());
		}

		private void loadSavegame(SavegameEntry savegameEntry)
		{
			// With nothing selected, no event is raised and the window stays open.
			if (savegameEntry != null)
			{
				if (this.OnLoad != null)
					this.OnLoad(savegameEntry);
				
				onClose();
			}
		}

		public void onClose()
		{
			windowFrame.close();
		}
	}
}
