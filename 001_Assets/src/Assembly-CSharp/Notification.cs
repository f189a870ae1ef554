/*
 * Holds one notification: header text, optional additional text, a type, and an optional world
 * location.
 */
using UnityEngine;

public struct Notification
{
	public enum Type
	{
		DEFAULT,
		BROKEN_RIDE,
		AD_CAMPAIGN,
		PERSON_EXPERIENCE,
		PERSON_DEATH,
		RESEARCH,
		SAVE,
		CONTENT_MANAGER,
		GOAL,
	}

	public string headerText;
	public string additionalText;

	public Vector3? location;

	public Type type;

	/// <summary>
	/// Chains to the full constructor with null additional text.
	/// </summary>
	public Notification(string headerText, Type type = Type.DEFAULT, Vector3? location = null)
		: this(headerText, null, type, location)
	{
	}

	public Notification(string headerText, string additionalText, Type type = Type.DEFAULT, Vector3? location = null)
	{
		this.headerText = headerText;
		this.additionalText = additionalText;

		this.type = type;
		this.location = location;
	}
}
