/*
 * Keeps one lazily created, persistent component that polls the registered hotkeys every frame and
 * calls each one's onKeyDown when its mapped key goes down. A hotkey fires only between
 * registerHotkey and unregisterHotkey, and nothing fires while a text input field has focus.
 */
using System.Collections.Generic;
using UnityEngine;

// A key binding (see InputManager) that calls onKeyDown while it is registered with the HotkeyManager.
public class Hotkey
{
	public delegate void OnKeyDownHandler();
	public OnKeyDownHandler onKeyDown;

	public readonly KeyMapping keyMapping;

	public Hotkey(KeyMapping keyMapping)
	{
		this.keyMapping = keyMapping;
	}
}

public class HotkeyManager : MonoBehaviour
{
	private static HotkeyManager __instance;

	public static HotkeyManager Instance
	{
		get
		{
			setup();
			return __instance;
		}
	}

	private readonly List<Hotkey> hotkeys = new List<Hotkey>();

	public static void setup()
	{
		// Created on the first access to Instance or setup; DontDestroyOnLoad keeps the same
		// object across scene loads, so registrations survive them.
		if (__instance == null)
		{
			GameObject go = new GameObject("HotkeyManager");
			DontDestroyOnLoad(go);
			__instance = go.AddComponent<HotkeyManager>();
		}
	}

	public void registerHotkey(Hotkey hotkey)
	{
		// A Hotkey that is already registered is not added twice, so it fires at most once per
		// frame.
		if (hotkey != null && !hotkeys.Contains(hotkey))
		{
			hotkeys.Add(hotkey);
		}
	}

	public void unregisterHotkey(Hotkey hotkey)
	{
		hotkeys.Remove(hotkey);
	}

	private void Update()
	{
		if (UIUtility.isInputFieldFocused())
		{
			return;
		}

		// handlers may (un)register hotkeys, e.g. by toggling menus
		foreach (Hotkey hotkey in hotkeys.ToArray())
		{
			if (hotkey.onKeyDown != null && InputManager.getKeyDown(hotkey.keyMapping.keyIdentifier))
			{
				hotkey.onKeyDown();
			}
		}
	}
}
