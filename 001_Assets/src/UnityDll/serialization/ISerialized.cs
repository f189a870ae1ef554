/*
 * What the serializer needs from a saved object: its reference name, its id, a deserialized flag,
 * and the writing and reading of its values.
 */
using System.Collections.Generic;

public interface ISerialized {

	string getReferenceName();

	bool canBeReferenced();

	string getId();

	void setId(string id);

	void setIsDeserialized(bool value);

	void serialize(SerializationContext context, Dictionary<string, object> values);

	void deserialize(SerializationContext context, Dictionary<string, object> values);

}
