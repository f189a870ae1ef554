/*
 * Combines world-position money popups raised close together into one label. AddLabel queues world
 * labels and shows screen-position labels at once. LateUpdate releases the queue only in a frame
 * where nothing was added. The merged label sums the money, averages the positions and turns SLOW
 * if any queued label is slow.
 */
using System.Collections.Generic;
using UnityEngine;
using Parkitect.UI;

public class MoneyLabelMerger : MonoBehaviour
{
	private static MoneyLabelMerger __instance;
	public static MoneyLabelMerger Instance
	{
		get
		{
			if (__instance == null)
			{
				// The singleton is created lazily from the UI asset prefab on first access.
				__instance = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelMergerGO);
			}
			return __instance;
		}
	}

	public struct MoneyLabel
	{
		public bool useWorldPosition;
		public Vector3 screenOffset;
		public Vector3 worldPosition;
		public Vector3 screenPosition;
		public float money;
		public Speed speed;

		public enum Speed
		{
			SLOW,
			FAST
		}
	}

	private bool toShowLabels;
	private readonly List<MoneyLabel> labels = new List<MoneyLabel>();

	public void AddLabel(MoneyLabel label)
	{
		if (!label.useWorldPosition)
		{   // screen position
			showLabel(label);
			return;
		}

		labels.Add(label);
		toShowLabels = true;
	}

	public void LateUpdate()
	{
		// A frame with no new label flushes the queue. Labels added in consecutive frames keep
		// piling up until that quiet frame.
		if (!toShowLabels)
			show();
		
		toShowLabels = false;
	}

	public void show()
	{
		if (labels.Count == 0)
			return;

		// The merged label starts with zero screenOffset and screenPosition, so offsets on the
		// queued labels are dropped.
		MoneyLabel label = new MoneyLabel
		{
			money = 0,
			worldPosition = Vector3.zero,
			useWorldPosition = true,
			speed = MoneyLabel.Speed.FAST
        };

		for (int i = 0; i < labels.Count; i++)
		{
			// Example: +5 at (0,0,0) and -2 at (2,0,0) merge into +3 shown at (1,0,0).
			label.money += labels[i].money;
			label.worldPosition += labels[i].worldPosition;

			if (labels[i].speed == MoneyLabel.Speed.SLOW)
			{
				label.speed = MoneyLabel.Speed.SLOW;
			}
		}
		label.worldPosition /= labels.Count;

		showLabel(label);

		labels.Clear();
	}

	public void showLabel(MoneyLabel label)
	{
		// In the scenario editor, no label is created at all.
		if (GameController.Instance.isInScenarioEditor)
			return;

		Parkitect.UI.MoneyLabel moneyLabel = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
		moneyLabel.label = label;

		if (label.speed == MoneyLabel.Speed.FAST)
		{
			moneyLabel.floatAwayFast();
		}
		else
		{
			moneyLabel.floatAwaySlow();	
		}
    }
}
