/*
 * Asset holding an array of scriptable objects, read by position.
 */
using UnityEngine;

public class ScriptableObjectContainer : ScriptableObject
{
	public ScriptableObject[] scriptableObjects;
}
