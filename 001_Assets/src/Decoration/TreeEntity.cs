/*
 * Tree decoration whose renderers are shown and hidden by a shared tree culling group. Initialize
 * stores the rotation for saving and adds wind sway to loaded trees. For non-preview trees it also
 * registers a listener whose bounding sphere is sized from the largest extent of the first child
 * renderer. Each visibility change then switches every cached MeshRenderer and the wind sway on or
 * off. The listener is removed on destroy, except while the game is quitting.
 */
using UnityEngine;

public class TreeEntity : Deco
{
    private Quaternion serializedRotation;
    private CullingChangeListener cullingChangeListener;
    private WindSway windSway;
    private MeshRenderer[] renderers;

    public TreeEntity( )
    {
    }

    protected override void Awake( )
    {
        base.Awake( );
        // Cached once here, so setVisible never reaches renderers created after Awake.
        renderers = GetComponentsInChildren<MeshRenderer>( );
    }

    public override void Initialize( )
    {
        base.Initialize( );
        // getRotationForSerialization returns this value captured at Initialize, not the live
        // rotation.
        serializedRotation = transform.rotation;
        if ( isDeserialized )
        {
            windSway = gameObject.AddComponent<WindSway>( );
        }

        if ( isPreview )
        {
            return;
        }

        var renderer = GetComponentInChildren<Renderer>( );
        // The radius is the largest half-extent of the world bounds, so extents (0.5, 3, 0.8) give
        // a radius of 3.
        float boundingRadius = Mathf.Max( Mathf.Max( renderer.bounds.extents.x, renderer.bounds.extents.y ),
            renderer.bounds.extents.z );
        cullingChangeListener = CullingGroupManager.Instance.treeCulling.addCullingChangeListener( onVisibilityChanged );
        cullingChangeListener.boundingSphere = new BoundingSphere( renderer.bounds.center, boundingRadius );
        // Applies the current culling state at once instead of waiting for the first change
        // callback.
        setVisible( cullingChangeListener.visible );
    }

    protected override void OnDestroy( )
    {
        base.OnDestroy( );
        if ( GameController.Instance.isQuittingGame )
        {
            return;
        }

        CullingGroupManager.Instance.treeCulling.removeCullingChangeListener( cullingChangeListener );
    }

    public override void startAnimateSpawn( Vector3 ghostVelocity )
    {
        gameObject.AddComponent<GrowAnimator>( );
        ShockwaveController.Instance.addShockwave( transform.position, 0.2f );
        windSway = gameObject.AddComponent<WindSway>( );
        // The placement velocity goes to the sway, so a newly planted tree starts with that
        // motion.
        windSway.shockwaveVelocity = ghostVelocity;
    }

    public override Quaternion getRotationForSerialization( )
    {
        return serializedRotation;
    }

    private void setVisible( bool visible )
    {
        foreach ( var renderer in renderers )
        {
            renderer.enabled = visible;
        }

        if ( windSway == null )
        {
            return;
        }

        windSway.enabled = visible;
    }

    private void onVisibilityChanged( bool isVisible )
    {
        setVisible( isVisible );
    }
}
