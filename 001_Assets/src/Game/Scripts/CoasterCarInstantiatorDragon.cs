/*
 * Picks front and lead prefabs for cars 0 and 1, rear and tail for the last two, and carGO
 * otherwise.
 */
using UnityEngine;

public class CoasterCarInstantiatorDragon : CoasterCarInstantiator
{
	public GameObject tailCarGO;

	public GameObject leadCarGO;

	public GameObject rearCarGO;

	public override GameObject getCarGO(int carNumber, int trainLength)
	{
		if (carNumber == 0)
		{
			return frontCarGO;
		}
		if (carNumber == 1)
		{
			return leadCarGO;
		}
		// In a three-car train car 1 gets leadCarGO, since that check comes first.
		if (carNumber == trainLength - 2)
		{
			return rearCarGO;
		}
		if (carNumber == trainLength - 1)
		{
			return tailCarGO;
		}
		return base.getCarGO(carNumber, trainLength);
	}
}
