/*
 * Debug window showing a grid with one row per guest and one column per attraction. Each cell
 * gives the ride's gaugeInterest and calculateIntensityBracketMatch results for that guest,
 * formatted with TextUtility.formatNumber. The name buttons open the guest or ride info windows.
 */
using UnityEngine;
public class DebugRideInterests : DebugWindow
{
    protected override void drawUI()
    {
        GUILayout.BeginHorizontal();

        GUILayout.BeginVertical(GUILayout.Width(40));
        // Pushes the guest names down by the height of the ride header buttons so that the rows
        // line up.
        GUILayout.Space(22);
        foreach (Guest guest in gameController.park.getGuests())
        {
            if (GUILayout.Button(guest.getName()))
            {
                guest.onOpenInfoWindow();
            }
        }
        GUILayout.EndVertical();

        foreach (Attraction ride in gameController.park.getAttractions())
        {
            GUILayout.BeginVertical(GUILayout.Width(40));
            if (GUILayout.Button(ride.getCustomizedName()))
            {
                ride.onOpenInfoWindow();
            }
            foreach (Guest guest in gameController.park.getGuests())
            {
                GUILayout.Label(TextUtility.formatNumber(ride.gaugeInterest(guest), 2) + " / " + TextUtility.formatNumber(ride.calculateIntensityBracketMatch(guest), 2));
            }
            GUILayout.EndVertical();
        }

        GUILayout.EndHorizontal();
    }

    public override string getName()
    {
        return "Ride Interests";
    }

    protected override float getWidth()
    {
        return Screen.width - 200;
    }
}
