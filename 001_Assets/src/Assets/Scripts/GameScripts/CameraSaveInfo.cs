/*
 * Holds the camera state that getSaveInfo writes and restoreFromSaveInfo reads back, each field
 * serialized.
 */
using UnityEngine;

public class CameraSaveInfo : SerializedRawObject {
	[Serialized]
	public Vector3 position;
	[Serialized]
	public Quaternion rotation;
	[Serialized]
	public bool mapView;
	[Serialized]
	public float zoom;
	[Serialized]
	public float mapViewRegularCameraYRotation;
	[Serialized]
	public float mapViewMapCameraYRotation;
}
