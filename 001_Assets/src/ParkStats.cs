/*
 * Draws a debug window of park time, staff and guest counts, and cleanliness and overall ratings;
 * a toggle adds the returning-guests debug output.
 */
using UnityEngine;

public class ParkStats : DebugWindow
{
    private bool showReturningGuests;

    protected override void drawUI()
    {
        GUILayout.Label("Time: " + ParkInfo.ParkTime, new GUILayoutOption[0]);
        GUILayout.Label("Staff: " + this.gameController.park.getEmployees().Count, new GUILayoutOption[0]);
        GUILayout.Label("Guests (curr.): " + this.gameController.park.getGuests().Count, new GUILayoutOption[0]);
        GUILayout.Label("Guests (left): " + this.gameController.park.parkInfo.guestsLeftCount, new GUILayoutOption[0]);
        GUILayout.Label("Guests (max): " + this.gameController.park.calculateMaxGuestCount(true), new GUILayoutOption[0]);
        GUILayout.Label("Park Rating", new GUILayoutOption[0]);
        // Ratings are multiplied by 100 for percent, so 0.85 shows as "85%". The float is
        // concatenated unformatted, so extra digits can appear.
        GUILayout.Label("Cleanliness: " + this.gameController.park.parkInfo.RatingCleanliness * 100f + "%", new GUILayoutOption[0]);
        GUILayout.Label("Overall: " + this.gameController.park.parkInfo.getOverallRating() * 100f + "%", new GUILayoutOption[0]);
        this.showReturningGuests = GUILayout.Toggle(this.showReturningGuests, "Show returning guests", new GUILayoutOption[0]);
        // returningGuests.drawDebug runs only while the toggle is on, inside this window's scroll
        // view.
        if (!this.showReturningGuests)
            return;
        this.gameController.park.returningGuests.drawDebug();
    }

    public override string getName()
    {
        return "Park Stats";
    }
}
