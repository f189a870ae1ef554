/*
 * Base for serializable objects whose subclasses override serialize and deserialize to write or
 * read a name-to-value dictionary.
 */
using System.Collections.Generic;

public abstract class SerializedRawObject : ISerialized {

	protected bool isDeserialized = false;
	private string id = string.Empty;

	protected SerializedRawObject() {
	}

	public virtual bool canBeReferenced() {
		return false;
	}

    public virtual string getReferenceName() {
        return GetType().ToString();
    }

    public virtual string getId() {
	    // Only referenceable objects get an id, created on first request by Serializer.nextId;
	    // others return whatever setId stored, empty by default.
	    if (canBeReferenced() && this.id == string.Empty) {
            id = Serializer.nextId(this);
	    }
	    return id;
	} 

	public virtual void setId(string id) {
	    this.id = id;
	}

	public void setIsDeserialized(bool value) {
		isDeserialized = value;
	}

    public virtual void deserialize(SerializationContext context, Dictionary<string, object> values) {
    }

    public virtual void serialize(SerializationContext context, Dictionary<string, object> values) {
	}

}
