/*
 * Abstract property attribute that stores a source field name and a comparison value, while each
 * subclass decides in isVisible whether a given value of that field makes the target visible.
 */
using UnityEngine;
using System;

[AttributeUsage( AttributeTargets.Class |  AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
public abstract class ConditionalHideAttribute : PropertyAttribute
{

    public string conditionalSourceField
    {
        get;
        private set;
    }

    protected object value;

    public abstract bool isVisible (object value);

    public ConditionalHideAttribute( string conditionalSourceField, object value)
    {
        this.conditionalSourceField = conditionalSourceField;
        this.value = value;
    }
    
}
