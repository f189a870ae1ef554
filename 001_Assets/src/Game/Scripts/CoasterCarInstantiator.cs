/*
 * Asset describing a ride's car type: display name, car prefabs, rain protection, train length
 * limits and seat layouts. instantiateCar asks the overridable getCarGO for the prefab at a train
 * position, clones it at the origin and initializes its Car component.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class CoasterCarInstantiator : ReferenceableScriptableObject, IExtractString
{
	public string displayName;

	public GameObject frontCarGO;

	public GameObject carGO;

	[Range(0f, 1f)]
	public float rainProtection;

	[Header("Train Settings")]
	public int defaultTrainLength = 1;

	public int minTrainLength = 1;

	public int maxTrainLength = 1;

	public AttractionSeatConfiguration[] seatConfigurations = new AttractionSeatConfiguration[1]
	{
		new AttractionSeatConfiguration()
	};

	public Car instantiateCar(int carNumber, int trainLength)
	{
		GameObject carObject = Object.Instantiate(getCarGO(carNumber, trainLength), Vector3.zero, Quaternion.identity);
		Car car = carObject.GetComponent<Car>();
		car.Initialize();
		return car;
	}

	public virtual GameObject getCarGO(int carNumber, int trainLength)
	{
		GameObject result = carGO;
		// Car 0 uses frontCarGO when one is set; any other car, or car 0 without it, uses carGO.
		if (carNumber == 0 && frontCarGO != null)
		{
			result = frontCarGO;
		}
		return result;
	}

	public string getDisplayName()
	{
		return I18N.GetString(displayName);
	}

	public IEnumerable<string> extractString()
	{
		yield return displayName;
	}
}
