/*
 * Decoration that always spawns with a wiggle-drop, passing the placement velocity and its own
 * plop particle prefab to the animator.
 */
using UnityEngine;

public class Rock : Deco
{
    public GameObject plopParticlesGO;

    public Rock( )
    {
    }

    public override void startAnimateSpawn( Vector3 ghostVelocity )
    {
        WiggleDropAnimator wiggleDropAnimator = gameObject.AddComponent<WiggleDropAnimator>( );
        wiggleDropAnimator.ghostVelocity = ghostVelocity;
        wiggleDropAnimator.plopParticlesGO = plopParticlesGO;
    }
}
