/*
 * Gives a ScriptableObject a reference name taken from its asset name, read once and then cached.
 */
using UnityEngine;

public abstract class ReferenceableScriptableObject : ScriptableObject, NameReferenceableEntity {

	private bool __loadedReferenceName = false;
	private string __referenceName;

	protected ReferenceableScriptableObject() {
	}

	public virtual string getReferenceName() {
		// After the first call, renaming the asset no longer changes the returned name.
		if (!__loadedReferenceName) {
			__referenceName = this.name;
			__loadedReferenceName = true;
		}
		return __referenceName;
	}

}
