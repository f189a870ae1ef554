/*
 * A serialized rounds count for an attraction, starting at its default. Unlike the duration
 * setting, assignments go straight to the field and notify no one.
 */
using Parkitect.UI;
using UnityEngine;

public class AttractionSettingRounds : AttractionSetting
{
	[Serialized]
	public int rounds;

	private string labelText;

	public int defaultRounds { get; private set; }

	public AttractionSettingRounds(int defaultRounds)
		: this(defaultRounds, I18N.GetString("Rounds"))
	{
	}

	public AttractionSettingRounds(int defaultRounds, string labelText)
	{
		this.defaultRounds = defaultRounds;
		rounds = defaultRounds;
		this.labelText = labelText;
	}

	/// <summary>
	/// Creates the rounds UI from the shared prefab, binds it to this setting and labels it.
	/// </summary>
	public override RectTransform instantiateUI()
	{
		AttractionSettingRoundsUI attractionSettingRoundsUI = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingRoundsUIGO);
		attractionSettingRoundsUI.setAttractionSettingRounds(this);
		attractionSettingRoundsUI.setLabelText(labelText);
		return attractionSettingRoundsUI.GetComponent<RectTransform>();
	}
}
