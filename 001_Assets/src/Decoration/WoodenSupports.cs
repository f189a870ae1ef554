/*
 * Decoration that puts a wooden support under itself. Previews and dontSerialize instances only
 * attach a copy of the support prefab's first model. Placed ones spawn a SupportWooden at the
 * floored tile, one unit above this object, with fixed crossing settings, then parent it here and
 * initialize it.
 */
using UnityEngine;

public class WoodenSupportsDeco : Deco, IOnPreviewRendered
{
    public GameObject supportGO;

    public WoodenSupportsDeco( )
    {
    }

    public void onPreviewRendered( )
    {
        var gameObject = Instantiate( supportGO.GetComponent<SupportWooden>( ).supportGOs[0] );
        gameObject.transform.parent = transform;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
    }

    public override void Initialize( )
    {
        base.Initialize( );
        if ( dontSerialize )
        {
            onPreviewRendered( );
        }
        else
        {
            var component = Instantiate( supportGO ).GetComponent<SupportWooden>( );
            component.x = Mathf.FloorToInt( transform.position.x );
            component.y = transform.position.y + 1f;
            component.z = Mathf.FloorToInt( transform.position.z );
            // 15 has all four low bits set.
            component.crossedSides = 15;
            component.setRotationFromCrossedSides = false;
            component.transform.parent = transform;
            component.transform.localPosition = Vector3.zero;
            component.transform.localRotation = Quaternion.identity;
            component.Initialize( );
        }
    }
}
