/*
 * Pairs a track builder toggle with a float height change, as a serializable data holder with no
 * behaviour of its own.
 */
using Parkitect.UI;
using System;

[Serializable]
public class SlopeButton
{
	public TrackBuilderToggle toggle;

	public float deltaHeight;
}
