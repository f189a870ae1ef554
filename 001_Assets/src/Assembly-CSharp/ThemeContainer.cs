/*
 * Asset that pairs a theme tag with its display name and sprite.
 */
using UnityEngine;

public class ThemeContainer : ScriptableObject
{
	public string themeTag;
	public string displayName;
	public Sprite sprite;
}
