using System;

///<summary>
///Deserializes a nested object into the instance the member already holds instead of creating a new one
///</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DontInstantiateNewWhenDeserializing : Attribute {
}
