/*
 * Base for guest-only behaviours; Awake caches the person cast to Guest.
 */
using UnityEngine;

public abstract class GuestBehaviour : PersonBehaviour
{
	protected Guest guest;

	protected override void Awake()
	{
		base.Awake();
		guest = (Guest) person;
	}
}
