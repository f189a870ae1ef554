/*
 * Asset holding an array of game objects, read by position.
 */
using UnityEngine;

public class GameObjectContainer : ScriptableObject
{
	public GameObject[] gameObjects;
}
