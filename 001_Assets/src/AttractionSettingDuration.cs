/*
 * A serialized duration setting for an attraction. Every assignment to duration calls
 * onDurationChanged, and instantiateUI creates a duration panel bound to this setting with its
 * label.
 */
using Parkitect.UI;
using UnityEngine;

public class AttractionSettingDuration : AttractionSetting
{
	public delegate void onDurationChangedHandler(int newDuration);

	private int __duration;

	private string labelText;

	/// <summary>
	/// Listener for duration changes. It is null during construction, so the initial default
	/// assignment notifies no one.
	/// </summary>
	public onDurationChangedHandler onDurationChanged;

	[Serialized]
	public int duration
	{
		get
		{
			return __duration;
		}
		set
		{
			// The callback fires on every assignment, even when the value is unchanged.
			__duration = value;
			if (onDurationChanged != null)
			{
				onDurationChanged(__duration);
			}
		}
	}

	public int defaultDuration { get; private set; }

	/// <summary>
	/// Falls back to the localized "Duration" label.
	/// </summary>
	public AttractionSettingDuration(int defaultDuration)
		: this(defaultDuration, I18N.GetString("Duration"))
	{
	}

	public AttractionSettingDuration(int defaultDuration, string labelText)
	{
		this.defaultDuration = defaultDuration;
		duration = defaultDuration;
		this.labelText = labelText;
	}

	public override RectTransform instantiateUI()
	{
		AttractionSettingDurationUI attractionSettingDurationUI = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingDurationUIGO);
		attractionSettingDurationUI.setAttractionSettingDuration(this);
		attractionSettingDurationUI.setLabelText(labelText);
		return attractionSettingDurationUI.GetComponent<RectTransform>();
	}
}
