/*
 * Marks a field or property for serialization; its name defaults to empty.
 */
using System;

[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
public class Serialized : Attribute {

    public string name = string.Empty;

    public Serialized() {
	}
	
	public Serialized(string name) {
        this.name = name;
	}
}
