using UnityEngine;

// Holds the culling groups whose visibility is checked against the camera that currently renders the park.
public class CullingGroupManager
{
	private static CullingGroupManager __instance;

	public static CullingGroupManager Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = new CullingGroupManager();
			}
			return __instance;
		}
	}

	public readonly CullingChangeListenersGroup treeCulling = new CullingChangeListenersGroup();

	public void setTargetCamera(Camera camera)
	{
		treeCulling.setTargetCamera(camera);
	}

	public static void cleanup()
	{
		if (__instance != null)
		{
			__instance.treeCulling.Dispose();
			__instance = null;
		}
	}
}
