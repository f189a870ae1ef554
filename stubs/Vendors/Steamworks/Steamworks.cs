// Stand-in for Steamworks.NET (Steam, the store's sign-in service): Steam is never running here, so SteamAPI reports
// that and the calls that need a running Steam fail as they do before Steam is initialized.
using System;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>
        /// Fixed here; Steamworks.NET asks the Steam client.
        /// </summary>
        public static bool IsSteamRunning() { return false; }
        public static bool Init() { return false; }

        internal static InvalidOperationException NotRunning() { return new InvalidOperationException("Steamworks is not initialized: Steam is not running."); }
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string url) { throw SteamAPI.NotRunning(); }
    }

    public static class SteamUtils
    {
        public static uint GetAppID() { throw SteamAPI.NotRunning(); }
    }
}
