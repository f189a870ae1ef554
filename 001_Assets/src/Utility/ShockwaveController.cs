using System.Collections.Generic;
using UnityEngine;

// Rings that travel outward over the ground from where something heavy landed; whatever the ring front
// passes in a frame gets pushed away from the origin (trees sway, birds fly off).
public class ShockwaveController : MonoBehaviour
{
	private const float speed = 10f;
	private const float range = 6f;

	private class Shockwave
	{
		public Vector3 origin;
		public float strength;
		public float previousRadius;
		public float radius;
	}

	private static ShockwaveController __instance;

	public static ShockwaveController Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = new GameObject("ShockwaveController").AddComponent<ShockwaveController>();
			}
			return __instance;
		}
	}

	private readonly List<Shockwave> shockwaves = new List<Shockwave>();
	private int advancedFrame = -1;

	public void addShockwave(Vector3 origin, float strength)
	{
		shockwaves.Add(new Shockwave { origin = origin, strength = strength });
	}

	public Vector3 getAccelerationVector(Vector3 position)
	{
		advance();
		Vector3 acceleration = Vector3.zero;
		foreach (Shockwave shockwave in shockwaves)
		{
			Vector3 direction = position - shockwave.origin;
			direction.y = 0;
			float distance = direction.magnitude;
			if (distance > 0.01f && distance >= shockwave.previousRadius && distance < shockwave.radius && distance < range)
			{
				acceleration += direction / distance * shockwave.strength * (1 - distance / range);
			}
		}
		return acceleration;
	}

	private void Update()
	{
		advance();
	}

	// every caller sees the same ring fronts in a frame, whether it asks before or after this Update
	private void advance()
	{
		if (advancedFrame == Time.frameCount)
		{
			return;
		}
		advancedFrame = Time.frameCount;

		for (int i = shockwaves.Count - 1; i >= 0; i--)
		{
			Shockwave shockwave = shockwaves[i];
			if (shockwave.radius >= range)
			{
				shockwaves.RemoveAt(i);
				continue;
			}
			shockwave.previousRadius = shockwave.radius;
			shockwave.radius += speed * Time.unscaledDeltaTime;
		}
	}
}
