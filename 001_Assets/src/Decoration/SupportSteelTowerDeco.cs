/*
 * Decoration that puts a steel tower support under itself. When dontSerialize is set, Initialize
 * only attaches a copy of the tower prefab's first support model, the same path onPreviewRendered
 * takes. Otherwise it spawns a full SupportSteelTower at this tile, parents it here and
 * initializes it.
 */
using UnityEngine;

public class SupportSteelTowerDeco : Deco, IOnPreviewRendered
{
    public GameObject supportGO;

    public SupportSteelTowerDeco( )
    {
    }

    public void onPreviewRendered( )
    {
        // Only the first entry of the prefab's supportGOs is used as the visual, and no
        // SupportSteelTower logic runs.
        var gameObject = Instantiate( supportGO.GetComponent<SupportSteelTower>( ).supportGOs[0] );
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
            var steelTower = Instantiate( supportGO ).GetComponent<SupportSteelTower>( );
            // x and z are floored to the tile, while y stays fractional and sits one unit above
            // this object.
            steelTower.x = Mathf.FloorToInt( transform.position.x );
            steelTower.y = transform.position.y + 1f;
            steelTower.z = Mathf.FloorToInt( transform.position.z );
            steelTower.transform.parent = transform;
            steelTower.transform.localPosition = Vector3.zero;
            steelTower.transform.localRotation = Quaternion.identity;
            steelTower.Initialize( );
        }
    }
}
