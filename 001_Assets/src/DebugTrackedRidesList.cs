/*
 * Draws a debug window listing each tracked ride among the park's attractions with its excitement,
 * intensity and nausea ratings; a ride's name button moves the camera to that ride's focus point.
 */
using UnityEngine;

public class DebugTrackedRidesList : DebugWindow
{
    protected override void drawUI()
    {
        foreach (Attraction attraction in this.gameController.park.getAttractions())
        {
            // Attractions that are not tracked rides give null here and are skipped.
            TrackedRide trackedRide = attraction as TrackedRide;
            if (trackedRide != null)
            {
                if (GUILayout.Button(attraction.getCustomizedName(), new GUILayoutOption[0]))
                    this.gameController.cameraController.focusOn(trackedRide.getCameraFocusPoint());
                GUILayout.Label(trackedRide.getName(), new GUILayoutOption[0]);
                GUILayout.Label("Excitement: " + trackedRide.getExcitementRating(), new GUILayoutOption[0]);
                GUILayout.Label("Intensity: " + trackedRide.getIntensityRating(), new GUILayoutOption[0]);
                GUILayout.Label("Nausea: " + trackedRide.getNauseaRating(), new GUILayoutOption[0]);
                GUILayout.Space(20f);
            }
        }
    }

    public override string getName()
    {
        return "Tracked Rides List";
    }
}
