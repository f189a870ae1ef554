/*
 * Decoration that always spawns by growing upward from zero height over one second, in place of
 * Deco's animation choice.
 */
using UnityEngine;

public class Flowerbox : Deco
{
    public Flowerbox( )
    {
    }

    public override void startAnimateSpawn( Vector3 ghostVelocity )
    {
        var growAnimator = gameObject.AddComponent<GrowAnimator>( );
        growAnimator.startScale = new Vector3( 1f, 0.0f, 1f );
        growAnimator.duration = 1f;
    }
}
