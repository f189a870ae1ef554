/*
 * Drives the park camera from mouse drag, move keys, edge scrolling, touch and scroll-wheel input,
 * summing them each frame in Update into one pan vector applied along the ground-projected view
 * axes. Zoom is a distance back along the screen-centre ray from where it meets the y=0 ground
 * plane. updateZoom eases currentZoom toward targetZoom and re-derives the clip planes and shadow
 * distance from it. Snap rotation, map-view switching, panTo and shake run as coroutines that
 * share remainingRotation, targetZoom and the camera transform. Manual panning clears any lock set
 * by lockOnto, and getSaveInfo and restoreFromSaveInfo round-trip the state through
 * CameraSaveInfo.
 */
using UnityEngine;
using System.Collections;
using Fabric;

public class CameraController : MonoBehaviour
{
	#region Constants
	public const float defaultSnapAngle = 26.57f; // = MathUtility.toDegrees(Mathf.Atan(0.5f)) <- this is roughly the "mathematical ideal" for an isometric angle
	public const float baseZoom = 300f; // The base zoom level is set for 1024x768 -> getZoomMultiplicator() scales it for higher resolutions
	public const float baseZoomMapView = 500f;
	public const float minZoom = 50f;
	public const float maxZoom = 800f;
	/// <summary>
	/// Also caps the frame time step in Update, so one long frame moves the camera no further than
	/// a 0.2 second frame would.
	/// </summary>
	private const float cameraBoundsElasticity = 0.2f;
	private const int edgeScrollDistance = 0;
	private const float edgeScrollAccelerationPerSec = 1.5f;
	private const float edgeScrollSpeedPerSec = 15f;
	#endregion
	
	#region Variables
	private float currentZoom;
	private float targetZoom;
	private Vector2 cameraSpeed = new Vector2(0, 0);
	private float cameraRotationSpeed = 0;
	private float cameraTiltSpeed = 0;
	/// <summary>
	/// Yaw in degrees that a running rotate or map-view coroutine has not applied yet; a new snap
	/// rotation adds it, so its target is measured from where the interrupted one was heading.
	/// </summary>
	private float remainingRotation = 0;
	/// <summary>
	/// Yaws remembered across map-view toggles: the regular yaw is saved on entering map view and
	/// restored on leaving, and the map yaw the other way round.
	/// </summary>
	private float mapViewRegularCameraYRotation;
	private float mapViewMapCameraYRotation;
	/// <summary>
	/// True while animateMapViewTransition runs; it blocks zoom input and snap rotation, and keeps
	/// an interrupted transition from overwriting the saved yaws with mid-animation values.
	/// </summary>
	private bool mapViewTransitionIsRunning = false;
	private bool mapView = false;
	private Vector3 previousMousePos = Vector3.zero;
	private AudioListener audioListener;
	public GameObject lockedOnto
	{
		get;
		private set;
	}
	/// <summary>
	/// Held so that manual panning can stop a running panTo animation.
	/// </summary>
	private Coroutine animatePanToCoroutine;
	/// <summary>
	/// Per-axis ramp from 0 to ±1 for the move keys; it resets when the key is released or the
	/// direction flips, so speed always builds up again from zero.
	/// </summary>
	private Vector2 panButtonAcceleration = new Vector2(0, 0);
	/// <summary>
	/// Same ramp for edge scrolling; it resets per axis when the cursor leaves that edge.
	/// </summary>
	private Vector2 edgeScrollAcceleration = new Vector2(0, 0);
	private Camera controlledCamera;
	#endregion
	
	void Awake()
	{
		if(GameController.Instance != null)
			GameController.Instance.cameraController = this;
		audioListener = GetComponentInChildren<AudioListener>();
		controlledCamera = GetComponent<Camera>();
	}
	
	void Start()
	{
		controlledCamera.depthTextureMode = DepthTextureMode.Depth;

		Vector3 euler = transform.eulerAngles;
		// The starting yaw is the configured snap angle, so later snap steps land on the same
		// 90-degree grid.
		euler.y = Settings.Instance.cameraRotationSnapAngle;
		transform.eulerAngles = euler;

		// For example, at a height of 1080 the multiplier is 1.40625, which gives a start distance
		// of 421.875. The updateZoom call then places the camera at once.
		currentZoom = baseZoom * getZoomMultiplicator();
		targetZoom = currentZoom;
		updateZoom();
		updateAudioMix();	//Update the audio mix as soon as we start
	}

