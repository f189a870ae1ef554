/*
 * Flag enums for a SQLite wrapper's table-creation options and database open modes, combined
 * bitwise through the [Flags] attribute.
 */
using System;

namespace SQLite4Unity3d
{
    [Flags]
    public enum CreateFlags
    {
        None         = 0,
        ImplicitPK   = 1,
        ImplicitIndex = 2,
        /// <summary>
        /// AllImplicit equals ImplicitPK | ImplicitIndex (1 | 2 = 3).
        /// </summary>
        AllImplicit  = 3,
        AutoIncPK    = 4
    }

}

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4,
        NoMutex = 0x8000, FullMutex = 0x10000, 
        SharedCache = 0x20000, PrivateCache = 0x40000,
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        /// <summary>
        /// 0x300000 is the two values above combined, so test it by equality, since
        /// HasFlag(ProtectionComplete) is also true for it.
        /// </summary>
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }
}
