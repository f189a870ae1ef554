/*
 * One node in a tree of category tags: a toggle with a label, plus an expand toggle and arrow that
 * appear once the node gets child entries. Expanding or collapsing shows or hides the node's
 * direct children. The node's path is removed from or added to the shared collapsed-entries list,
 * so the state can be restored when the tree is rebuilt. Holding left Alt applies the same state
 * recursively.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CategoryTagEntry : UnityEngine.MonoBehaviour
	{
		public Text nameText;
		public Toggle toggle;
		public Toggle expandToggle;
		public Image expandArrow;
		[SerializeField]
		private RectTransform subEntriesContent;
		public RectTransform rectTransform { get; private set; }
		public string entryPath { get; set; }
		public List<string> collapsedEntries { get; set; }
		/// <summary>
		/// The node starts expanded; addSubEntry overwrites this from the collapsed list.
		/// </summary>
		private bool isExpanded = true;

		void Awake()
		{
			 rectTransform = GetComponent<RectTransform>();
			expandToggle.gameObject.SetActive(false);
		}

		public void addSubEntry(CategoryTagEntry categoryTagEntry)
		{
			// Every added child reads the collapse state again. A null list means the node is
			// always expanded.
			bool expand = collapsedEntries == null || !collapsedEntries.Contains(entryPath);
			expandToggle.gameObject.SetActive(true);
			expandToggle.isOn = expand;
			isExpanded = expand;
			categoryTagEntry.gameObject.SetActive(expand);
			categoryTagEntry.rectTransform.SetParent(rectTransform, false);
		}

		public void toggleExpand(bool toggle)
		{
			// This guard keeps repeated or recursive calls from changing the state twice or adding
			// the path to the list twice.
			if (isExpanded == toggle)
				return;

			if (collapsedEntries != null)
			{
				if (toggle)
					collapsedEntries.Remove(entryPath);
				else if (!collapsedEntries.Contains(entryPath))
					collapsedEntries.Add(entryPath);
			}

			isExpanded = toggle;

			// Expanding or collapsing a node also turns on the node's own toggle.
			this.toggle.isOn = true;

			var euler = expandArrow.rectTransform.localEulerAngles;
			// The arrow is rotated by 0 degrees when expanded and by 90 degrees when collapsed.
			euler.z = isExpanded ? 0 : 90;
			expandArrow.rectTransform.localEulerAngles = euler;

			// Inactive children are included so that collapsed nodes are found. The parent check
			// keeps only direct children; deeper nodes follow their own parent's state.
			var childEntries = GetComponentsInChildren<CategoryTagEntry>(true);

			for (int i = 0; i < childEntries.Length; i++)
			{
				if (childEntries[i] == this || childEntries[i].transform.parent != transform)
					continue;

				childEntries[i].gameObject.SetActive(toggle);

				// With left Alt held down, each direct child gets the same state, and so on down
				// the tree.
				if (Input.GetKey(KeyCode.LeftAlt))
					childEntries[i].toggleExpand(toggle);
			}
		}
	}
}
