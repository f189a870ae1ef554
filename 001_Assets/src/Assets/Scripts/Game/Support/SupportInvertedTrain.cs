/*
 * Builds a two-legged support for an inverted track. The object is placed at origin, facing the
 * track's horizontal direction, and one vertical beam is dropped from each of the left and right
 * markers to the terrain. Each beam gets a scaled middle piece, a support-layer bounding box and a
 * base piece. boundingVolumes also takes any BoundingVolume components already in the prefab's
 * children.
 */
using UnityEngine;

public class SupportInvertedTrain : SupportTrackedRide
{
	public	GameObject supportMiddleGO;
	public	Transform leftMarker;
	public	Transform rightMarker;
	
	protected override void build ()
	{
		boundingVolumes.AddRange (GetComponentsInChildren<BoundingVolume> ());
		transform.position = origin;
		Vector3 fwd = tangent;
		fwd.y = 0.0f;
		transform.forward = fwd;

		addBeam (leftMarker);
		addBeam (rightMarker);
	}

	private void addBeam (Transform startPositionMarker)
	{
		LandPatch landPatch = GameController.Instance.park.getTerrain (startPositionMarker.position);

		// No terrain under a marker, or less than 0.25 units of clearance, destroys the whole
		// support. Destroy takes effect later in the frame, so the other marker's beam may still
		// be attempted.
		if (landPatch == null)
		{
			Destroy (gameObject);
			return;
		}

		Vector3 bottom = landPatch.getPoint (startPositionMarker.position);
		float dy = startPositionMarker.position.y - bottom.y;

		if (dy < 0.25f)
		{
			Destroy (gameObject);
			return;
		}

		GameObject newMiddleGO = (GameObject)Instantiate (supportMiddleGO);
		// Parenting to the marker with zero local offset and rotation copies its pose. Reparenting
		// to instance then keeps that world pose.
		newMiddleGO.transform.parent = startPositionMarker.transform;
		newMiddleGO.transform.localPosition = Vector3.zero;
		newMiddleGO.transform.localRotation = Quaternion.identity;
		newMiddleGO.transform.parent = instance.transform;
		Vector3 scale = transform.localScale;
		// The y scale equals the height drop, so a marker 3.0 above terrain gives y scale 3. x and
		// z keep the support's own scale.
		scale.y = dy;
		newMiddleGO.transform.localScale = scale;

		BoundingBox boundingBox = instance.AddComponent<BoundingBox> ();
		boundingBox.setManuallyPositioned ();
		boundingBox.layers = BoundingVolume.Layers.Support;
		boundingBox.setBounds (getBounds (startPositionMarker.position, bottom, 0.12f));
		boundingBox.setPosition (startPositionMarker.position, Quaternion.identity);
		boundingVolumes.Add (boundingBox);

		GameObject newBaseGO = (GameObject)Instantiate (supportBaseGO);
		newBaseGO.transform.parent = startPositionMarker.transform;
		newBaseGO.transform.localPosition = Vector3.zero;
		// Moves down by dy along the marker's local axes, which equals world down only while the
		// marker is upright.
		newBaseGO.transform.Translate (0.0f,-(startPositionMarker.position.y - bottom.y), 0.0f);
		newBaseGO.transform.localRotation = Quaternion.identity;
		newBaseGO.transform.parent = instance.transform;
	}
}
