/*
 * Pairs a track builder toggle with an integer angle, as a serializable data holder with no
 * behaviour of its own.
 */
using Parkitect.UI;
using System;

[Serializable]
public class CurveButton
{
	public int angle;

	public TrackBuilderToggle toggle;
}
