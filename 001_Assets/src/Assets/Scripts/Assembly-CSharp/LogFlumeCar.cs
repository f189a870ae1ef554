/*
 * Animates a log flume car after each reposition: a wake quad trails behind it, it rocks when
 * running fast, and splash particles and a one-shot sound fire when it slows sharply from high
 * speed. Start builds the wake object, its texture animator and two splash emitters only when
 * dontSerialize is false, so later steps check for them first. Every speed is compared against the
 * ride's targetVelocity.
 */
using UnityEngine;

public class LogFlumeCar : Car
{
	private const float wakeLength = 0.6f;

	private const float wakeStartWidth = 0.3f;

	private const float wakeEndWidth = 0.45f;

	private const float splashParticlesSideOffset = 0.15f;

	private const float splashThreshold = 5.555556f;

	private float sway;

	private float swayBuffer;

	private GameObject wake;

	private Mesh wakeMesh;

	private Vector3[] wakeMeshVertices;

	private ParticleSystem[] splashParticles;

	/// <summary>
	/// Latched splash state: it is set on braking above the fixed speed threshold and cleared only
	/// once speed falls below twice the target velocity.
	/// </summary>
	private bool hitSplashTrehshold;

	private float previousVelocity;

	private LogFlumeWakeAnimator wakeAnimator;

	private float maxSplashStartSpeed;

	private float maxSplashStartLifetime;

	public Material wakeMaterial;

	public GameObject splashParticlesGO;

	public FabricEvent splashSmallSound;

	public FabricEvent splashLargeSound;

	public override void Start()
	{
		base.Start();
		if (!base.dontSerialize)
		{
			// Every vertex starts at the origin, so the wake stays invisible until the first
			// reposition places it.
			wakeMesh = Utility.BuildQuad(1f, 1f, false);
			wakeMesh.MarkDynamic();
			wakeMeshVertices = wakeMesh.vertices;
			for (int i = 0; i < wakeMeshVertices.Length; i++)
			{
				wakeMeshVertices[i] = Vector3.zero;
			}
			wakeMesh.vertices = wakeMeshVertices;
			wake = new GameObject("Wake");
			wake.transform.parent = base.transform;
			wake.transform.localPosition = Vector3.zero;
			wake.transform.localRotation = Quaternion.identity;
			wake.AddComponent<MeshFilter>().sharedMesh = wakeMesh;
			MeshRenderer wakeRenderer = wake.AddComponent<MeshRenderer>();
			wakeRenderer.sharedMaterial = wakeMaterial;
			wakeRenderer.receiveShadows = false;
			wakeRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			wakeRenderer.sortingOrder = 100;
			wakeAnimator = wake.AddComponent<LogFlumeWakeAnimator>();
			GameObject leftSplash = Object.Instantiate(splashParticlesGO);
			leftSplash.transform.parent = base.transform;
			// Each emitter sits one sixth of the car length behind its origin and 0.15 to one
			// side, facing outward.
			leftSplash.transform.localPosition = base.transform.InverseTransformPoint(base.transform.position + -base.transform.forward * lengthAxis / 6f - base.transform.right * 0.15f);
			leftSplash.transform.forward = -base.transform.right;
			GameObject rightSplash = Object.Instantiate(splashParticlesGO);
			rightSplash.transform.parent = base.transform;
			rightSplash.transform.localPosition = base.transform.InverseTransformPoint(base.transform.position + -base.transform.forward * lengthAxis / 6f + base.transform.right * 0.15f);
			rightSplash.transform.forward = base.transform.right;
			ParticleSystem leftParticles = leftSplash.GetComponentInChildren<ParticleSystem>();
			// The prefab's start speed and lifetime become the full-strength values that the
			// splash strength scales down.
			maxSplashStartSpeed = leftParticles.startSpeed;
			maxSplashStartLifetime = leftParticles.startLifetime;
			splashParticles = new ParticleSystem[2]
			{
				leftParticles,
				rightSplash.GetComponentInChildren<ParticleSystem>()
			};
			setSplashParticlesEnabled(false);
		}
	}

