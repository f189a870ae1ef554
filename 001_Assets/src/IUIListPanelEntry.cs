/*
 * An entry of a list panel, reached by its GameObject and filled with one object.
 */
using UnityEngine;

public interface IUIListPanelEntry {
	GameObject gameObject { get; }

	void setObject(object listObject);
}
