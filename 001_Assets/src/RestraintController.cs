using UnityEngine;

// Opens and closes the restraints (lap bars) of a car or flat ride. The restraint transforms are modelled closed;
// openedEulerAngles is their local rotation when open. Asking whether they are open (or closed) also makes them move
// there, so stations simply keep asking until the answer is yes.
public class RestraintController : MonoBehaviour
{
	public Transform[] restraints = new Transform[0];

	public Vector3 openedEulerAngles = new Vector3(-70f, 0f, 0f);

	public float duration = 1f;

	private Quaternion[] closedRotations;

	/// <summary>
	/// Restraints start fully open (1); 0 is closed.
	/// </summary>
	private float openAmount = 1f;

	private float targetOpenAmount = 1f;

	private void Awake()
	{
		closedRotations = new Quaternion[restraints.Length];
		for (int i = 0; i < restraints.Length; i++)
		{
			// The closed pose is recorded before the first applyRotations, which rotates away from
			// it.
			closedRotations[i] = restraints[i].localRotation;
		}
		applyRotations();
	}

	private void Update()
	{
		if (openAmount != targetOpenAmount)
		{
			// A full open or close takes duration seconds; e.g. duration 1 and deltaTime 0.02 move
			// 0.02.
			openAmount = Mathf.MoveTowards(openAmount, targetOpenAmount, Time.deltaTime / duration);
			applyRotations();
		}
	}

	public bool isOpen()
	{
		targetOpenAmount = 1f;
		return openAmount >= 1f;
	}

	public bool isClosed()
	{
		targetOpenAmount = 0f;
		return openAmount <= 0f;
	}

	public bool isOpeningOrClosing()
	{
		return openAmount != targetOpenAmount;
	}

	public void setToOpenedPosition()
	{
		openAmount = targetOpenAmount = 1f;
		applyRotations();
	}

	public void setToClosedPosition()
	{
		openAmount = targetOpenAmount = 0f;
		applyRotations();
	}

	private void applyRotations()
	{
		// closedRotations exists only after Awake.
		if (closedRotations == null)
		{
			return;
		}
		for (int i = 0; i < closedRotations.Length; i++)
		{
			// Hermite eases the motion, and the open rotation is applied on top of each closed
			// pose.
			restraints[i].localRotation = closedRotations[i] * Quaternion.Euler(openedEulerAngles * Mathfx.Hermite(0f, 1f, openAmount));
		}
	}
}
