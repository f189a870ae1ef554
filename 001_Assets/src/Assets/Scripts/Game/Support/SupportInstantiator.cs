/*
 * Places SupportLocation clones along one track segment. By default there is one per segment; when
 * enabled and the segment allows it, there are about length / distanceBetweenSupports of them,
 * each repeated for every entry in sideOffsets. Nothing is created when the ride has no support
 * configuration.
 */
using UnityEngine;

public class SupportInstantiator : ScriptableObject
{
	public bool multipleSupportsPerSegment = false;
	[OnlyVisibleIfAttribute ("multipleSupportsPerSegment", true)]
	public float distanceBetweenSupports;

	public float[] sideOffsets = new float[1];

	public virtual void instantiateSupports (MeshGenerator meshGenerator, TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		int supportCount = 1;
		if (multipleSupportsPerSegment && trackSegment.allowMultipleSupports ())
		{
			supportCount = Mathf.Max (supportCount, Mathf.RoundToInt (trackSegment.getLength () / distanceBetweenSupports));
		}

		// Points sit at distances d, 2d and so on, so the last one lands on the segment end. For
		// example, length 10 with spacing 3 rounds to 3 supports at 3.33, 6.67 and 10.
		float d = trackSegment.getLength () / supportCount;
		float remainingDistance = d;
		for (int i = 0; i < supportCount; i++)
		{
			float t = trackSegment.getTForDistance (remainingDistance);
			remainingDistance += d;

			SupportConfiguration supportConfiguration = trackSegment.track.TrackedRide.supportConfiguration;

			if (supportConfiguration != null)
			{
				for (int j = 0; j < sideOffsets.Length; j++)
				{
					SupportLocation supportLocation = (SupportLocation) GameObject.Instantiate (supportConfiguration.supportLocationGO);

					supportLocation.trackSegment = trackSegment;
					supportLocation.t = t;
					supportLocation.sideOffset = sideOffsets[j];
					supportLocation.rebuild ();
				}
			}
		}
	}
}
