/*
 * Base for per-attraction settings: holds the owning attraction and builds a UI panel for itself.
 */
using UnityEngine;

public abstract class AttractionSetting : SerializedRawObject
{
	protected Attraction attraction;

	public void setAttraction(Attraction attraction)
	{
		this.attraction = attraction;
	}

	public abstract RectTransform instantiateUI();
}
