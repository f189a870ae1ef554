/*
 * Decoration that shows one randomly chosen model from variantGOs as a child. The chosen index is
 * serialized, so a new instance rolls it in Initialize while a loaded one reuses the saved value.
 * Previews always show variant 0.
 */
using UnityEngine;

public class VariantsDeco : Deco, IOnPreviewRendered
{
    public GameObject[] variantGOs;
    [Serialized]
    private int variant;

    public VariantsDeco( )
    {
    }

    public void onPreviewRendered( )
    {
        instantiateVariant( 0 );
    }

    public override void Initialize( )
    {
        base.Initialize( );
        if ( !isDeserialized )
        {
            // The int overload of Random.Range excludes the maximum, giving 0 to Length-1.
            variant = Random.Range( 0, variantGOs.Length );
        }

        instantiateVariant( variant );
    }

    private void instantiateVariant( int variantNr )
    {
        var gameObject = Instantiate( variantGOs[variantNr] );
        gameObject.transform.parent = transform;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
    }
}
