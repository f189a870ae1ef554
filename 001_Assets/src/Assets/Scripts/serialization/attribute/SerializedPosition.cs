using System;

/// <summary>
/// Not used currently, but as unitypackage is supposed to be released separately, so it can be used as a standalone component, this is currently here anyways
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SerializedPosition : Serialized {

    /// <summary>
    /// Defaults the serialized key to "pos" when no name is given.
    /// </summary>
    public SerializedPosition() : base("pos") {
	}
	
	public SerializedPosition(string name) : base(name) {
	}
}
