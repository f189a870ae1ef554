using System;

///<summary>
///Skips the member when it holds the given (default) value, so it doesn't bloat the savegame
///</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DontSerializeIfValue : SerializationConstraintAttribute {

	private object skippedValue;

	public DontSerializeIfValue(object skippedValue) {
		this.skippedValue = skippedValue;
	}

	public override bool shouldSerialize(SerializationContext context, object value) {
		if (value is IConvertible && skippedValue is IConvertible && !(value is string) && !(value is Enum)) {
			return Convert.ToDouble(value) != Convert.ToDouble(skippedValue);
		}
		return !Equals(value, skippedValue);
	}
}