	protected override void onRepositionAxis(float frontAxisPosition, float backAxisPosition)
	{
		base.onRepositionAxis(frontAxisPosition, backAxisPosition);
		// Hidden or unattached cars return here, which also leaves previousVelocity unchanged
		// until the next visible frame.
		if (train == null || !meshRenderer.isVisible)
		{
			return;
		}
		float targetVelocity = track.TrackedRide.targetVelocity;
		float speed = Mathf.Abs(train.velocity);
		if (wakeAnimator != null)
		{
			wakeAnimator.setSpeed(speed);
		}
		// Signed, so the wake trails the other way when velocity is negative; example: velocity 3
		// with target 2 gives 0.6 × 3 / 6 = 0.3.
		float wakeDistance = wakeLength * train.velocity / (targetVelocity * 3f);
		// Example: speed 3 with target 2 gives min(1, 0.5) × 0.45 = 0.225 wide at the far end.
		float wakeWidth = Mathf.Min(1f, speed / (targetVelocity * 3f)) * wakeEndWidth;
		// Sway builds only above twice the target velocity and is capped at 1.
		if (speed > targetVelocity * 2f)
		{
			sway += speed / (targetVelocity * 5f) * Time.deltaTime;
			sway = Mathf.Min(sway, 1f);
		}
		bool wasSplashing = hitSplashTrehshold;
		// Example: with target 2, a car at speed 8 starts splashing on a frame slower than the
		// last one and stops once speed drops below 4.
		if (speed > 5.555556f && speed < Mathf.Abs(previousVelocity))
		{
			hitSplashTrehshold = true;
		}
		else if (speed < targetVelocity * 2f)
		{
			hitSplashTrehshold = false;
		}
		// The sound plays once on the rising edge, using the large splash above 5.5 times the
		// target velocity.
		if (hitSplashTrehshold && !wasSplashing)
		{
			if (speed > targetVelocity * 5.5f)
			{
				Fabric.EventManager.Instance.PostEvent(splashLargeSound.name, base.gameObject);
			}
			else
			{
				Fabric.EventManager.Instance.PostEvent(splashSmallSound.name, base.gameObject);
			}
		}
		if (hitSplashTrehshold && splashParticles != null)
		{
			// Example: speed 8 with target 2 gives strength 8 / 12 ≈ 0.67 of the prefab's lifetime
			// and speed.
			float splashStrength = Mathf.Min(1f, speed / (targetVelocity * 6f));
			foreach (ParticleSystem particles in splashParticles)
			{
				particles.startLifetime = splashStrength * maxSplashStartLifetime;
				particles.startSpeed = splashStrength * maxSplashStartSpeed;
			}
		}
		setSplashParticlesEnabled(hitSplashTrehshold);
		if (sway > 0.05f && speed < targetVelocity * 3f)
		{
			// SmoothStep with t = deltaTime moves slowly; at 60 fps the buffer closes under 0.1
			// percent of the gap per frame.
			swayBuffer = Mathf.SmoothStep(swayBuffer, sway, Time.deltaTime);
			Vector3 center = base.transform.position - base.transform.forward * lengthAxis / 2f;
			base.transform.RotateAround(center, base.transform.right, Mathf.Sin(Time.time) * 8f * swayBuffer);
			// Sway decays, at 5 percent per second, only while this rocking branch runs.
			sway -= sway * 0.05f * Time.deltaTime;
		}
		if (!base.dontSerialize)
		{
			Vector3 wakeSide = -wake.transform.right;
			// The near edge spans 0.3, matching wakeStartWidth, across the car's back position.
			wakeMeshVertices[0] = wake.transform.InverseTransformPoint(currentBackWorldPosition + wakeSide * 0.3f / 2f);
			wakeMeshVertices[1] = wake.transform.InverseTransformPoint(currentBackWorldPosition - wakeSide * 0.3f / 2f);
			// The far edge lies wakeDistance back along the track from backsideTrackPosition,
			// spread sideways across the track by wakeWidth.
			float t = track.getTForDistance(backsideTrackPosition, 0f - wakeDistance);
			Vector3 normalPoint = track.getNormalPoint(t);
			Vector3 trackPivot = track.TrackedRide.meshGenerator.getTrackPivot(track.getPoint(t), normalPoint);
			Vector3 tangentPoint = track.getTangentPoint(t);
			Vector3 side = Vector3.Cross(normalPoint, tangentPoint).normalized;
			wakeMeshVertices[2] = wake.transform.InverseTransformPoint(trackPivot + side * wakeWidth / 2f);
			wakeMeshVertices[3] = wake.transform.InverseTransformPoint(trackPivot - side * wakeWidth / 2f);
			wakeMesh.vertices = wakeMeshVertices;
		}
		previousVelocity = train.velocity;
	}

	private void setSplashParticlesEnabled(bool enabled = true)
	{
		if (splashParticles != null)
		{
			foreach (ParticleSystem particles in splashParticles)
			{
				particles.enableEmission = enabled;
			}
		}
	}
}
