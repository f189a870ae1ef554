/*
 * Opens the Workshop legal agreement in the Steam overlay when clicked, only if Steam is
 * initialized.
 */
using UnityEngine;
using Steamworks;

public class SteamWorkshopProviderSpecificContent : MonoBehaviour
{
    public void onClickTermsOfService()
    {
        if (!SteamManager.Initialized)
            return;
        
        SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
    }
}
