/*
 * Adapts the generic station cycle to one FlatRide. Each hook forwards to the ride, passing this
 * controller where the ride needs the station's exit or guest handling.
 */
using UnityEngine;

public class FlatRideStationController : StationController
{
	private FlatRide flatRide;

	public FlatRideStationController()
	{
	}

	/// <summary>
	/// The cast throws if the attraction is not a FlatRide; the field is set before the base
	/// initialization runs.
	/// </summary>
	public override void initialize(Attraction attraction)
	{
		flatRide = (FlatRide)attraction;
		base.initialize(attraction);
	}

	/// <summary>
	/// The base cycle always ticks, but the ride's own tick is skipped while this station waits for
	/// guests and the ride is closed.
	/// </summary>
	public override void tick()
	{
		base.tick();
		if (flatRide == null || (state == State.WAITING_FOR_ENTERING_GUESTS && flatRide.state == Attraction.State.CLOSED))
		{
			return;
		}

		flatRide.tick(this);
	}

	protected override bool canLetMoreGuestsIn()
	{
		return flatRide.canLetMoreGuestsIn();
	}

	protected override bool shouldLetGuestsOut()
	{
		return flatRide.shouldLetGuestsOut();
	}

	protected override void onStartRide()
	{
		flatRide.onStartRide();
	}

	protected override void onStopRide()
	{
		flatRide.onStopRide();
	}

	protected override void letGuestIn(Guest guest)
	{
		flatRide.letGuestIn(this, guest);
	}

	protected override bool letGuestsOut()
	{
		return flatRide.letGuestsOut(this);
	}

	protected override bool rideIsReadyForNewGuests()
	{
		return flatRide.rideIsReadyForNewGuests();
	}

	protected override bool restraintsOpened()
	{
		return flatRide.restraintsOpened();
	}

	protected override bool restraintsClosed()
	{
		return flatRide.restraintsClosed();
	}

	/// <summary>
	/// Keeps waiting while the ride is less full than its wait threshold; for example, at 0.25 full
	/// with a threshold of 0.5 it waits.
	/// </summary>
	protected override bool needsToWaitForMoreGuests()
	{
		return flatRide.getFillAmountPercentage() < flatRide.getFillAmountWaitPercentage();
	}

	protected override bool guestsAreOut()
	{
		return flatRide.guestsAreOut(this);
	}

	protected override bool shouldLetGuestsIn()
	{
		return flatRide.shouldLetGuestsIn(this);
	}
}
