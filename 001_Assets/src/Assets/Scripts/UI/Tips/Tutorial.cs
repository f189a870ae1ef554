/*
 * Shows tutorial hints, one entry object per message identifier, created under the windows canvas
 * when shown and destroyed when hidden. The entries dictionary and the visibleIdentifiers list
 * change together: the list holds display order, oldest first, and arrange stacks the entries from
 * it after each change. The message text is built when an entry is created, so key names show the
 * bindings at that moment.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

// Hints on how to use the tool at hand ("Press R to rotate the object."), stacked above each other while the tool
// needs them, unless the player switched the tutorial off.
public class Tutorial : MonoBehaviour
{
	private const float spacing = 5f;

	private static Tutorial __instance;

	public static Tutorial Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = new GameObject("Tutorial").AddComponent<Tutorial>();
			}
			return __instance;
		}
	}

	private readonly List<string> visibleIdentifiers = new List<string>();
	private readonly Dictionary<string, TutorialEntry> entries = new Dictionary<string, TutorialEntry>();

	public void setVisible(string messageIdentifier, bool visible)
	{
		TutorialEntry entry;
		// A destroyed entry compares equal to null under Unity's object rules, so it counts as not
		// visible and is created again.
		bool isVisible = entries.TryGetValue(messageIdentifier, out entry) && entry != null;
		// With the tutorial switched off, requests to show are ignored, but hiding still works.
		if (visible && !isVisible && Settings.Instance.tutorialEnabled)
		{
			entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.tutorialEntryGO, UIWindowsController.Instance.transform, false);
			entry.setMessage(getMessage(messageIdentifier));
			entries[messageIdentifier] = entry;
			// Remove then Add puts an identifier that is shown again in the last place, the newest
			// slot in the stack.
			visibleIdentifiers.Remove(messageIdentifier);
			visibleIdentifiers.Add(messageIdentifier);
		}
		else if (!visible && entries.ContainsKey(messageIdentifier))
		{
			if (isVisible)
			{
				Destroy(entry.gameObject);
			}
			entries.Remove(messageIdentifier);
			visibleIdentifiers.Remove(messageIdentifier);
		}
		else
		{
			// Nothing changed, so the layout stays as it is.
			return;
		}
		arrange();
	}

	public void hideAll()
	{
		foreach (TutorialEntry entry in entries.Values)
		{
			if (entry != null)
			{
				Destroy(entry.gameObject);
			}
		}
		// No arrange call is needed here because nothing is left to lay out.
		entries.Clear();
		visibleIdentifiers.Clear();
	}

	// the oldest hint at the bottom
	private void arrange()
	{
		float y = 0;
		foreach (string identifier in visibleIdentifiers)
		{
			TutorialEntry entry = entries[identifier];
			if (entry == null)
			{
				// Entries destroyed elsewhere are skipped and leave no gap.
				continue;
			}
			RectTransform rectTransform = entry.rectTransform;
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
			// Example: entries 30 and 40 high with 5 spacing land at y = 0 and 35, and a third one
			// lands at 80.
			y += rectTransform.rect.height + spacing;
		}
	}

	private static string getMessage(string messageIdentifier)
	{
		switch (messageIdentifier)
		{
			case "ObjectSelection":
				return I18N.GetString("Click and drag to select multiple objects.");
			case "ObjectChangeRotation":
				return I18N.GetString("Press {0} to rotate the object.", getKeyName("BuildingRotateObject"));
			case "ObjectChangeHeight":
				return I18N.GetString("Hold {0} and move the mouse up or down to change the height.", getKeyName("BuildingChangeHeight"));
			case "ObjectChangeGrid":
				return I18N.GetString("Hold {0} to snap the object to the grid.", getKeyName("BuildingSnapToGrid"));
			default:
				// Any other identifier is used as its own translation key.
				return I18N.GetString(messageIdentifier);
		}
	}

	private static string getKeyName(string keyIdentifier)
	{
		// Gives the name of the KeyCode from the player's binding or its default, which is
		// KeyCode.None for an unknown identifier.
		return Settings.Instance.getKeyMapping(keyIdentifier).ToString();
	}
}
