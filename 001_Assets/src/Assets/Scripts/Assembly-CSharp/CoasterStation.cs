/*
 * Runs a ride station through a per-tick state machine: load queued guests, seat them, close
 * restraints, wait for linked stations and an optional state display, run the ride, then open
 * restraints and unload. Guests are added to and removed from the queue from outside, and tick
 * admits only the head of the queue. Subclasses supply the ride-specific checks through the
 * abstract hooks. Linked stations are kept in each other's lists, and none of them can start until
 * every station reachable through those links has reached a synchronisation state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public abstract class StationController : SerializedRawObject
{
	public delegate void OnQueueingGuestsChangedHandler();

	public enum State
	{
		WAITING_FOR_ENTERING_GUESTS,
		WAITING_FOR_GUESTS_SITTING,
		CLOSING_RESTRAINTS,
		WAITING_FOR_READY_TO_START,
		WAITING_FOR_SYNCHRONISATION,
		SYNCHRONISATION_COMPLETE,
		WAITING_FOR_STATE_DISPLAY,
		ACTIVE,
		OPENING_RESTRAINTS,
		WAITING_FOR_LEAVING_GUESTS
	}

	/// <summary>
	/// Seconds that must pass after the last guest boarded before shouldStartRideEarly can return
	/// true.
	/// </summary>
	private const float requiredWaitingTimeForNewGuests = 3.5f;

	[SerializedReference]
	private Attraction attraction;

	[SerializedReference]
	private Entrance entrance;

	[SerializedReference]
	private Exit exit;

	protected StationStateDisplay stationStateDisplay;

	/// <summary>
	/// Seconds spent in the loading phase since the last reset; compared against the attraction's
	/// minimum and maximum wait times.
	/// </summary>
	[System.NonSerialized]
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float waitTimer;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	protected State state;

	/// <summary>
	/// Exponential moving average of reported waiting times; see addWaitingTime.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float averageWaitingTime;

	public int stationIndex;

	private float timeSinceLastGuestEntered;

	/// <summary>
	/// Boarding order: index 0 is the next guest to be admitted.
	/// </summary>
	[System.NonSerialized]
	[SerializedReference]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public List<Person> queueingPeople = new List<Person>();

	/// <summary>
	/// Kept symmetric: each linked station also lists this one.
	/// </summary>
	[SerializedReference]
	protected List<StationController> synchronizedStations = new List<StationController>();

	public event OnQueueingGuestsChangedHandler OnQueueingGuestsChanged;

	protected abstract bool canLetMoreGuestsIn();

	protected abstract void onStartRide();

	protected abstract void onStopRide();

	protected abstract bool shouldLetGuestsOut();

	protected abstract void letGuestIn(Guest guest);

	protected abstract bool letGuestsOut();

	protected abstract bool rideIsReadyForNewGuests();

	protected abstract bool restraintsOpened();

	protected abstract bool restraintsClosed();

	protected abstract bool needsToWaitForMoreGuests();

	protected abstract bool guestsAreOut();

	protected abstract bool shouldLetGuestsIn();

	public virtual void initialize(Attraction attraction)
	{
		this.attraction = attraction;
		// A station restored in the ACTIVE state calls restraintsClosed once here; the returned
		// value is ignored.
		if (base.isDeserialized && state == State.ACTIVE)
		{
			restraintsClosed();
		}
	}

	public virtual void tick()
	{
		// With no attraction, or a closed attraction while loading, only the entrance gate is shut
		// and the state does not change.
		if (attraction == null || (state == State.WAITING_FOR_ENTERING_GUESTS && attraction.state == Attraction.State.CLOSED))
		{
			if (getEntrance() != null && getEntrance().attractionGate.opened)
			{
				getEntrance().attractionGate.close();
			}
		}
		else if (state == State.WAITING_FOR_ENTERING_GUESTS && rideIsReadyForNewGuests() && !attraction.canCurrentlyNotOperate())
		{
			_ = attraction.canCurrentlyNotOperate();
			// A station without an entrance skips boarding and goes straight to closing
			// restraints.
			if (getEntrance() == null)
			{
				changeState(State.CLOSING_RESTRAINTS);
				return;
			}
			if (!getEntrance().attractionGate.opened)
			{
				getEntrance().attractionGate.open();
			}
			bool canLetMoreGuests = canLetMoreGuestsIn();
			// At most one guest is admitted per tick, and only the head of the queue.
			if (canLetMoreGuests && queueingPeople.Count > 0)
			{
				Person person = queueingPeople[0];
				// A null head, or one not queueing for this station, is dropped and the tick ends;
				// the new head is tried on the next tick.
				if (person == null)
				{
					Debug.LogWarning("Got a null entry in the queueing people list! " + attraction);
					queueingPeople.RemoveAt(0);
					return;
				}
				QueueingBehaviour queueingBehaviour = person.currentBehaviour as QueueingBehaviour;
				if (queueingBehaviour == null || queueingBehaviour.StationController != this)
				{
					Debug.LogWarning("Next person in queue list isn't queueing at this station! Skip. " + attraction);
					queueingPeople.RemoveAt(0);
					return;
				}
				// The head is admitted only once it stands on the entrance block; until then it
				// blocks the queue.
				if (person.currentBlock == getEntrance())
				{
					if (person.Money >= attraction.entranceFee)
					{
						person.makePurchase(MonthlyTransactions.Transaction.RIDE_ADMISSION, attraction.entranceFee);
						attraction.transactionHistories.addTransaction(attraction.entranceFee);
						letGuestIn(person as Guest);
						timeSinceLastGuestEntered = 0f;
					}
					else
					{
						// A guest who cannot pay the fee is sent back to roaming instead of
						// boarding.
						person.instantlyChangeBehaviour<RoamingBehaviour>();
					}
				}
			}
			// Both timers advance on every loading tick, even when nobody boarded.
			waitTimer += Time.deltaTime;
			timeSinceLastGuestEntered += Time.deltaTime;
			// The minimum wait, when enabled, must pass first. After that the ride departs when it
			// is full, when the attraction is not OPENED, or when shouldStartRideEarly agrees.
			// With a 10 s minimum and a ride full after 4 s, it still departs at 10 s.
			if (!attraction.canHaveMinimumWaitTime || waitTimer >= attraction.minimumWaitTime)
			{
				if (!canLetMoreGuests || attraction.state != Attraction.State.OPENED || shouldStartRideEarly())
				{
					changeState(State.WAITING_FOR_GUESTS_SITTING);
				}
			}
		}
		else if (state == State.WAITING_FOR_GUESTS_SITTING)
		{
			if (getEntrance() != null && getEntrance().attractionGate.opened)
			{
				getEntrance().attractionGate.close();
			}
			bool allGuestsSitting = attraction.allGuestsSitting(this);
			// Restraints stuck open hold the station here.
			if (allGuestsSitting && attraction.getCondition() != Attraction.Condition.RESTRAINTS_STUCK_OPEN)
			{
				changeState(State.CLOSING_RESTRAINTS);
			}
		}
		else if (state == State.CLOSING_RESTRAINTS)
		{
			if (restraintsClosed())
			{
				changeState(State.WAITING_FOR_READY_TO_START);
			}
		}
		else if (state == State.WAITING_FOR_READY_TO_START)
		{
			if (isReadyToStart())
			{
				changeState(State.WAITING_FOR_SYNCHRONISATION);
			}
		}
		else if (state == State.WAITING_FOR_SYNCHRONISATION)
		{
			if (isWholeChainSynchronised())
			{
				changeState(State.SYNCHRONISATION_COMPLETE);
			}
		}
		else if (state == State.SYNCHRONISATION_COMPLETE)
		{
			// This state lasts one tick, so a peer ticked later in the same frame still counts
			// this station as ready.
			changeState(State.WAITING_FOR_STATE_DISPLAY);
		}
		else if (state == State.WAITING_FOR_STATE_DISPLAY)
		{
			// With no display the ride starts at once; otherwise isReady is polled each tick until
			// it returns true.
			if (stationStateDisplay == null || stationStateDisplay.isReady())
			{
				onStartRide();
				changeState(State.ACTIVE);
			}
		}
		else if (state == State.ACTIVE)
		{
			// Restraints stuck closed keep the ride ACTIVE.
			if (shouldLetGuestsOut() && attraction.getCondition() != Attraction.Condition.RESTRAINTS_STUCK_CLOSED)
			{
				onStopRide();
				changeState(State.OPENING_RESTRAINTS);
			}
		}
		else if (state == State.OPENING_RESTRAINTS)
		{
			// Defaults to true, so a station without an exit advances as soon as the restraints
			// are open.
			bool guestsLetOut = true;
			if (restraintsOpened())
			{
				if (getExit() != null)
				{
					guestsLetOut = letGuestsOut();
					if (!guestsAreOut() && attraction.state == Attraction.State.OPENED && !getExit().attractionGate.opened)
					{
						getExit().attractionGate.open();
					}
				}
				if (guestsLetOut)
				{
					changeState(State.WAITING_FOR_LEAVING_GUESTS);
				}
			}
		}
		else if (state == State.WAITING_FOR_LEAVING_GUESTS)
		{
			if (shouldLetGuestsIn())
			{
				// Timers are cleared before loading starts again, so the minimum and maximum wait
				// times count from this point.
				reset();
				changeState(State.WAITING_FOR_ENTERING_GUESTS);
				if (getExit() != null && getExit().attractionGate.opened)
				{
					getExit().attractionGate.close();
				}
			}
			else if (getExit() != null && !getExit().attractionGate.opened && attraction.state == Attraction.State.OPENED)
			{
				// While guests are still leaving, the exit gate is reopened if the attraction is
				// open.
				getExit().attractionGate.open();
			}
		}
	}

	public void reset()
	{
		waitTimer = 0f;
		timeSinceLastGuestEntered = 0f;
	}

	/// <summary>
	/// Never starts early within 3.5 s of the last boarding. With a 30 s maximum wait and waitTimer
	/// at 31, a guest who boarded 2 s ago gives false and one who boarded 4 s ago gives true.
	/// </summary>
	private bool shouldStartRideEarly()
	{
		if (timeSinceLastGuestEntered < requiredWaitingTimeForNewGuests)
		{
			return false;
		}
		if (attraction.canHaveMaximumWaitTime && waitTimer >= attraction.maximumWaitTime)
		{
			return true;
		}
		if (!needsToWaitForMoreGuests())
		{
			return true;
		}
		return false;
	}

	protected virtual bool isReadyToStart()
	{
		return true;
	}

	protected bool isWholeChainSynchronised()
	{
		// A fresh visited list is used for each check.
		List<StationController> stationControllers = new List<StationController>();
		return areDependenciesSynchronised(stationControllers);
	}

	/// <summary>
	/// Depth-first walk over the links; the visited list stops the walk from looping over the
	/// symmetric links. For A linked to B, A checks itself and then B, and B skips A. The walk
	/// stops at the first station that is not ready.
	/// </summary>
	protected bool areDependenciesSynchronised(List<StationController> stationControllers)
	{
		stationControllers.Add(this);
		bool allSynchronised = isReadyToContinueWithSynchronisation();
		for (int i = 0; i < synchronizedStations.Count && allSynchronised; i++)
		{
			if (!stationControllers.Contains(synchronizedStations[i]))
			{
				allSynchronised = allSynchronised && synchronizedStations[i].areDependenciesSynchronised(stationControllers);
			}
		}
		return allSynchronised;
	}

	protected virtual bool isReadyToContinueWithSynchronisation()
	{
		if (state != State.WAITING_FOR_SYNCHRONISATION)
		{
			return state == State.SYNCHRONISATION_COMPLETE;
		}
		return true;
	}

	private void changeState(State state)
	{
		this.state = state;
	}

	public State getState()
	{
		return state;
	}

	/// <summary>
	/// Duplicates are ignored, and the event fires only when a person is actually added.
	/// </summary>
	public void addQueueingGuest(Person person)
	{
		if (!queueingPeople.Contains(person))
		{
			queueingPeople.Add(person);
			if (this.OnQueueingGuestsChanged != null)
			{
				this.OnQueueingGuestsChanged();
			}
		}
	}

	/// <summary>
	/// The event fires even if the person was not in the queue.
	/// </summary>
	public void removeQueueingGuest(Person person)
	{
		queueingPeople.Remove(person);
		if (this.OnQueueingGuestsChanged != null)
		{
			this.OnQueueingGuestsChanged();
		}
	}

	/// <summary>
	/// Returns -1 for a person who is not queued and 0 for the next to board.
	/// </summary>
	public int getPositionInQueue(Person person)
	{
		return queueingPeople.IndexOf(person);
	}

	public void addSynchronizedStation(StationController stationController)
	{
		// The reciprocal call stops recursing because the peer then finds this station already
		// listed; the change trigger fires once on each side.
		if (stationController == this || stationController == null || synchronizedStations.Contains(stationController))
		{
			return;
		}
		synchronizedStations.Add(stationController);
		stationController.addSynchronizedStation(this);
		attraction.triggerOnSynchronizedStationsChanged();
	}

	public void removeSynchronizedStation(StationController stationController)
	{
		if (stationController != null && synchronizedStations.Remove(stationController))
		{
			stationController.removeSynchronizedStation(this);
			attraction.triggerOnSynchronizedStationsChanged();
		}
	}

	public void removeAllSynchronizedStations()
	{
		// Each peer's removal calls back into this station and removes that peer from this list,
		// so the loop runs from the end to avoid skipping entries.
		for (int i = synchronizedStations.Count - 1; i >= 0; i--)
		{
			synchronizedStations[i].removeSynchronizedStation(this);
		}
	}

	public ReadOnlyCollection<StationController> getSynchronizedStations()
	{
		return synchronizedStations.AsReadOnly();
	}

	public int getSynchronizedStationsCount()
	{
		return synchronizedStations.Count;
	}

	public void onAttractionClosed()
	{
		// Runs from the end, so if a behaviour change removes the current person from the list, no
		// other entry is skipped.
		for (int i = queueingPeople.Count - 1; i >= 0; i--)
		{
			Person person = queueingPeople[i];
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
	}

	public Attraction getAttraction()
	{
		return attraction;
	}

	public Entrance getEntrance()
	{
		return entrance;
	}

	public Exit getExit()
	{
		return exit;
	}

	public void setEntrance(Entrance entrance)
	{
		this.entrance = entrance;
	}

	public void setExit(Exit exit)
	{
		this.exit = exit;
	}

	public override bool canBeReferenced()
	{
		return true;
	}

	public void addWaitingTime(int waitingTime)
	{
		// The new sample is weighted at 5%: an average of 10 and a sample of 30 give 9.5 + 1.5 =
		// 11.
		averageWaitingTime = averageWaitingTime * 0.95f + (float)waitingTime * 0.05f;
	}

	public int getAverageWaitingTime()
	{
		return Mathf.RoundToInt(averageWaitingTime);
	}

	public string getName()
	{
		// stationIndex is zero-based; the displayed number is one-based.
		return I18N.GetString("Station #{0}", stationIndex + 1);
	}

	public virtual Vector3 getPosition()
	{
		return attraction.transform.position;
	}

	public virtual string getDebugInfo()
	{
		string debugInfo = "State: " + state;
		return debugInfo;
	}
}
