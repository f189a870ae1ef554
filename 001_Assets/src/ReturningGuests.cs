/*
 * Holds a capped pool of guests saved for later visits, with seeds used to reject duplicates.
 * Adding past the cap trims ordinary entries from the front, while favorites and guests with
 * experience notifications are kept. Retrieval removes a random entry. Only the guest list is a
 * ProtoMember; the seed set and the scan position are not part of the saved data.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

[ProtoContract]
public class ReturningGuests
{
    private const int maxReturningGuests = 500;

    [ProtoMember(1)] private List<ReturningGuest> returningGuests = new List<ReturningGuest>();

    /// <summary>
    /// Mirrors the seeds in returningGuests for duplicate checks; every add and removal updates
    /// both.
    /// </summary>
    private HashSet<int> returningGuestSeeds = new HashSet<int>();

    /// <summary>
    /// Entries before this index were already found protected, so trimming starts its scan here.
    /// </summary>
    private int firstRemovableIndex;

    public void addReturningGuest(Guest guest)
    {
        if (returningGuestSeeds.Contains(guest.seed))
            return;

        // Trimming starts only above 500. From 501 it removes two entries and stops at 499, so the
        // new guest brings the count to 500.
        if (returningGuests.Count > maxReturningGuests)
        {
            // remove returning guests from the start of the list, skipping favorites
            for (var i = this.firstRemovableIndex; i < returningGuests.Count; i++)
            {
                var item = returningGuests[i];
                if (!item.isFavorite && !item.triggerExperienceNotifications)
                {
                    returningGuests.RemoveAt(i);
                    returningGuestSeeds.Remove(item.seed);
                    // Steps back so the entry that shifted into slot i is checked next.
                    i--;

                    if (returningGuests.Count < maxReturningGuests)
                        break;
                }
                this.firstRemovableIndex = i + 1; // last checked index
            }
        }

        // not removable, since favorite or essential experience? -> don't add
        if (returningGuests.Count > maxReturningGuests && !guest.isFavorite &&
            !guest.triggerExperienceNotifications)
            return;

        // Guests reach here when the pool is within the cap, or when they are favorites or trigger
        // experience notifications.
        var returningGuest = new ReturningGuest();
        returningGuest.seed = guest.seed;
        returningGuest.uniqueID = guest.uniqueID;
        returningGuest.visits = guest.visits;
        returningGuest.isFavorite = guest.isFavorite;
        returningGuest.triggerExperienceNotifications = guest.triggerExperienceNotifications;
        returningGuest.forename = guest.forename;
        returningGuest.surname = guest.surname;
        returningGuest.nickname = guest.nickname;

        returningGuests.Add(returningGuest);
        returningGuestSeeds.Add(returningGuest.seed);
    }

    public ReturningGuest retrieveReturningGuest()
    {
        if (returningGuests.Count <= 0)
            return null;
        var index = UnityEngine.Random.Range(0, returningGuests.Count);

        // make sure it still has a removable item 
        this.firstRemovableIndex = Mathf.Min(firstRemovableIndex, index);

        // Removal shifts later entries down one, so the scan start is pulled back to keep every
        // unchecked entry reachable.
        var returningGuest = returningGuests[index];
        returningGuests.RemoveAt(index);
        returningGuestSeeds.Remove(returningGuest.seed);

        return returningGuest;
    }

    public void drawDebug()
    {
        foreach (var returningGuest in returningGuests)
        {
            GUILayout.Label(returningGuest.seed + " | " + returningGuest.forename + " " + returningGuest.surname);
        }
    }

    /// <summary>
    /// Saved snapshot of a guest. The ProtoMember numbers define the protobuf field tags, so
    /// existing numbers must stay as they are for saves to keep reading.
    /// </summary>
    [ProtoContract]
    public class ReturningGuest
    {
        [ProtoMember(1)] public int seed;
        [ProtoMember(2)] public int uniqueID = -1;
        [ProtoMember(3)] public int visits;
        [ProtoMember(4)] public bool isFavorite;
        [ProtoMember(5)] public bool triggerExperienceNotifications;

        [ProtoMember(6)] public string forename;
        [ProtoMember(7)] public string surname;
        [ProtoMember(8)] public string nickname;
    }
}
