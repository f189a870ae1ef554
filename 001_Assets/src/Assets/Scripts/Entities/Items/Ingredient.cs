using System;

// A part of a product's recipe: how much of a resource goes into one product.
[Serializable]
public class Ingredient
{
	public Resource resource;
	public float defaultAmount;
	// if true, the shop may change the amount
	public bool tweakable = true;
}
