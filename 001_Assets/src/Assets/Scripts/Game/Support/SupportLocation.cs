/*
 * Keeps one support under a point on a track segment and rebuilds it when the terrain changes.
 * rebuild computes the support's top from the segment pivot, the mesh generator's offsets and
 * sideOffset. It removes the support when there is no terrain, when clearance is 0.25 or less, or
 * when the normal is nearly horizontal. Otherwise it picks a prefab from the ride's
 * SupportConfiguration by height above ground, rebuilds the existing support in place if the
 * settings index is unchanged, and otherwise clones, configures and initializes a new one.
 * trackSegment, t and sideOffset must be set before rebuild runs.
 */
using UnityEngine;
using System;

public class SupportLocation : MonoBehaviour, ITerraformListener
{
	[System.NonSerialized]
	public TrackSegment4 trackSegment;
	[System.NonSerialized]
	public float t;
	[System.NonSerialized]
	public float sideOffset;

	Support supportInstance = null;
	BoundingBox boundingBox;
	/// <summary>
	/// Index into supportSettings of the live support, or -1 when there is none. rebuild compares
	/// it to choose between rebuilding and replacing.
	/// </summary>
	int activeSupportConfigurationIndex = -1;

	void Awake ()
	{
		// Adds a 0.1-unit box on the Support layer that marks this location itself.
		boundingBox = gameObject.AddComponent<BoundingBox> ();
		boundingBox.layers |= BoundingVolume.Layers.Support;
		boundingBox.setBounds (new Bounds () { size = Vector3.one * 0.1f });
	}

	public void onTerraformed ()
	{
		rebuild ();
	}

	public void rebuild ()
	{
		MeshGenerator meshGenerator = trackSegment.track.TrackedRide.meshGenerator;
		Vector3 normal = trackSegment.getNormal (t);
		Vector3 point = meshGenerator.getTrackPivot (trackSegment.getPoint (t), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		// Perpendicular to both the track normal and the tangent; scaled by sideOffset, it shifts
		// the support sideways.
		Vector3 left = Vector3.Cross (normal, tangent).normalized;
		Vector3 centerTubeMiddle = point + normal * (meshGenerator.getCenterPointOffsetY () + meshGenerator.getSupportOffsetY ()) + left * sideOffset;

		transform.parent = trackSegment.transform;
		transform.position = centerTubeMiddle;
		LandPatch terrain = GameController.Instance.park.getTerrain (centerTubeMiddle);

		if (terrain == null)
		{
			destroySupport ();
			return;
		}

		float heightAboveGround = centerTubeMiddle.y - terrain.getPoint (centerTubeMiddle).y;

		if (heightAboveGround <= 0.25f)
		{
			destroySupport ();
			return;
		}

		// An absolute dot product below 0.01 means the normal is within about 0.6 degrees of
		// horizontal, that is, the track is banked near 90 degrees.
		if (Mathf.Abs (Vector3.Dot (Vector3.down, normal)) < 0.01f)
		{
			// Because of the shading there is a weird visual glitch resulting from the banking for small turns being applied to too few tile segments. Hiding these intersections for now.
			destroySupport ();
			return;
		}

		// Determine which support to use.
		SupportConfiguration supportConfiguration = trackSegment.track.TrackedRide.supportConfiguration;
		SupportTrackedRide chosenSupportGO = null;
		int chosenSettingsIndex = 0;
		// Settings are scanned in order and the last one whose minimum is met wins, so their order
		// in the asset decides the choice. With minimums 0 and 5, a height of 3 picks index 0 and
		// a height of 6 picks index 1. If none match, the index stays 0 with no prefab.
		for (int i = 0; i < supportConfiguration.supportSettings.Length; i++)
		{
			SupportSettings supportSettings = supportConfiguration.supportSettings [i];
			if (heightAboveGround >= supportSettings.minimumHeightAboveGround)
			{
				chosenSupportGO = supportSettings.supportGO;
				chosenSettingsIndex = i;
			}
		}

		if (activeSupportConfigurationIndex == chosenSettingsIndex && supportInstance != null)
		{
			supportInstance.rebuild ();
		}
		else
		{
			// Removes the old support and resets the index to -1. If no prefab was chosen, the
			// location is left without a support.
			destroySupport ();

			if (chosenSupportGO != null)
			{
				supportInstance = instantiateSupport (chosenSupportGO, meshGenerator, trackSegment, t, point, normal, tangent, left, centerTubeMiddle);
				supportInstance.transform.parent = transform;
				supportInstance.Initialize ();
				activeSupportConfigurationIndex = chosenSettingsIndex;
			}
		}
	}

	void destroySupport ()
	{
		if (supportInstance != null)
		{
			Destroy (supportInstance.gameObject);
		}

		activeSupportConfigurationIndex = -1;
	}

	protected virtual Support instantiateSupport (SupportTrackedRide supportGO, MeshGenerator meshGenerator, TrackSegment4 trackSegment, float t,
												   Vector3 point, Vector3 normal, Vector3 tangent, Vector3 left, Vector3 centerTubeMiddle)
	{
		SupportTrackedRide supportTrackedRide = (SupportTrackedRide)Instantiate (supportGO);
		supportTrackedRide.origin = centerTubeMiddle;
		// The support always hangs straight down from the tube centre, whatever the track's
		// orientation.
		supportTrackedRide.direction = Vector3.down;
		supportTrackedRide.left = left;
		supportTrackedRide.tangent = tangent;
		supportTrackedRide.normal = normal;
		supportTrackedRide.inverted = meshGenerator.getInverted ();
		supportTrackedRide.track = trackSegment.track;
		// Crossing the tangent at t - 0.05 with the current one gives the turn direction from the
		// up component. In Unity's axes, turning from +z to +x yields +y, which maps to
		// CURVE_RIGHT. An exact zero counts as straight.
		Vector3 previousTangent = trackSegment.getTangentPoint (t - 0.05f);

		Vector3 cross = Vector3.Cross (previousTangent, tangent);
		float d = Vector3.Dot (cross, Vector3.up);
		if (d > 0.0f)
		{
			supportTrackedRide.trackShape = SupportPillar.TrackShape.CURVE_RIGHT;
		}
		else if (d < 0.0f)
		{
			supportTrackedRide.trackShape = SupportPillar.TrackShape.CURVE_LEFT;
		}
		else
		{
			supportTrackedRide.trackShape = SupportPillar.TrackShape.STRAIGHT;
		}

		return supportTrackedRide;
	}
}
