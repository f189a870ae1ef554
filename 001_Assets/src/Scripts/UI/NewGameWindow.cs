/*
 * Window for choosing a scenario to start. The Start button and a double-click in the picker both
 * go through startScenario. It raises OnStart with the entry and the sandbox toggle's state, then
 * closes the window.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Parkitect.UI;
using Random = UnityEngine.Random;

namespace Parkitect.UI
{
	public class NewGameWindow : UIWindow
	{
		public delegate void OnLoadHandler(SavegameEntry selectedSavegameEntry, bool sandbox);

		public event OnLoadHandler OnStart;

		[SerializeField] public SavegamePicker savegamePicker;
		public Toggle sandboxToggle;

		protected override void Start()
		{
			base.Start();

			this.savegamePicker.OnDoubleClicked += startScenario;
		}

		public void onStartClicked()
		{
			this.startScenario(this.savegamePicker.getSelectedSavegameEntry());
		}

		private void startScenario(SavegameEntry scenarioEntry)
		{
			if (scenarioEntry != null)
			{
				if (this.OnStart != null)
					this.OnStart(scenarioEntry, this.sandboxToggle.isOn);
				
				onClose();
			}
		}

		public void onClose()
		{
			windowFrame.close();
		}
	}
}
