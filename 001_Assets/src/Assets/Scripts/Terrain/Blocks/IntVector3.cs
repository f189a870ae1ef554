/*
 * An integer grid coordinate with component-wise arithmetic, value equality and an implicit
 * conversion to Unity's float Vector3. Matching == with Equals and GetHashCode makes it usable as
 * a dictionary or set key.
 */
using UnityEngine;

// A whole-numbered grid position (x, z = tile, y = height level), e.g. Block.intPosition.
public struct IntVector3
{
    public int x;
    public int y;
    public int z;

    public static readonly IntVector3 up = new IntVector3(0, 1, 0);
    public static readonly IntVector3 forward = new IntVector3(0, 0, 1);
    public static readonly IntVector3 back = new IntVector3(0, 0, -1);
    public static readonly IntVector3 left = new IntVector3(-1, 0, 0);
    /// <summary>
    /// left and right step along x, forward and back along z, up along y.
    /// </summary>
    public static readonly IntVector3 right = new IntVector3(1, 0, 0);

    public IntVector3(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// Example: right · left = (1)(−1) = −1 for opposite directions, and right · forward = 0 for
    /// perpendicular ones.
    /// </summary>
    public static int Dot(IntVector3 a, IntVector3 b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public static IntVector3 operator +(IntVector3 a, IntVector3 b)
    {
        return new IntVector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static IntVector3 operator -(IntVector3 a, IntVector3 b)
    {
        return new IntVector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static IntVector3 operator -(IntVector3 a)
    {
        return new IntVector3(-a.x, -a.y, -a.z);
    }

    public static bool operator ==(IntVector3 a, IntVector3 b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(IntVector3 a, IntVector3 b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Implicit, so grid positions pass where Vector3 is expected without a cast; each int becomes
    /// a float exactly up to 2^24.
    /// </summary>
    public static implicit operator Vector3(IntVector3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    public override bool Equals(object obj)
    {
        // Uses the same component comparison as ==, so Equals and the operators always agree.
        return obj is IntVector3 && this == (IntVector3)obj;
    }

    public override int GetHashCode()
    {
        // Each component is multiplied by a large constant and the results are XORed. The
        // multiplications wrap on overflow in the default unchecked context, and equal vectors
        // always hash alike.
        return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ", " + z + ")";
    }
}
