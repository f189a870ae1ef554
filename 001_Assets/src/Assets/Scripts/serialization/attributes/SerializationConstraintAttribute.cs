using System;

///<summary>
///A custom constraint that is evaluated during serialization
///Constraint formats:
///[sgc] - constraint for savegames
///[blc] - constraint for blueprints
///[scc] - constraint for scenarios
///Example:
///- only serialize nativeMemoryPool pointers for savegames:
///[NonSerialized, sgc]
///</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public abstract class SerializationConstraintAttribute : Attribute {

///<summary>
///Evaluate the constraint, the value itself is still passed to be able to use it.
///Further mixins can be accessed through the context
///(Currently this should only be used to check the context, if the incoming value is used: this will hinder UnityVersioning proof serialisation)
///</summary>
public abstract bool shouldSerialize(SerializationContext context, object value);

}
