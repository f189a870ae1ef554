using UnityEngine;
using System;

/// <summary>
/// Only draws the field only if a condition is met. 
/// </summary>
public class OnlyVisibleIfNotAttribute : ConditionalHideAttribute {

    public OnlyVisibleIfNotAttribute(string conditionalSourceField, object value) : base(conditionalSourceField, value) { }

    /// <summary>
    /// Visible whenever the source field differs from the value, compared with object.Equals.
    /// </summary>
    public override bool isVisible(object value) {
        return !object.Equals(this.value, value);
    }

}
