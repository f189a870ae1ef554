/*
 * Empty PropertyAttribute subclass that adds no data, so it only marks fields.
 */
using UnityEngine;

public class KeyMappingAttribute : PropertyAttribute {

}
