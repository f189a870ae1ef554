using System;

///<summary>
///Skips the member when serializing in any of the given contexts
///</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DontSerializeIn : SerializationConstraintAttribute {

	private SerializationContext.Context contexts;

	public DontSerializeIn(SerializationContext.Context contexts) {
		this.contexts = contexts;
	}

	public override bool shouldSerialize(SerializationContext context, object value) {
		return !context.isContext(contexts);
	}
}
