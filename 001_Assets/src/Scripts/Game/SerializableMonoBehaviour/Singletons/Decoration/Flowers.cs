/*
 * Deco subclass with a flowerGO prefab field; Initialize only runs the base.
 */
using UnityEngine;

public class Flowers : Deco{
	public GameObject
		flowerGO;
	
	public Flowers()
	{}
	
	public override void Initialize(){
		base.Initialize();
	}
}
