/*
 * Debug window that draws a bar chart of how many guests accept each intensity from 0.0 to 1.0, in
 * steps of 0.1.
 */
using UnityEngine;

public class DebugInformationGuests : DebugWindow
{
    protected override void drawUI()
    {
        int[] intensityCounts = new int[11];
        System.Collections.Generic.IList<Guest> guests = gameController.park.getGuests();
        int totalGuestCount = 0;

        for (int i = 0; i < 11; i++)
        {
            float intensity = i / 10.0f;
            for (int j = 0; j < guests.Count; j++)
            {
                // A guest is counted in every bucket inside its inclusive range; for example, a
                // range of 0.25 to 0.55 counts in 0.3, 0.4 and 0.5.
                if (guests[j].MinIntensity <= intensity && guests[j].MaxIntensity >= intensity)
                {
                    intensityCounts[i]++;
                    totalGuestCount++;
                }
            }
        }

        GUILayout.Label("Intensity distribution");

        for (int i = 0; i < 11; i++)
        {
            // Bar width is the bucket's share of all bucket entries, not of distinct guests, times
            // 1000 pixels.
            GUILayout.Box((i / 10.0f).ToString() + ": " + intensityCounts[i].ToString(), GUILayout.Width((float)intensityCounts[i] / (float)totalGuestCount * 1000));
        }
    }

    public override string getName()
    {
        return "Guests Info";
    }
}
