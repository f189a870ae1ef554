/*
 * Gives each monorail car an optional accordion attached at its front joint and, after each
 * reposition, stretches it by moving the accordion's end bone onto the back joint of the previous
 * car in the train.
 */
using UnityEngine;

public class MonorailCar : Car
{
	public bool hasAccordion = true;

	[OnlyVisibleIf("hasAccordion", true)]
	public MonorailAccordion accordionGO;

	public Transform jointConnectorFront;

	public Transform jointConnectorBack;

	private MonorailAccordion accordion;

	protected override void Awake()
	{
		base.Awake();
		if (hasAccordion)
		{
			accordion = Object.Instantiate(accordionGO);
			accordion.transform.parent = jointConnectorFront;
			accordion.transform.localPosition = Vector3.zero;
			accordion.transform.localRotation = Quaternion.identity;
		}
	}

	protected override void onRepositionAxis(float frontAxisPosition, float backAxisPosition)
	{
		base.onRepositionAxis(frontAxisPosition, backAxisPosition);
		// The index check skips car 0, which has no previous car, and any number outside the
		// train's car list.
		if (hasAccordion && carNumber - 1 >= 0 && carNumber - 1 < train.cars.Count)
		{
			MonorailCar monorailCar = train.cars[carNumber - 1] as MonorailCar;
			if (monorailCar != null && monorailCar.jointConnectorBack != null)
			{
				accordion.endBone.transform.position = monorailCar.jointConnectorBack.position;
				accordion.endBone.transform.forward = -monorailCar.transform.forward;
			}
		}
	}
}