	void OnEnable()
	{
		InternalEventManager.Instance.RaiseOnDefaultCameraControllerEnabledChanged(true);
		// Subscribed here and removed in OnDisable, so every enable/disable cycle stays balanced.
		InternalEventManager.Instance.OnCameraSnapAngledChanged += onCameraRotationSnapAngleSettingChanged;
		CullingGroupManager.Instance.setTargetCamera(controlledCamera);
	}

	void OnDisable()
	{
		if(GameController.Instance != null && GameController.Instance.isQuittingGame){
			return;
		}
		InternalEventManager.Instance.RaiseOnDefaultCameraControllerEnabledChanged(false);
		InternalEventManager.Instance.OnCameraSnapAngledChanged -= onCameraRotationSnapAngleSettingChanged;
	}

	void Update()
	{
		// Only the dragged edge of the screen's vertical axis matters for direction, so the
		// camera's up vector is flattened onto the ground and vertical pan runs along it.
		float timeDelta = Mathf.Min(Time.unscaledDeltaTime, cameraBoundsElasticity);
		Vector3 cameraPanDirection = GetComponent<Camera>().transform.up;
		cameraPanDirection.y = 0;
		cameraPanDirection.Normalize();
		Vector2 panMagnitude = Vector2.zero;

		bool mouseDraggedDown = InputManager.getKeyDown("CameraPanDrag");
		bool mouseDrag = InputManager.getKey("CameraPanDrag");
		
		if(mouseDraggedDown)
			previousMousePos = Input.mousePosition;
		
		// Holding the rotate key while dragging turns the drag into rotation and tilt instead of a
		// pan. previousMousePos is reset so the next frame measures only new movement.
		if(InputManager.getKey("CameraRotate") && mouseDrag) 
		{
			mouseDrag = false;
			mouseDraggedDown = false;
			updateSmoothRotationSpeed();
			updateSmoothTiltSpeed();
			previousMousePos = Input.mousePosition;
		}
		// Rotation and tilt keep going after release and decay each frame until they fall below
		// 0.01 degrees.
		if(Mathf.Abs(cameraRotationSpeed) > 0.01f)
		{
			smoothRotateCamera();
		}
		if(Mathf.Abs(cameraTiltSpeed) > 0.01f)
		{
			smoothTiltCamera();
		}

		if(!UIUtility.isInputFieldFocused() && InputManager.getKeyDown("CameraMapView"))
		{
			toggleMapView();
		}
		
		if(mouseDrag) 
		{
			stopLocksAndPans();
			// The drag is negated so that the ground follows the cursor.
			panMagnitude.x = -(Input.mousePosition.x-previousMousePos.x);
			panMagnitude.y = -(Input.mousePosition.y-previousMousePos.y);
			previousMousePos = Input.mousePosition;
			
			// Converts the pixel delta into world units. Rays through pixels (0,0), (1,0) and
			// (0,1) hit the y=0 plane, and the distances between the hits give the world length of
			// one pixel on each axis. For example, a 10-pixel drag where one pixel spans 0.5 units
			// pans 5 units.
			Plane planeRef = new Plane(Vector3.up, Vector3.zero);
			Ray centerRay = controlledCamera.ScreenPointToRay (new Vector3(0, 0, 0));
			float entry;
			planeRef.Raycast (centerRay, out entry);
			Vector3 center = centerRay.GetPoint (entry);

			Ray rightRay = controlledCamera.ScreenPointToRay(new Vector3(1, 0, 0));
			float entryOneUnitRight;
			planeRef.Raycast(rightRay, out entryOneUnitRight);
			Vector3 rightPoint = rightRay.GetPoint(entryOneUnitRight);

			Ray upRay = controlledCamera.ScreenPointToRay(new Vector3(0, 1, 0));
			float entryOneUnitUp;
			planeRef.Raycast(upRay, out entryOneUnitUp);
			Vector3 upPoint = upRay.GetPoint(entryOneUnitUp);

			panMagnitude.x *= (center - rightPoint).magnitude;
			panMagnitude.y *= (center - upPoint).magnitude;

			// Drags under 0.15 world units zero the inertia, so jitter at release does not make
			// the camera coast.
			if(panMagnitude.magnitude > 0.15f)
			{
				cameraSpeed = panMagnitude;
			}
			else
			{
				cameraSpeed = Vector2.zero;
			}
		}
		else
		{
			// When not dragging, the last drag speed decays by 10% per frame and keeps panning,
			// for example 5, then 4.5, then 4.05.
			cameraSpeed *= 0.9f;
			panMagnitude += cameraSpeed;
		}
		
		if(!UIUtility.isInputFieldFocused()) // Don't check for input on input fields.
		{
			int rotateDirection = InputManager.getAxisRaw("CameraRotateLeft", "CameraRotateRight");
			// The rotate modifier and the setting decide the mode. In SNAP mode, holding
			// CameraRotate gives free rotation and releasing it gives snap steps; in FREE mode it
			// is the reverse.
			if(InputManager.getKey(new[]{"CameraRotateLeft", "CameraRotateRight"})
			   && InputManager.getKey("CameraRotate") == (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.SNAP))
			{ // Mode: Free Rotate
				cameraRotationSpeed += -rotateDirection * 0.25f * Settings.Instance.cameraRotationSpeed;
			}
			else if(InputManager.getKeyDown(new[]{"CameraRotateLeft", "CameraRotateRight"}) && !mapViewTransitionIsRunning
			        && InputManager.getKey("CameraRotate") == (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.FREE))
			{ // Mode: Snap Rotate
				// Restarted by name so that a repeated press replaces the running step; rotate
				// reads remainingRotation so the unfinished part is not lost.
				StopCoroutine("rotate");
				StartCoroutine("rotate", -rotateDirection);	//	"-rotateDirection" cause we're going counter-clock-wise
				if(EventManager.Instance != null){
					Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.mapTurn.name);
				}
			}	
			if(!InputManager.getKey(new[]{"CameraMoveLeft", "CameraMoveRight"}) || Mathf.Sign(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight"))
			   != Mathf.Sign(panButtonAcceleration.x))
			{
				panButtonAcceleration.x = 0;
			}
			if(!InputManager.getKey(new[]{"CameraMoveUp", "CameraMoveDown"}) || Mathf.Sign(InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp"))
			   != Mathf.Sign (panButtonAcceleration.y))
			{
				panButtonAcceleration.y = 0;
			}
			if(InputManager.getKey(new[]{"CameraMoveLeft", "CameraMoveRight", "CameraMoveUp", "CameraMoveDown"})) 
			{
				stopLocksAndPans();
				// Acceleration grows by 2 per second and reaches ±1 after half a second. Pan is
				// dt·25·acceleration·cameraPanSpeed; at full acceleration and 60 fps that is about
				// 0.42 units per frame times the speed setting.
				panButtonAcceleration.x = panButtonAcceleration.x + (InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight") * timeDelta * 2f);
				panButtonAcceleration.y = panButtonAcceleration.y + (InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp") * timeDelta * 2f);

				panButtonAcceleration.x = Mathf.Clamp(panButtonAcceleration.x, -1, 1);
				panButtonAcceleration.y = Mathf.Clamp(panButtonAcceleration.y, -1, 1);
				panMagnitude.x += (Mathf.Abs(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight"))
				                 * timeDelta * 25f * panButtonAcceleration.x * Settings.Instance.cameraPanSpeed);
				panMagnitude.y += (Mathf.Abs(InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp"))
				                 * timeDelta * 25f * panButtonAcceleration.y * Settings.Instance.cameraPanSpeed);
			}
		}

		if(Settings.Instance.controlsEdgeScrolling && !mouseDrag)
		{
			int scrollX = 0, scrollY = 0;
			int scrollSizeBoundsLeft = 0, scrollSizeBoundsBottom = 0, scrollSizeBoundsRight = 0, scrollSizeBoundsTop = 0;
			
			// The right and top edges trigger one pixel before the screen size, and the left and
			// bottom edges at pixel 0 or less; for example, on a 1920-wide screen the right edge
			// triggers at x ≥ 1919.
			scrollSizeBoundsRight = -1;
			scrollSizeBoundsTop = -1;
			
			if(Mathf.CeilToInt (Input.mousePosition.x) >= Screen.width + scrollSizeBoundsRight) //RIGHT
			{
				scrollX = 1;
			}
			else if(Mathf.FloorToInt (Input.mousePosition.x) <= scrollSizeBoundsLeft) //LEFT
			{
				scrollX = -1;
			}
			else
			{
				edgeScrollAcceleration.x = 0;
			}
			
			if(Mathf.CeilToInt (Input.mousePosition.y) >= Screen.height + scrollSizeBoundsTop) //TOP
			{
				scrollY = 1;
			}
			else if(Mathf.FloorToInt (Input.mousePosition.y) <= scrollSizeBoundsBottom) //BOTTOM
			{
				scrollY = -1;
			}
			else
			{
				edgeScrollAcceleration.y = 0;
			}
			
			if(scrollX != 0 || scrollY != 0)
			{
				// Edge scrolling clears a lock, but unlike the other inputs it leaves a running
				// panTo going.
				stopLocks();
				// Acceleration of 1.5 per second reaches full after about 0.67 s; the pan is then
				// 15·dt·cameraPanSpeed units.
				edgeScrollAcceleration.x = edgeScrollAcceleration.x + (scrollX * timeDelta * edgeScrollAccelerationPerSec);
				edgeScrollAcceleration.y = edgeScrollAcceleration.y + (scrollY * timeDelta * edgeScrollAccelerationPerSec);
				
				edgeScrollAcceleration.x = Mathf.Clamp (edgeScrollAcceleration.x, -1, 1);
				edgeScrollAcceleration.y = Mathf.Clamp (edgeScrollAcceleration.y, -1, 1);
				
				panMagnitude.x += (Mathf.Abs (scrollX) * timeDelta * edgeScrollSpeedPerSec *
				           edgeScrollAcceleration.x * Settings.Instance.cameraPanSpeed);
				panMagnitude.y += (Mathf.Abs (scrollY) * timeDelta * edgeScrollSpeedPerSec *
				           edgeScrollAcceleration.y * Settings.Instance.cameraPanSpeed);
			}
		}

		if (Input.touchCount > 0)
		{
			if (Input.GetTouch (0).phase == TouchPhase.Moved)
			{
				panMagnitude += Input.GetTouch (0).deltaPosition;
			}
		}
		
		// Only when not locked, the ground point under the viewport centre is pulled back by 20%
		// of its overshoot each frame. For example, 10 units past xSize moves the camera by -2,
		// then -1.6, so it springs back instead of stopping hard.
		if(GameController.Instance != null && lockedOnto == null) // Keep the camera inside bounds
		{
			Park park = GameController.Instance.park;
			Plane planeRef = new Plane(Vector3.up, Vector3.zero);
			Ray centerRay = controlledCamera.ViewportPointToRay (new Vector3(0.5f, 0.5f));
			float entry;
			if(planeRef.Raycast(centerRay, out entry))
			{
				Vector3 point = centerRay.GetPoint (entry);
				bool isOutOfBounds = false;
				Vector3 compensation = Vector3.zero;
				if(point.x > park.xSize)
				{
					compensation.x += ((park.xSize - point.x) * cameraBoundsElasticity);
					isOutOfBounds = true;
				}
				else if(point.x < 0)
				{
					compensation.x += (-point.x * cameraBoundsElasticity);
					isOutOfBounds = true;
				}				
				if(point.z > park.zSize)
				{
					compensation.z += ((park.zSize - point.z) * cameraBoundsElasticity);
					isOutOfBounds = true;
				}
				else if(point.z < 0)
				{
					compensation.z += (-point.z * cameraBoundsElasticity);
					isOutOfBounds = true;
				}
				
				if(isOutOfBounds)
				{
					GetComponent<Camera>().transform.position += compensation;
				}
			}
		}
		
		// Increment the pan buffer for both x/z plane and y plane
		cameraPanDirection *= panMagnitude.y;
		// Combines both components into one world offset: y along the flattened up vector scaled
		// above, and x along the camera's right.
		cameraPanDirection += GetComponent<Camera>().transform.right * panMagnitude.x;
		GetComponent<Camera>().transform.position += cameraPanDirection;
		
		// Update zoom level
		float zoomMagnitude = 0f;
		if(!mapViewTransitionIsRunning)
		{
			if(!UIUtility.isMouseOverUIElement())
			{
				// The scroll wheel counts only when the cursor is off the UI; the Zoom axis is
				// weighted four times as heavily.
				zoomMagnitude += Input.GetAxis ("Mouse ScrollWheel") * Settings.Instance.cameraZoomSpeed;
			}
			zoomMagnitude += Input.GetAxisRaw ("Zoom") * 4f * Settings.Instance.cameraZoomSpeed;
		}
		// Input that opposes the pending zoom direction first drops the remaining target, so a
		// reversal takes effect at once.
		if(zoomMagnitude != 0 && Mathf.Sign (zoomMagnitude) != Mathf.Sign (targetZoom-currentZoom))
		{
			targetZoom = currentZoom;
		}
		targetZoom += zoomMagnitude * getZoomMultiplicator();
		targetZoom = Mathf.Clamp (targetZoom, getActualMinZoom(), getActualMaxZoom());
		// updateZoom runs only while zoom is more than 0.1 off target; each call covers part of
		// the gap, which spreads the approach over several frames.
		if(Mathf.Abs (currentZoom-targetZoom) > 0.1f)
		{
			updateZoom();
			updateAudioMix();
		}

		// FixedUpdate does not run while timeScale is 0, so during a pause the lock is followed
		// from here.
		if(Time.timeScale <= 0.0f && lockedOnto != null){
			followObject();
		}
	}
	
	void FixedUpdate()
	{
		if(lockedOnto != null)
		{
			followObject();
		}
	}
	
	private void updateZoom()
	{
		// A factor of 8·dt at 60 fps covers about 13% of the remaining gap per call.
		currentZoom = Mathf.Lerp (currentZoom, targetZoom, Time.unscaledDeltaTime*8f);
		Vector3 focusPoint = Vector3.zero;
		// The camera sits currentZoom back along the screen-centre ray from its ground hit, so
		// zooming changes the distance but keeps the same ground point centred at the same angle.
		// If the ray misses the plane, the focus stays at the world origin.
		Ray screenCenterRay = controlledCamera.ScreenPointToRay (new Vector3(Screen.width / 2, Screen.height / 2, 0));
		Plane planeRef = new Plane (Vector3.up, new Vector3(0,0,0));
		float entry;
		if(planeRef.Raycast (screenCenterRay, out entry))
			focusPoint = screenCenterRay.GetPoint (entry);
		float toZoom = currentZoom;
		
		GetComponent<Camera>().transform.position = focusPoint - screenCenterRay.direction * toZoom;

		if(audioListener){
			// The listener sits at the ground focus point rather than at the camera.
			audioListener.transform.position = focusPoint;
		}
		
		// A ray through the top middle of the screen hits the ground, is backed off by
		// currentZoom+10 and cast again, so entry is currentZoom+10. Far becomes
		// ceil(1.1·(entry+near)) and near becomes 15% of far; with zoom 300 and near 1, far is 343
		// and near is 52. The near value used is the one left by the previous call.
		screenCenterRay = controlledCamera.ScreenPointToRay (new Vector3(Screen.width/2, Screen.height, 0));
		if(planeRef.Raycast (screenCenterRay, out entry))
		{
			screenCenterRay.origin = screenCenterRay.GetPoint (entry) - screenCenterRay.direction * (currentZoom + 10f);
			if(planeRef.Raycast (screenCenterRay, out entry))
			{
				float maxDistance = entry + controlledCamera.nearClipPlane;
				controlledCamera.farClipPlane = Mathf.CeilToInt ((maxDistance) * 1.1f);
				controlledCamera.nearClipPlane = Mathf.CeilToInt (controlledCamera.farClipPlane * 0.15f); 
				// Shadow distance is 75% of the maximum zoom distance, but never beyond the far
				// plane.
				QualitySettings.shadowDistance = Mathf.Min (getActualMaxZoom()*0.75f, controlledCamera.farClipPlane);
			}
		}

		InternalEventManager.Instance.RaiseOnZoomLevelChanged(getZoomPercentage());
	}
	
	private void updateSmoothRotationSpeed()
	{
		// Speed is the fraction of the screen width moved times 150 degrees. For example, 96 px to
		// the right on a 1920-wide screen gives +7.5 degrees for the next frame, then 10% less
		// each frame.
		int direction = (Input.mousePosition.x > previousMousePos.x) ? -1 : 1;
		float magnitude = (-Mathf.Abs(Input.mousePosition.x-previousMousePos.x) / Screen.width);
		cameraRotationSpeed = magnitude * 150 * direction;
	}
	
	private void smoothRotateCamera()
	{
		Vector3 centerPoint = getCameraFocusPoint();
		// Turning about world up through the focus point keeps that point in place on screen.
		GetComponent<Camera>().transform.RotateAround(centerPoint, Vector3.up, cameraRotationSpeed);
		cameraRotationSpeed *= 0.9f;
	}
	
	private void updateSmoothTiltSpeed()
	{
		int direction = (Input.mousePosition.y > previousMousePos.y) ? -1 : 1;
		float magnitude = -Mathf.Abs(Input.mousePosition.y-previousMousePos.y) / Screen.height;
		cameraTiltSpeed = magnitude * 150 * direction;
	}
	
	private void smoothTiltCamera()
	{
		Vector3 focusPoint = getCameraFocusPoint();
		Vector3 oldEuler = GetComponent<Camera>().transform.eulerAngles;
		// Speed is trimmed so that the pitch lands in [45, 90]; for example, a pitch of 85 with
		// speed 10 becomes speed 5.
		cameraTiltSpeed = Mathf.Clamp(oldEuler.x + cameraTiltSpeed, 45, 90) - oldEuler.x;
		Vector3 before = GetComponent<Camera>().transform.position;
		Quaternion rotBefore = GetComponent<Camera>().transform.rotation;
		GetComponent<Camera>().transform.RotateAround(focusPoint, GetComponent<Camera>().transform.right, cameraTiltSpeed);
		// If a positive tilt ends with a smaller reported pitch than before, the pitch has turned
		// back past straight down, so the previous position and rotation are restored.
		if(Mathf.Sign(cameraTiltSpeed) > 0)
		{
			if(GetComponent<Camera>().transform.eulerAngles.x < rotBefore.eulerAngles.x)
			{
				GetComponent<Camera>().transform.position = before;
				GetComponent<Camera>().transform.rotation = rotBefore;
			}
		}
		
		// Tilt decays faster than rotation: 0.7 per frame against 0.9.
		cameraTiltSpeed *= 0.7f;
	}
	
	IEnumerator rotate(int dir)
	{
		cameraRotationSpeed = 0;
		// Reversing direction drops the unfinished remainder instead of adding it.
		if(Mathf.Sign (remainingRotation) != Mathf.Sign (dir))
			remainingRotation = 0;
		Vector3 centerPoint = getCameraFocusPoint();
		
		float cameraYRotationOffset = Settings.Instance.cameraRotationSnapAngle;
		// In map view the steps land on plain multiples of 90, with no snap offset.
		if(mapView)
		{
			cameraYRotationOffset = 0;
		}
		
		float current = (GetComponent<Camera>().transform.eulerAngles.y + remainingRotation - cameraYRotationOffset) / 90;
		float rotateBy = 0;
		// With an offset of 26.57, a yaw of 71.57 gives current 0.5, a remainder of 45, and a half
		// step; with dir 1 the target is round(1)·90+26.57 = 116.57.
		if(Mathf.RoundToInt (Mathf.Abs (current*90)) % 90 > 1)
		{	// Not exactly at a 90 degree step -> only rotate half a step
			rotateBy = 0.5f*dir;
		}
		else
		{
			rotateBy = 1*dir;
		}
		float target = Mathf.RoundToInt (current + rotateBy) * 90 + cameraYRotationOffset;
		float t = 0;
		
		while(t < 1f) {
			// Runs for about 0.25 s. Each frame turns by t times the remaining difference, and at
			// t=1 by the whole remainder, so it finishes exactly on target.
			t = Mathf.Clamp01 (t + Time.unscaledDeltaTime*4.0f);
			float diff = Mathf.DeltaAngle (GetComponent<Camera>().transform.eulerAngles.y, target);
			
			remainingRotation = diff;
			GetComponent<Camera>().transform.RotateAround(centerPoint, Vector3.up, Mathf.Lerp(0, diff, t));
			
			yield return null;
		}
		remainingRotation = 0;
	}
	
	private void onCameraRotationSnapAngleSettingChanged()
	{
		// Snaps the yaw to the nearest grid position for the new angle and then re-centres the old
		// focus point; for example, yaw 116.57 with a new angle of 30 gives round(0.96)·90+30 =
		// 120.
		if(!mapView)
		{
			Vector3 oldFocusPoint = getCameraFocusPoint();
			float newCameraRotationSnapAngle = Settings.Instance.cameraRotationSnapAngle;
			float currentY = (GetComponent<Camera>().transform.eulerAngles.y-newCameraRotationSnapAngle)/90;
			
			Vector3 euler = GetComponent<Camera>().transform.eulerAngles;
			euler.y = Mathf.RoundToInt(currentY) * 90 + newCameraRotationSnapAngle;
			GetComponent<Camera>().transform.eulerAngles = euler;
			
			focusOn(oldFocusPoint);
		}
	}
	
	
	public void shake(float duration, float magnitude)
	{
		StartCoroutine(animateShake(duration, magnitude));
	}
	
	private IEnumerator animateShake(float duration, float magnitude)
	{
		float elapsed = 0.0f;
		Vector3 lastMovementVector = Vector3.zero;
		
		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			float percentComplete = elapsed / duration;
			// The damper stays at 1 for the first 75% of the duration and then falls linearly to
			// 0; at 87.5% it is 0.5.
			float damper = 1.0f - Mathf.Clamp(4 * percentComplete - 3, 0.0f, 1.0f);
			
			float x = (UnityEngine.Random.value) * 2 - 1;
			float y = (UnityEngine.Random.value) * 2 - 1;
			x *= magnitude * damper;
			y *= magnitude * damper;
			
			Vector3 movementVector = new Vector3(x, y, 0);
			// Moving by the change in offset leaves only the current world x/y offset on top of
			// other movement, and the last offset is removed at the end.
			GetComponent<Camera>().transform.position += movementVector - lastMovementVector;
			lastMovementVector = movementVector;
			
			yield return null;
		}
		GetComponent<Camera>().transform.position -= lastMovementVector;
	}
	
	private float getActualMinZoom()
	{
		// The floor of 30 applies on short screens: a height of 400 gives 26.04, so 30 is used.
		return Mathf.Max (30, minZoom * getZoomMultiplicator());
	}
	
	private float getActualMaxZoom()
	{
		return maxZoom * getZoomMultiplicator();
	}

	private float getZoomMultiplicator ()
	{
		// 768 lines gives 1; 1080 gives 1.40625.
		return Screen.height / 768f;
	}

	private void toggleMapView()
	{
		mapView = !mapView;
		// Stops any snap step so it does not fight the transition, and restarts the transition
		// from the current pose.
		StopCoroutine("rotate");
		StopCoroutine("animateMapViewTransition");
		StartCoroutine("animateMapViewTransition");
	}
	
	private IEnumerator animateMapViewTransition()
	{
		float targetYRotation = mapViewMapCameraYRotation;
		float targetXRotation = 90;
		
		if(mapView)
		{
			if(!mapViewTransitionIsRunning)
			{
				mapViewRegularCameraYRotation = GetComponent<Camera>().transform.rotation.eulerAngles.y;
			}
			targetXRotation = 90;
			targetYRotation = mapViewMapCameraYRotation;
		}
		else
		{
			if(!mapViewTransitionIsRunning)
			{
				mapViewMapCameraYRotation = GetComponent<Camera>().transform.rotation.eulerAngles.y;
			}
			targetXRotation = 45;
			targetYRotation = mapViewRegularCameraYRotation;
		}
		
		Vector3 centerPoint = getCameraFocusPoint();
		if(EventManager.Instance != null){
			Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.mapTurn.name);
		}
		
		Quaternion startRotation = GetComponent<Camera>().transform.rotation;
		
		mapViewTransitionIsRunning = true;
		
		float t = 0;
		// t reaches 1 after about one second; each frame applies t times the remaining pitch
		// difference, then the remaining yaw difference, both around the focus point.
		while(t < 1.0f)
		{
			t = Mathf.Clamp01 (t + Time.unscaledDeltaTime);

			float diff = Mathf.DeltaAngle (GetComponent<Camera>().transform.eulerAngles.x, targetXRotation);
			
			remainingRotation = diff;
			GetComponent<Camera>().transform.RotateAround(centerPoint, GetComponent<Camera>().transform.right, Mathf.Lerp(0, diff, t));
			
			diff = Mathf.DeltaAngle (GetComponent<Camera>().transform.eulerAngles.y, targetYRotation);
			
			remainingRotation = diff;
			GetComponent<Camera>().transform.RotateAround(centerPoint, Vector3.up, Mathf.Lerp(0, diff, t));
			
			// Pulls targetZoom toward currentZoom so that zoom settles and holds during the
			// transition.
			targetZoom = Mathf.Lerp (targetZoom, currentZoom, t);
			
			yield return null;
		}
		mapViewTransitionIsRunning = false;
		targetZoom = currentZoom;
	}
	
	private Vector3 focusOnCameraPosition(Vector3 targetLocation)
	{
		// A horizontal plane at the camera's height and a ray from the target backward along the
		// view direction meet where the camera must sit to centre the target without changing its
		// height or angle.
		Plane gameReference = new Plane(Vector3.up, GetComponent<Camera>().transform.position);
		Ray ray = new Ray(targetLocation, -GetComponent<Camera>().transform.forward);
		float entry;
		gameReference.Raycast(ray, out entry);
		return ray.GetPoint(entry);
	}
	
	public void focusOn(Vector3 targetLocation)
	{
		GetComponent<Camera>().transform.position = focusOnCameraPosition(targetLocation);
	}
	
	public void panTo(Vector3 targetLocation)
	{
		stopLocksAndPans();
		animatePanToCoroutine = StartCoroutine (animatePanTo(targetLocation));
	}

	private void stopLocksAndPans()
	{
		stopLocks();
		if (this.animatePanToCoroutine != null)
		{
			StopCoroutine(animatePanToCoroutine);
		}
	}

	private void stopLocks()
	{
		if (this.lockedOnto != null)
		{
			this.lockedOnto = null;
			// Clearing a lock also forces underground mode off.
			GameController.Instance.park.forceDisableUndergroundMode();
		}
	}

	private IEnumerator animatePanTo(Vector3 targetLocation)
	{
		float t = 0;
		while(t < 1f) 
		{
			// t grows by one per second, and the lerp factor reaches at least 1 on the final
			// frame, so the camera lands on the target after about one second.
			t = t + Time.unscaledDeltaTime;
			GetComponent<Camera>().transform.position = Vector3.Lerp (GetComponent<Camera>().transform.position, 
			                                                          focusOnCameraPosition(targetLocation), (t));
			yield return null;
		}
	}

	public void lockOnto(GameObject lockedOnto)
	{
		// The person currently held by PersonPickUpTool cannot be locked onto.
		if (GameController.Instance.getActiveMouseTool() is PersonPickUpTool && (GameController.Instance.getActiveMouseTool() as PersonPickUpTool).pickedUpPerson.gameObject == lockedOnto) {
			return;
		}
			
		// Passing null clears the lock through stopLocks, which also turns underground mode off.
		if (lockedOnto == null) {
			stopLocks();
		}

		this.lockedOnto = lockedOnto;
	}

	private void followObject()
	{
		// A factor of 5·dt at 60 fps covers about 8% of the gap per call; underground mode is then
		// checked at the followed position.
		GetComponent<Camera>().transform.position = Vector3.Lerp (GetComponent<Camera>().transform.position, 
		                                                          focusOnCameraPosition(lockedOnto.transform.position), 5f * (Time.unscaledDeltaTime));

		GameController.Instance.park.checkForceEnableUndergroundMode(lockedOnto.transform.position);
	}
	
	public float getZoomPercentage()
	{
		// Gives 0 at minimum zoom and 1 at maximum, clamped between them.
		return Mathf.InverseLerp (getActualMinZoom(), getActualMaxZoom(), currentZoom);
	}

	public void updateAudioMix()
	{
		BGMusicController.Instance.setZoomLevel(getZoomPercentage());
	}

	private Vector3 getCameraFocusPoint()
	{
		if(lockedOnto != null)
		{
			return lockedOnto.transform.position;
		}
		
		// Do a raycast into the world through the screen center
		Ray mouseRay = controlledCamera.ScreenPointToRay (new Vector3(Screen.width / 2, Screen.height / 2, 0));
		RaycastHit hit;
		if(Physics.Raycast(mouseRay, out hit, float.MaxValue, 1 << 12))
		{
			return hit.point;
		}
		Plane plane = new Plane(Vector3.up, new Vector3(0,3,0));	//assume y value of 3 since that should be the center of a centered person
		float entry;
		if(plane.Raycast(mouseRay, out entry))
		{
			return mouseRay.GetPoint(entry);
		}
		return new Vector3(0f, 0f, 0f);
	}

	public CameraSaveInfo getSaveInfo(){
		CameraSaveInfo saveInfo = new CameraSaveInfo();
		saveInfo.position = GetComponent<Camera>().transform.position;
		saveInfo.rotation = GetComponent<Camera>().transform.rotation;
		saveInfo.mapView = mapView;
		saveInfo.mapViewMapCameraYRotation = mapViewMapCameraYRotation;
		saveInfo.mapViewRegularCameraYRotation = mapViewRegularCameraYRotation;
		saveInfo.zoom = currentZoom;
		return saveInfo;
	}

	public void restoreFromSaveInfo(CameraSaveInfo saveInfo){
		// Near is reset because updateZoom derives the far plane from the current near plane, so
		// the restored clip planes then depend only on the saved zoom.
		controlledCamera.nearClipPlane = 1;
		GetComponent<Camera>().transform.position = saveInfo.position;
		GetComponent<Camera>().transform.rotation = saveInfo.rotation;
		mapView = saveInfo.mapView;
		mapViewMapCameraYRotation = saveInfo.mapViewMapCameraYRotation;
		mapViewRegularCameraYRotation = saveInfo.mapViewRegularCameraYRotation;
		currentZoom = saveInfo.zoom;
		// With current equal to target, updateZoom's lerp leaves zoom as it is and only places the
		// camera and recomputes the clip planes.
		targetZoom = saveInfo.zoom;
		updateZoom();
	}
}
