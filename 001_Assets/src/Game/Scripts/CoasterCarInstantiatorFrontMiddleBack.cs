/*
 * Uses rearCarGO for the last car when the train has more than one car, otherwise the
 * front-or-middle rule.
 */
using UnityEngine;

public class CoasterCarInstantiatorFrontMiddleBack : CoasterCarInstantiator
{
	public GameObject rearCarGO;

	public override GameObject getCarGO(int carNumber, int trainLength)
	{
		if (trainLength > 1 && carNumber == trainLength - 1)
		{
			return rearCarGO;
		}
		return base.getCarGO(carNumber, trainLength);
	}
}
