/*
 * Marker interface plus one sub-interface per kind of editable value: money and whole numbers with
 * bounds and a step, a percentage, a choice among options and a read-only terrain.
 */
using System.Collections.Generic;
using UnityEngine;

// Values of goals and rewards the scenario editor's panels change.
public interface IEditable
{
}

public interface IEditableMoney : IEditable
{
	float value { get; set; }
	float minValue { get; }
	float maxValue { get; }
	float changeAmount { get; }
}

public interface IEditableNumber : IEditable
{
	int value { get; set; }
	int minValue { get; }
	int maxValue { get; }
	int changeAmount { get; }
}

public interface IEditablePercentage : IEditable
{
	float value { get; set; }
}

public interface IEditableOptions : IEditable
{
	/// <summary>
	/// Index into the strings that getOptions lists.
	/// </summary>
	int optionIndex { get; set; }
	IEnumerable<string> getOptions();
}

public interface IEditableTerrain : IEditable
{
	TerrainCollection terrain { get; }
	Color color { get; }
}
