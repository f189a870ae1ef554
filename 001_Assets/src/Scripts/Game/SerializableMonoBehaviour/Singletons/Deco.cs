/*
 * Base class for placeable decorations, saved with position and rotation. It supplies the builder
 * used to place decorations and picks a spawn animator from spawnAnimation. Availability depends
 * on research of researchPackage, unless there is no scenario or the park is a sandbox. Loading
 * saves older than version 16 corrects the orientation or position of a few named pieces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializedPosition]
[SerializedRotation]
public class Deco : BuildableObject, IResearchable
{
    public bool buildOnGrid;

    [DecoResearchCategoryProperty]
    public string researchPackage = "uncategorized";
    public SpawnAnimation spawnAnimation;
    public float heightChangeDelta = 0.25f;
    /// <summary>
    /// 4096 is bit 12, so the mask selects a single layer.
    /// </summary>
    public LayerMask buildOnLayerMask = 4096;
    public float defaultGridSubdivision = 1f;
    public bool defaultSnapToGridCenter = true;

    public Deco()
    {
    }

    protected override void Reset( )
    {
        base.Reset( );
        // New components default to allowing automatic removal.
        canAutoRemove = true;
    }

    /// <summary>
    /// GrowNoY starts with zero width and depth at full height, and GrowOnlyY does the reverse.
    /// Only WiggleDrop uses ghostVelocity. Subclasses override this to replace the choice.
    /// </summary>
    public virtual void startAnimateSpawn( Vector3 ghostVelocity )
    {
        switch ( spawnAnimation )
        {
        case SpawnAnimation.Drop:
            gameObject.AddComponent<DropAnimator>( );
            break;
        case SpawnAnimation.Grow:
            gameObject.AddComponent<GrowAnimator>( );
            break;
        case SpawnAnimation.GrowNoY:
            var growAnimator1 = gameObject.AddComponent<GrowAnimator>( );
            growAnimator1.startScale = new Vector3( 0.0f, 1f, 0.0f );
            break;
        case SpawnAnimation.GrowOnlyY:
            var growAnimator2 = gameObject.AddComponent<GrowAnimator>( );
            growAnimator2.startScale = new Vector3( 1f, 0.0f, 1f );
            break;
        case SpawnAnimation.WiggleDrop:
            WiggleDropAnimator wiggleDropAnimator = gameObject.AddComponent<WiggleDropAnimator>( );
            wiggleDropAnimator.ghostVelocity = ghostVelocity;
            break;
        }
    }

    public override bool canBeSelected( )
    {
        // Decorations cannot be selected while the park's scenery is hidden.
        return base.canBeSelected( ) && !gameController.park.hideSceneryEnabled;
    }

    public override Builder instantiateBuilder( )
    {
        var builderInstance = Instantiate( ScriptableSingleton<AssetManager>.Instance.decoBuilderGO );
        // The builder receives this prefab instance as the object it will place.
        builderInstance.builtObjectGO = this;
        return builderInstance;
    }

    public virtual void onPositionedForPreview( )
    {
    }

    public override void deserialize( SerializationContext context, Dictionary<string, object> values )
    {
        base.deserialize( context, values );
        // Only saves older than version 16 are corrected; newer saves load as stored.
        if ( context.header.savegameVersion >= 16 )
        {
            return;
        }
        var flippedReferenceNames = new[]
        {
            "WallGenericWindowWide", "WallGenericWindowRounded", "WallGenericWindowRound", "WallGenericWindowPill",
            "WallGenericWindowMoon", "WallGenericWindow", "WallGenericHalf", "WallGenericDoorRound", "WallGenericDoor",
            "WallGenericArchTop", "WallGenericArchRound", "WallGenericArchPole", "WallGenericArch",
            "RoofGenericSlopeSingle", "RoofGenericFlatQuarter", "RoofGenericFlatHalf", "RoofGenericFlat",
            "BorderGenericWallArch", "BlockGenericQuarter"
        };
        if ( Array.IndexOf( flippedReferenceNames, getReferenceName( ) ) >= 0 )
        {
            // Listed pieces are turned 180 degrees by reversing their forward direction.
            transform.forward = -transform.forward;
        }

        if ( getReferenceName( ) == "RoofSpookySlopeHalfCorner" )
        {
            // This piece is turned a quarter turn around the vertical axis instead.
            transform.Rotate( 0.0f, 90f, 0.0f );
        }

        if ( getReferenceName( ) != "WallGenericSlopeHalf" )
        {
            return;
        }
        // This piece is moved one unit along its forward direction.
        var shiftedPosition = transform.position;
        shiftedPosition += transform.forward;
        transform.position = shiftedPosition;
    }

    public enum SpawnAnimation
    {
        Drop,
        Grow,
        GrowNoY,
        GrowOnlyY,
        WiggleDrop
    }

    public ResearchCategoryType getResearchCategory( )
    {
        return ResearchCategoryType.DECO;
    }

    public string getResearchReferenceName( )
    {
        return researchPackage;
    }

    public string getResearchName( )
    {
        // The package key is also the translation key for the display name.
        return I18N.GetString( researchPackage );
    }

    public override bool isAvailable( )
    {
        // Available when the base allows it and either no scenario is set, research has unlocked
        // researchPackage, or the park is a sandbox.
        return base.isAvailable( ) && ( GameController.Instance.park.scenario == null ||
                                        GameController.Instance.park.scenario.research
                                            .isUnlocked( getResearchReferenceName( ) ) ||
                                        GameController.Instance.park.isSandbox );
    }

    public override IEnumerable<String> extractString( )
    {
        foreach ( var s in base.extractString( ) )
        {
            yield return s;
        }

        // The research package key is yielded after the base strings, so it appears among the
        // extracted strings.
        yield return researchPackage;
    }
}
