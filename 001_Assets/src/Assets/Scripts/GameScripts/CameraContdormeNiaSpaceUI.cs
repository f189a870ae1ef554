/*
 * Keeps this object's camera aligned with the main camera so it draws over it from the same view.
 * Awake copies the main camera's field of view and clip planes, sets the depth one higher, then
 * deactivates the object. Once it is reactivated, Update copies the main camera's position and
 * rotation every frame.
 */
using UnityEngine;

public class CameraContdormeNiaSpaceUI : MonoBehaviour
{
	private Camera worldSpaceCamera;

	public static CameraContdormeNiaSpaceUI Instance;

	private void Awake(){
		if (Instance != null){
			Debug.LogError("There already is an existing CameraContdormeNiaSpaceUI instance!");
		}
		Instance = this;
		worldSpaceCamera = GetComponent<Camera>();
		worldSpaceCamera.fieldOfView = Camera.main.fieldOfView;
		worldSpaceCamera.farClipPlane = Camera.main.farClipPlane;
		worldSpaceCamera.nearClipPlane = Camera.main.nearClipPlane;
		worldSpaceCamera.depth = Camera.main.depth + 1f;
		gameObject.SetActive (false);
	}

	void Update()
	{
		Camera cam = Camera.main;
		transform.position = cam.transform.position;
		transform.rotation = cam.transform.rotation;
	}
}
