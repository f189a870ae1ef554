/*
 * Generic base for list panel rows: the interface's untyped setObject casts its argument and
 * forwards it to the typed, overridable overload, which stores it.
 */
using UnityEngine;

public class UIListPanelEntry<T> : MonoBehaviour, IUIListPanelEntry  {
	protected T listObject {
		get;
		private set;
	}

	public void setObject(object listObject)
	{
		this.setObject((T) listObject);
	}

	public virtual void setObject(T listObject)
	{
		this.listObject = listObject;
	}

	public T getObject()
	{
		return this.listObject;
	}

	GameObject IUIListPanelEntry.gameObject {
		get {
			return this.gameObject;
		}
	}
}
