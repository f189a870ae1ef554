/*
 * Asset listing the SupportLocation prefab and support prefabs, each with the minimum ground
 * height at which it may be picked.
 */
using UnityEngine;
using System;

public class SupportConfiguration : ScriptableObject
{
    public SupportLocation		supportLocationGO;
    public SupportSettings[]	supportSettings;
}

[Serializable]
public class SupportSettings
{
	public SupportTrackedRide	supportGO;
	public float				minimumHeightAboveGround;
}
