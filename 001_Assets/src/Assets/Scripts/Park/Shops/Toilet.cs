/*
 * Toilet shop whose dirtiness rises with each use and falls with cleaning. Above 0.75, the dirt
 * fog emits and a single cleaning job is posted to the park's job agency. A fan spins up while the
 * toilet is open and connected, and very urgent guests get full interest regardless of
 * satisfaction.
 */
using UnityEngine;

public class Toilet : AdmissionShop
{
	public delegate void OnDirtinessChangedHandler();

	public const float DIRT_RATING_FACTOR = 5f;

	public const float EMPTIED_BLADDERS_UNTIL_SOILED = 100f;

	public Transform fan;

	public event OnDirtinessChangedHandler OnDirtinessChanged;

	public GameObject dirtyFogGO;

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	public float dirtiness { get; private set; }

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	public int lastCleanedTime { get; private set; }

	public const float dirtinessThresholdNeedsCleaning = 0.75f;

	private float fanSpeed;

	private ParticleSystem[] dirtyFogParticles;

	private CleanToiletJob cleanToiletJob;

	/// <summary>
	/// The fog exists from Awake onward; only the emission of its particle systems is toggled
	/// later.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		GameObject dirtyFogInstance = Object.Instantiate(dirtyFogGO);
		dirtyFogInstance.transform.parent = transform;
		dirtyFogInstance.transform.localPosition = Vector3.zero;
		dirtyFogInstance.transform.localRotation = Quaternion.identity;
		dirtyFogParticles = dirtyFogInstance.GetComponentsInChildren<ParticleSystem>();
	}

	public override void Initialize()
	{
		base.Initialize();
		// New toilets stamp the clean time. Loaded ones re-link their existing cleaning job so
		// that soil doesn't post a duplicate.
		if (!isDeserialized)
		{
			lastCleanedTime = ParkInfo.ParkTime;
		}
		else
		{
			cleanToiletJob = gameController.park.jobAgency.findJob((CleanToiletJob job) => job.toilet == this);
		}
		checkEnableDirtyFog();
	}

	/// <summary>
	/// Fan speed rises by 2 per frame up to 500 and falls by 4 per frame to 0, in degrees per
	/// second, so how fast it ramps depends on the frame rate.
	/// </summary>
	public void Update()
	{
		if (opened && getConnected().Length > 0)
		{
			fanSpeed += 2f;
		}
		else
		{
			fanSpeed -= 4f;
		}
		if (fanSpeed > 500f)
		{
			fanSpeed = 500f;
		}
		if (fanSpeed < 0f)
		{
			fanSpeed = 0f;
		}
		fan.Rotate(Vector3.up, fanSpeed * Time.deltaTime);
	}

	/// <summary>
	/// Update only runs while some camera renders the toilet.
	/// </summary>
	private void OnBecameVisible()
	{
		base.enabled = true;
	}

	private void OnBecameInvisible()
	{
		base.enabled = false;
	}

	/// <summary>
	/// Adds usage/100 to dirtiness, so 100 units of usage take it from 0 to 1. Example: 40 units
	/// from 0.5 give 0.9, which is past 0.75, so a job is posted unless a valid one already exists.
	/// </summary>
	public void soil(float toiletUsageAmount)
	{
		increaseCustomersCount();
		dirtiness += toiletUsageAmount / 100f;
		dirtiness = Mathf.Clamp01(dirtiness);
		checkEnableDirtyFog();
		if (requiresCleaning() && (cleanToiletJob == null || !cleanToiletJob.isValid()))
		{
			cleanToiletJob = new CleanToiletJob(this);
			gameController.park.jobAgency.addJob(cleanToiletJob);
		}
		if (this.OnDirtinessChanged != null)
		{
			this.OnDirtinessChanged();
		}
	}

	public bool requiresCleaning()
	{
		return dirtiness > 0.75f;
	}

	public bool isCleaned()
	{
		return dirtiness <= 0.01f;
	}

	/// <summary>
	/// lastCleanedTime only moves once dirtiness is at or below 0.01.
	/// </summary>
	public void clean(float cleanAmount)
	{
		dirtiness -= cleanAmount;
		dirtiness = Mathf.Clamp01(dirtiness);
		if (isCleaned())
		{
			lastCleanedTime = ParkInfo.ParkTime;
		}
		checkEnableDirtyFog();
		if (this.OnDirtinessChanged != null)
		{
			this.OnDirtinessChanged();
		}
	}

	private void checkEnableDirtyFog()
	{
		ParticleSystem[] fogParticles = dirtyFogParticles;
		foreach (ParticleSystem particleSystem in fogParticles)
		{
			ParticleSystem.EmissionModule emission = particleSystem.emission;
			emission.enabled = requiresCleaning();
		}
	}

	/// <summary>
	/// Above 0.75 urgency the guest is fully interested, and satisfaction and campaign scaling are
	/// skipped.
	/// </summary>
	public override float gaugeInterest(Person person)
	{
		if (person.ToiletUrgency > 0.75f)
		{
			return 1f;
		}
		return base.gaugeInterest(person);
	}

	/// <summary>
	/// Uses the larger of toilet urgency and nausea. Below 0.25 the result is 0; otherwise dirt
	/// cuts it by up to a quarter. Example: urgency 0.8 with dirtiness 0.4 gives 0.8 * 0.9 = 0.72.
	/// </summary>
	protected override float calculateInterest(Person person)
	{
		float urgency = Mathf.Max(person.ToiletUrgency, person.Nausea);
		if (urgency < 0.25f)
		{
			return 0f;
		}
		return Mathf.Clamp01(urgency) * Mathf.Lerp(1f, 0.75f, dirtiness);
	}

	/// <summary>
	/// Example: urgency 0.5 gives 3.125*0.25 + 1.875*0.5 = 1.71875, and urgency 1 gives 5, both
	/// before individual adjustment.
	/// </summary>
	public override float calculateRealisticValueFor(Person person)
	{
		float urgency = Mathf.Max(person.ToiletUrgency, person.Nausea);
		float amount = 3.125f * urgency * urgency + 1.875f * urgency;
		return getIndividuallyAdjustedValue(amount, person);
	}

	/// <summary>
	/// Takes the larger of the realistic value and a cubic in urgency; the cubic gives 20 at
	/// urgency 1 and about 1.41 at 0.5.
	/// </summary>
	public override float calculatePerceivedValueFor(Person person)
	{
		float urgency = Mathf.Max(person.ToiletUrgency, person.Nausea);
		float amount = Mathf.Max(calculateRealisticValueFor(person), 52.0833f * urgency * urgency * urgency - 43.75f * urgency * urgency + 11.6667f * urgency);
		return getIndividuallyAdjustedValue(amount, person);
	}

	/// <summary>
	/// Passes a point half a unit in front of the centre as the target instead of the requested
	/// one.
	/// </summary>
	public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
	{
		return base.makeValidWalkToPosition(walkFrom, centerPosition + base.transform.forward / 2f);
	}

	/// <summary>
	/// Full at six or more people on the block.
	/// </summary>
	public bool isFull()
	{
		return PeopleOnBlock >= 6;
	}

	public override System.Collections.Generic.List<RectTransform> getInfoUIPanels()
	{
		System.Collections.Generic.List<RectTransform> infoPanels = base.getInfoUIPanels();
		infoPanels.Add(Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.toiletInfoPanelGO));
		return infoPanels;
	}
}
