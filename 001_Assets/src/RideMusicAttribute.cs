using UnityEngine;

// Marks a string field that holds the reference name of a song from the ride jukebox.
public class RideMusicAttribute : PropertyAttribute
{
    public RideMusicAttribute()
    {
    }
}
