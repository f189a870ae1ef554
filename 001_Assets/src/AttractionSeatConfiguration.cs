/*
 * Pairs a seat transform name with the sitting type used for it.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionSeatConfiguration
{
	public string transformName = "seat";

	public Seat.SittingType sittingType = Seat.SittingType.NORMAL_RIDE;
}
