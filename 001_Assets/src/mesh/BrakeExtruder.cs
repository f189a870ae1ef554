/*
 * Builds a pair of brake pads as two capped 0.04 by 0.06 boxes, one to each side of the track. It
 * then hangs them under a new Brakes object driven by a FrictionBrakeAnimator. Callers construct
 * it with the pivot frame and call sampleAt per sample. They then call end so both far caps are
 * added, and only after that call addToSegment, which reads the finished meshes.
 */
using UnityEngine;

public class BrakeExtruder {

	private const float brakeOffset = 0.035f;

	protected BoxExtruder leftBrakeExtruder;
	protected BoxExtruder rightBrakeExtruder;

	private Vector3 pivotPosition;
	private Quaternion pivotRotation;

	public BrakeExtruder(Vector3 pivotPosition, Vector3 pivotTangent, Vector3 pivotNormal) {
		this.pivotPosition = pivotPosition;
		// Looks along the tangent with -normal as up, so the Brakes object takes the pivot frame's
		// orientation.
		this.pivotRotation = Quaternion.LookRotation (pivotTangent, -pivotNormal);

		this.leftBrakeExtruder = new BoxExtruder(0.04f, 0.06f);
		this.leftBrakeExtruder.closeEnds = true;
		this.leftBrakeExtruder.setUV (0, 2);
		this.rightBrakeExtruder = new BoxExtruder(0.04f, 0.06f);
		this.rightBrakeExtruder.closeEnds = true;
		this.rightBrakeExtruder.setUV (0, 2);
	}

	public void sampleAt(Vector3 middlePoint, Vector3 tangent, Vector3 normal) {
		Vector3 cross = Vector3.Cross (normal, tangent).normalized;
		// Pad centers sit ±0.035 along the side vector. With a width of 0.04, each pad spans 0.015
		// to 0.055 from the center, leaving a 0.03 gap between them.
		this.leftBrakeExtruder.extrude (middlePoint - cross * brakeOffset, tangent, normal);
		this.rightBrakeExtruder.extrude (middlePoint + cross * brakeOffset, tangent, normal);
	}

	public void end() {
		this.leftBrakeExtruder.end ();
		this.rightBrakeExtruder.end ();
	}

	public void addToSegment(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		GameObject brakes = new GameObject("Brakes");
		brakes.transform.parent = putMeshOnGO.transform;
		brakes.transform.position = this.pivotPosition;
		brakes.transform.rotation = this.pivotRotation;
		FrictionBrakeAnimator brakeAnimator = brakes.AddComponent<FrictionBrakeAnimator> ();

		GameObject leftBrake = new GameObject("LeftBrake");
		leftBrake.transform.parent = brakes.transform;
		leftBrake.transform.localPosition = Vector3.zero;
		leftBrake.transform.localRotation = Quaternion.identity;
		leftBrake.AddComponent<MeshRenderer> ().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.diffuseMaterial;
		MeshFilter leftMF = leftBrake.AddComponent<MeshFilter> ();
		// The mesh is built in the child's local space. The child sits at the Brakes origin with
		// no rotation, so its vertices end up relative to the pivot frame.
		Mesh leftMesh = this.leftBrakeExtruder.getMesh (leftBrake.transform.worldToLocalMatrix);
		leftMF.mesh = leftMesh;

		GameObject rightBrake = new GameObject("RightBrake");
		rightBrake.AddComponent<MeshRenderer> ().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.diffuseMaterial;
		rightBrake.transform.parent = brakes.transform;
		rightBrake.transform.localPosition = Vector3.zero;
		rightBrake.transform.localRotation = Quaternion.identity;
		MeshFilter rightMF = rightBrake.AddComponent<MeshFilter> ();
		Mesh rightMesh = this.rightBrakeExtruder.getMesh (rightBrake.transform.worldToLocalMatrix);
		rightMF.mesh = rightMesh;

		// The animator receives the segment and both pad objects.
		brakeAnimator.setBrakeGameObjects (trackSegment, leftBrake, rightBrake);
	}
}
