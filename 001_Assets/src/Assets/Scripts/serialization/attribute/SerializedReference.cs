using System;

/**
 * Attribute that needs to be inserted some time in the process to mark it, as no reflection analysis is possible
 */
[AttributeUsage(AttributeTargets.Field|AttributeTargets.Property)]
public class SerializedReference : Serialized {

    /// <summary>
    /// The parameterless form keeps the base default of an empty name.
    /// </summary>
    public SerializedReference() {
	}
	
	public SerializedReference(string name) : base(name) {
		
	}
}
