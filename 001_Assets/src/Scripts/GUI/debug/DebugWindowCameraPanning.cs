/*
 * Debug window for camera shots that stores up to two Main Camera positions, moves the camera from
 * the first to the second over a set number of seconds, and can orbit the camera around the point
 * it looks at. The panel's follow button and the F key in Update both start the same coroutine,
 * and each new start cancels the running one. A toggle, read every frame, picks linear or
 * Hermite-eased movement. The orbit runs on every Update while its own toggle is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraPanning : DebugWindow
{
    private class CameraPosition
    {
        public Vector3 position;
    }

    private List<CameraPosition> cameraPositions = new List<CameraPosition>();

    List<Segment> segments;
    /// <summary>
    /// Pan length in seconds, edited as text in the panel.
    /// </summary>
    private int duration = 5; // 5 seconds
    private Coroutine animationCoroutine;

    private const float smoothing = 0.5f;
    private bool hermite = false;
    private bool rotate = false;
    /// <summary>
    /// Degrees turned per Update call, so the orbit speed depends on the frame rate.
    /// </summary>
    private float cameraRotationSpeed = .1f;

    protected override void drawUI()
    {
        for (int i = 0; i < cameraPositions.Count; i++)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Position " + i);
            if (GUILayout.Button("Delete"))
            {
                cameraPositions.RemoveAt(i);
            }
            if (GUILayout.Button("Show"))
            {
                UnityEngine.Camera.main.transform.position = cameraPositions[i].position;
            }
            GUILayout.EndHorizontal();
        }
        // Recording stops at two positions, the only count the pan uses.
        if (cameraPositions.Count < 2 && GUILayout.Button("Add camera position"))
        {
            CameraPosition newPosition = new CameraPosition();
            newPosition.position = UnityEngine.Camera.main.transform.position;
            cameraPositions.Add(newPosition);
        }
        GUILayout.Label("Pan duration (seconds)");
        // TryParse writes 0 into duration when the text is not a whole number, for example an
        // emptied field.
        int.TryParse(GUILayout.TextField(duration.ToString()), out duration);
        hermite = GUILayout.Toggle(hermite, "Smooth acc/deceleration");
        if (cameraPositions.Count == 2 && GUILayout.Button("Follow path (\"F\")"))
        {
            startFollowing();
        }

        GUILayout.Space(20);
        rotate = GUILayout.Toggle(rotate, "Rotate");
        GUILayout.Space(20);

        GUILayout.Label("Zoom: " + TextUtility.formatNumber(GameController.Instance.cameraController.getZoomPercentage(), 2));
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F))
        {
            startFollowing();
        }

        if (rotate)
        {
            smoothRotateCamera();
        }
    }

    private void startFollowing()
    {
        if (cameraPositions.Count != 2)
        {
            return;
        }

        // Stopping the running pan first keeps two coroutines from writing the camera position in
        // the same frame.
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }
        animationCoroutine = StartCoroutine(animateFollowPath());
    }

    private IEnumerator animateFollowPath()
    {
        float t = 0;

        while (t < 1)
        {
            // Each frame adds its share of the duration: at 5 seconds and 60 frames per second
            // that is about 0.0033, so the pan takes about 300 frames. Clamp01 makes the last step
            // land exactly on 1.
            t = Mathf.Clamp01(t + Time.deltaTime / duration);
            float p = t;
            if (hermite)
            {
                // Hermite eases in and out, so the camera starts and stops slowly instead of
                // moving at constant speed.
                p = Mathfx.Hermite(0, 1, t);
            }
            // Positions are read every frame, and the final step puts the camera exactly on the
            // second recorded position.
            Camera.main.transform.position = Vector3.Lerp(cameraPositions[0].position, cameraPositions[1].position, p);

            yield return null;
        }
    }

    private void constructPathSegments()
    {
        segments = new List<Segment>();
        if (cameraPositions.Count == 2)
        {
            Segment segment;
            // just one segment
            segment = new Segment();
            segment.p0 = cameraPositions[0].position;
            segment.p1 = segment.p0;
            segment.p3 = cameraPositions[1].position;
            segment.p2 = segment.p3;
            segments.Add(segment);
        }
        else
        {
            List<Vector3> t = new List<Vector3>();
            for (int i = 0; i < cameraPositions.Count - 2; i++)
            {
                float leftDistance = Vector3.Distance(cameraPositions[i].position, cameraPositions[i + 1].position);
                float rightDistance = Vector3.Distance(cameraPositions[i + 1].position, cameraPositions[i + 2].position);

                float leftPercentageOfDistance = 0.5f * leftDistance / (leftDistance + rightDistance);
                float rightPercentageOfDistance = 0.5f - leftPercentageOfDistance;

                t.Add(cameraPositions[i + 1].position + leftPercentageOfDistance * (cameraPositions[i].position - cameraPositions[i + 2].position));
                t.Add(cameraPositions[i + 1].position - rightPercentageOfDistance * (cameraPositions[i].position - cameraPositions[i + 2].position));
            }
            for (int i = 1; i < cameraPositions.Count - 2; i++)
            {
                Segment segment;
                segment = new Segment();
                segment.p0 = cameraPositions[i].position;
                segment.p1 = t[2 * i - 1];
                segment.p2 = t[2 * i];
                segment.p3 = cameraPositions[i + 1].position;
                segments.Add(segment);
            }
        }
    }

    private void smoothRotateCamera()
    {
        // The orbit center is recomputed every frame, so it follows whatever is under the screen
        // center.
        Vector3 rotationCenter = getCameraFocusPoint();

        Camera.main.transform.RotateAround(rotationCenter, Vector3.up, cameraRotationSpeed);
    }

    private Vector3 getCameraFocusPoint()
    {
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        RaycastHit hit;
        // Casts from the screen center against layer 12 only, with no distance limit.
        if (Physics.Raycast(ray, out hit, float.MaxValue, 1 << 12))
        {
            return hit.point;
        }

        // Without a hit, the ray is intersected with the horizontal plane at height 3. If the ray
        // also misses that plane, the origin is used.
        Plane plane = new Plane(Vector3.up, new Vector3(0, 3, 0));
        float distance;
        if (plane.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }
        return Vector3.zero;
    }

    public override string getName()
    {
        return "Camera Panning";
    }
}
