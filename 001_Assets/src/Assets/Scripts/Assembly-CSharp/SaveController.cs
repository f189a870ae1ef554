/*
 * Handles the quicksave hotkey and a repeating autosave for the current park or scenario. Awake
 * registers the hotkey and the listener for settings changes. Start copies the interval from
 * Settings, and every later interval change restarts the autosave coroutine. The running flag
 * prevents double starts; an interval of zero or less sets the flag but starts no coroutine.
 */
using System.Collections;
using UnityEngine;

public class SaveController : MonoBehaviour
{
	public static SaveController Instance;

	private bool running;

	private int __autosaveInterval;

	private Hotkey quicksaveHotkey;

	public int AutosaveInterval
	{
		get
		{
			return __autosaveInterval;
		}
		set
		{
			__autosaveInterval = value;
			// Setting the interval restarts the timer, so a new value takes effect at once and the
			// wait starts over.
			resetAutoSave();
		}
	}

	public void Awake()
	{
		if (Instance != null)
		{
			Debug.LogError("There already is an existing SaveController instance!");
		}
		KeyMapping keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping("Quicksave");
		if (keyMapping != null)
		{
			quicksaveHotkey = new Hotkey(keyMapping);
			quicksaveHotkey.onKeyDown = delegate
			{
				// Quicksave overwrites the path of the currently loaded savegame.
				GameController.Instance.saveGame(GameController.Instance.loadedSavegamePath, true);
			};
			HotkeyManager.Instance.registerHotkey(quicksaveHotkey);
		}
		Instance = this;
		InternalEventManager.Instance.OnAutoSaveIntervalChanged += onAutoSaveIntervalChanged;
	}

	public void Start()
	{
		AutosaveInterval = Settings.Instance.autosaveInterval;
		startAutoSave();
	}

	public void OnDestroy()
	{
		// Both cleanup steps are skipped while the game is quitting.
		if (!GameController.Instance.isQuittingGame)
		{
			HotkeyManager.Instance.unregisterHotkey(quicksaveHotkey);
			InternalEventManager.Instance.OnAutoSaveIntervalChanged -= onAutoSaveIntervalChanged;
		}
	}

	private void onAutoSaveIntervalChanged()
	{
		AutosaveInterval = Settings.Instance.autosaveInterval;
	}

	private IEnumerator autosave()
	{
		while (true)
		{
			// Uses real time, so the interval is not affected by Time.timeScale.
			yield return new WaitForSecondsRealtime(AutosaveInterval);
			if (GameController.Instance.isInScenarioEditor)
			{
				GameController.Instance.saveGame(GameController.savegamesPath + "autosave.scenario", false);
			}
			else
			{
				GameController.Instance.saveGame(GameController.savegamesPath + "autosave.park", false);
			}
		}
	}

	private void resetAutoSave()
	{
		stopAutoSave();
		startAutoSave();
	}

	public void startAutoSave()
	{
		if (!running)
		{
			running = true;
			if (__autosaveInterval > 0)
			{
				// Started by name so that stopAutoSave can stop it by the same name.
				base.StartCoroutine("autosave");
			}
		}
	}

	public void stopAutoSave()
	{
		if (running)
		{
			running = false;
			base.StopCoroutine("autosave");
		}
	}
}
