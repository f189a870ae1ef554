/*
 * Inspector-set options that UIWindowFrame reads when it hosts content: sizing rules and limits,
 * which axes UIWindowResizer may change, whether the pin button shows, the title key, and a mask
 * whose shared bits make opening one window close another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI 
{
	public class UIWindowSettings : MonoBehaviour, IExtractString
	{
		[HideInInspector]
		public int mask;

		[Flags]
		public enum Resizeability
		{
			Horizontal = 1,
			Vertical = 2
		}

		public bool modal = false;
		public bool contentDeterminesWindowSize = false;
		public bool hasMaxWidth = false;
		[OnlyVisibleIfAttribute("hasMaxWidth",true)]
		public float maxWidth = 0;
		public bool hasMaxHeight = false;
		[OnlyVisibleIfAttribute("hasMaxHeight",true)]
		public float maxHeight = 0;

		[EnumFlags]
		public Resizeability resizeability = Resizeability.Horizontal | Resizeability.Vertical;
		public bool pinnable = true;

		public const int MASK_BUILDER = 1;
		public const int MASK_FINANCES = 2;
		public const int MASK_LOADGAME = 4;

		/// <summary>
		/// Labels in the same order as the MASK_ bits 1, 2 and 4.
		/// </summary>
		public static string[] maskNames = new string[] {
			"Builder",
			"Finances",
			"Load Game"
		};

		public string title;

		public string uniqueTagString;
		[NonSerialized]
		public object uniqueTag;

		public IEnumerable<string> extractString()
		{
			yield return this.title;
		}
	}
}
