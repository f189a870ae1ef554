using System;

/// <summary>
/// Not used currently, but as unitypackage is supposed to be released separately, so it can be used as a standalone component, this is currently here anyways
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SerializedRotation : Serialized {

    /// <summary>
    /// Defaults the serialized key to "rot" when no name is given.
    /// </summary>
    public SerializedRotation() : base("rot") {
	}
	
	public SerializedRotation(string name) : base(name) {
		
	}
}
