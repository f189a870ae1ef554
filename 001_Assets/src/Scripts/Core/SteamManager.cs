using Steamworks;
using UnityEngine;

// Starts the Steam API once for the whole session; without a running Steam the game goes on without its features.
public class SteamManager : MonoBehaviour
{
	private static SteamManager __instance;

	private bool initialized;

	public static bool Initialized
	{
		get
		{
			if (__instance == null)
			{
				GameObject go = new GameObject("SteamManager");
				DontDestroyOnLoad(go);
				__instance = go.AddComponent<SteamManager>();
			}
			return __instance.initialized;
		}
	}

	private void Awake()
	{
		initialized = SteamAPI.IsSteamRunning() && SteamAPI.Init();

		if (!initialized)
		{
			Debug.Log("Steam is not available, Steam features are disabled.");
		}
	}
}
