/*
 * Wall decoration that stands on one side of a terrain tile and blocks crossing on the sides set
 * in blockedSides. The side it stands on is derived from its forward direction, and blockedSides
 * is rotated by that side whenever it is queried. Initialize (outside previews) and onKill add it
 * to or remove it from the park's wall list. Both then ask the path block on its tile to
 * recalculate connections, or, when there is none, the blocks across its blocked sides.
 */
using UnityEngine;

public class Wall : Deco
{
    [EnumFlags]
    public BlockedSide blockedSides;
    private int builtOnSide;
    public bool removeAdjacentHandrails = true;

    [System.Flags]
    public enum BlockedSide
    {
        Back = 1,
        Right = 2,
        Forward = 4,
        Left = 8
    }

    /// <summary>
    /// A wall on side s spans corners s and (s+1)%4 of this list.
    /// </summary>
    protected static Vector3[] cornerPositions =
    {
        Vector3.zero,
        Vector3.right,
        Vector3.right + Vector3.forward,
        Vector3.forward
    };

    public Wall( )
    {
    }

    protected override void Reset( )
    {
        base.Reset( );
        // New components block only the Back side, before rotation by builtOnSide.
        blockedSides = BlockedSide.Back;
    }

    public override void Initialize( )
    {
        base.Initialize( );
        updateBuiltOnSide( );
        if ( !isPreview )
        {
            gameController.park.walls.add( this );
            notifyBlock( );
        }
    }

    protected override void onKill( )
    {
        base.onKill( );
        gameController.park.walls.remove( this );
        notifyBlock( );
    }

    private void notifyBlock( )
    {
        if ( isPreview )
        {
            return;
        }

        // Y is rounded to the nearest whole level to find the path block at the wall's height.
        var block1 = gameController.park.blockData.getBlock( getTileX( ), Mathf.RoundToInt( transform.position.y ),
            getTileZ( ) );
        if ( block1 != null )
        {
            block1.recalculateConnections( );
        }
        else
        {
            // With no block on the wall's own tile, the neighbours across each blocked side are
            // refreshed instead, unless removeAdjacentHandrails is false.
            if ( !removeAdjacentHandrails )
            {
                return;
            }

            for ( var side = 0; side <= 3; ++side )
            {
                if ( !isSideBlocked( side ) )
                {
                    continue;
                }

                // Steps by the negated Walls.wallSideForwards entry for this side to reach the
                // neighbouring tile.
                var wallSideForward = -Walls.wallSideForwards[side];
                var block2 = gameController.park.blockData.getBlock( getTileX( ) + wallSideForward.x,
                    Mathf.RoundToInt( transform.position.y ), getTileZ( ) + wallSideForward.z );
                if ( block2 != null )
                {
                    block2.recalculateConnections( );
                }
            }
        }
    }

    /// <summary>
    /// Hook for subclasses; a plain wall does nothing when nearby walls change.
    /// </summary>
    public virtual void onNearbyWallChanged( )
    {
    }

    /// <summary>
    /// Returns the index, in this wall's numbering, of the single end corner it shares with other,
    /// or -1 when it shares none or both. Example: this wall on side 0 spans corners 0 and 1, and
    /// other on side 1 of the same tile spans 1 and 2. Only corner 1 matches, so the result is 1.
    /// </summary>
    public int getSharedCornerWith( Wall other )
    {
        int builtOnSide1 = getBuiltOnSide( );
        int index1 = builtOnSide1;
        int index2 = ( builtOnSide1 + 1 ) % 4;
        Vector3 cornerPosition1 = getCornerPosition( index1 );
        Vector3 cornerPosition2 = getCornerPosition( index2 );
        int builtOnSide2 = other.getBuiltOnSide( );
        int index3 = builtOnSide2;
        int index4 = ( builtOnSide2 + 1 ) % 4;
        Vector3 cornerPosition3 = other.getCornerPosition( index3 );
        Vector3 cornerPosition4 = other.getCornerPosition( index4 );
        // Unity's Vector3 == is an approximate comparison, so corner points that differ only by
        // tiny float error still match.
        bool firstCornerShared = cornerPosition1 == cornerPosition3 || cornerPosition1 == cornerPosition4;
        bool secondCornerShared = cornerPosition2 == cornerPosition3 || cornerPosition2 == cornerPosition4;
        if ( firstCornerShared && secondCornerShared )
        {
            return -1;
        }

        if ( firstCornerShared )
        {
            return index1;
        }

        return secondCornerShared ? index2 : -1;
    }

    public virtual int getTileX( )
    {
        return Mathf.FloorToInt( transform.position.x );
    }

    public virtual int getTileZ( )
    {
        return Mathf.FloorToInt( transform.position.z );
    }

    public int getBuiltOnSide( )
    {
        return builtOnSide;
    }

    public bool isSideBlocked( int side )
    {
        // Rotates the 4-bit mask left by builtOnSide and wraps the top bits around. Example: Right
        // (2) with builtOnSide 3 gives 16 | 1 = 17, so side 0 counts as blocked. Bits above bit 3
        // are left over, but only sides 0 to 3 are tested.
        int rotatedBlockedSides = ( (int)blockedSides << builtOnSide ) | ( (int)blockedSides >> ( 4 - builtOnSide ) );
        return ( rotatedBlockedSides & ( 1 << side ) ) != 0;
    }

    protected void updateBuiltOnSide( )
    {
        builtOnSide = recalculateBuiltOnSide( );
    }

    /// <summary>
    /// Facing +x gives 3, -x gives 1, +z gives 0 and -z gives 2. An exact diagonal like (0.7, 0,
    /// 0.7) passes the x test first and gives 3. Any direction within ±0.5 on both axes falls back
    /// to 0.
    /// </summary>
    private int recalculateBuiltOnSide( )
    {
        float rightDot = Vector3.Dot( transform.forward, Vector3.right );
        if ( (double)rightDot > 0.5 )
        {
            return 3;
        }

        if ( (double)rightDot < -0.5 )
        {
            return 1;
        }

        float dot = Vector3.Dot( transform.forward, Vector3.forward );
        if ( (double)dot > 0.5 )
        {
            return 0;
        }

        return (double)dot < -0.5 ? 2 : 0;
    }

    /// <summary>
    /// Corners come from the terrain tile's corner points, so the wall ends follow the ground.
    /// </summary>
    protected virtual Vector3 getCornerPosition( int cornerIndex )
    {
        return gameController.park.getTerrain( getTileX( ), getTileZ( ) ).CornerPoints[cornerIndex];
    }
}
