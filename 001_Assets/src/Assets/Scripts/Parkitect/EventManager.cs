/*
 * A lazily created component, kept alive across scene loads, exposes one C# event per game change
 * together with a Raise method that calls its subscribers; raising with no subscribers does
 * nothing. Handlers run synchronously on the raiser's call, in subscription order, and an
 * exception in one stops the rest and reaches the raiser. Because the instance outlives scenes,
 * objects that subscribe should unsubscribe before they are destroyed, or the event keeps calling
 * them. The PostEvent overloads do not use these events; they pass sound events on to Fabric.
 */
using Fabric;
using UnityEngine;

///<summary>
///The game's event hub: game systems raise their changes here, UI and other systems subscribe to them.
///</summary>
public class EventManager : MonoBehaviour
{
	#region Singleton Internals
	private static EventManager __instance;

	public static EventManager Instance
	{
		get
		{
			// The first read of Instance creates a new GameObject carrying this component; later
			// reads return the same one.
			if (__instance == null)
			{
				var go = new GameObject("EventManager");
				// DontDestroyOnLoad keeps the object, and with it every subscription, when another
				// scene is loaded.
				DontDestroyOnLoad(go);
				__instance = go.AddComponent<EventManager>();
			}

			return __instance;
		}
	}
	#endregion

	public delegate void OnAudioMixChangedHandler();
	public event OnAudioMixChangedHandler OnAudioMixChanged;
	public void RaiseOnAudioMixChanged()
	{
		// The null check skips the call when nobody listens; invoking a null event would throw
		// NullReferenceException.
		if (OnAudioMixChanged != null)
			OnAudioMixChanged();
	}

	public delegate void OnTimeSpeedChangedHandler(float oldSpeed, float newSpeed);
	public event OnTimeSpeedChangedHandler OnTimeSpeedChanged;
	/// <summary>
	/// Handlers get both the old and the new speed, so they can react to the direction of a change
	/// without storing the last value themselves.
	/// </summary>
	public void RaiseOnTimeSpeedChanged(float oldSpeed, float newSpeed)
	{
		if (OnTimeSpeedChanged != null)
			OnTimeSpeedChanged(oldSpeed, newSpeed);
	}

	public delegate void OnGameSavedHandler();
	public event OnGameSavedHandler OnGameSaved;
	public void RaiseOnGameSaved()
	{
		if (OnGameSaved != null)
			OnGameSaved();
	}

	public delegate void OnLocaleChangedHandler();
	public event OnLocaleChangedHandler OnLocaleChanged;
	public void RaiseOnLocaleChanged()
	{
		if (OnLocaleChanged != null)
			OnLocaleChanged();
	}

	public delegate void OnMoneyChangedHandler(float money);
	public event OnMoneyChangedHandler OnMoneyChanged;
	/// <summary>
	/// The amount is passed on exactly as the raiser gives it; this class keeps no copy of money,
	/// income, counts or dates.
	/// </summary>
	public void RaiseOnMoneyChanged(float money)
	{
		if (OnMoneyChanged != null)
			OnMoneyChanged(money);
	}

	public delegate void OnIncomeChangedHandler(float income);
	public event OnIncomeChangedHandler OnIncomeChanged;
	public void RaiseOnIncomeChanged(float income)
	{
		if (OnIncomeChanged != null)
			OnIncomeChanged(income);
	}

	public delegate void OnWeekChangedHandler(int newWeek);
	public event OnWeekChangedHandler OnWeekChanged;
	public void RaiseOnWeekChanged(int newWeek)
	{
		// Week and month changes are separate events, so a subscriber only interested in one is
		// not called for the other.
		if (OnWeekChanged != null)
			OnWeekChanged(newWeek);
	}

	public delegate void OnMonthChangedHandler(int newMonth);
	public event OnMonthChangedHandler OnMonthChanged;
	public void RaiseOnMonthChanged(int newMonth)
	{
		if (OnMonthChanged != null)
			OnMonthChanged(newMonth);
	}

	public delegate void OnParkRatingChangedHandler();
	public event OnParkRatingChangedHandler OnParkRatingChanged;
	/// <summary>
	/// OnParkRatingChanged carries no data, while OnNewParkRating below hands over a Rating object;
	/// subscribers to one are not called for the other unless the raiser raises both.
	/// </summary>
	public void RaiseOnParkRatingChanged()
	{
		if (OnParkRatingChanged != null)
			OnParkRatingChanged();
	}

	public delegate void OnNewParkRatingHandler(Rating rating);
	public event OnNewParkRatingHandler OnNewParkRating;
	public void RaiseOnNewParkRating(Rating rating)
	{
		if (OnNewParkRating != null)
			OnNewParkRating(rating);
	}

	public delegate void OnStartPlayingParkHandler();
	public event OnStartPlayingParkHandler OnStartPlayingPark;
	public void RaiseOnStartPlayingPark()
	{
		if (OnStartPlayingPark != null)
			OnStartPlayingPark();
	}

	public delegate void OnTemperatureChangedHandler();
	public event OnTemperatureChangedHandler OnTemperatureChanged;
	public void RaiseOnTemperatureChanged()
	{
		if (OnTemperatureChanged != null)
			OnTemperatureChanged();
	}

	public delegate void OnWeatherChangedHandler();
	public event OnWeatherChangedHandler OnWeatherChanged;
	public void RaiseOnWeatherChanged()
	{
		if (OnWeatherChanged != null)
			OnWeatherChanged();
	}

	public delegate void OnRainingChangedHandler(bool raining);
	public event OnRainingChangedHandler OnRainingChanged;
	/// <summary>
	/// Unlike the weather and temperature events, this one passes the raining flag to its handlers.
	/// </summary>
	public void RaiseOnRainingChanged(bool raining)
	{
		if (OnRainingChanged != null)
			OnRainingChanged(raining);
	}

	public delegate void OnGuestCountChangedHandler(int guestCount);
	public event OnGuestCountChangedHandler OnGuestCountChanged;
	/// <summary>
	/// Guest count changes are raised separately from the per-guest added, removed, entered and
	/// left events below.
	/// </summary>
	public void RaiseOnGuestCountChanged(int guestCount)
	{
		if (OnGuestCountChanged != null)
			OnGuestCountChanged(guestCount);
	}

	public delegate void OnGuestAddedHandler(Guest guest);
	public event OnGuestAddedHandler OnGuestAdded;
	public void RaiseOnGuestAdded(Guest guest)
	{
		if (OnGuestAdded != null)
			OnGuestAdded(guest);
	}

	public delegate void OnGuestRemovedHandler(Guest guest);
	public event OnGuestRemovedHandler OnGuestRemoved;
	public void RaiseOnGuestRemoved(Guest guest)
	{
		if (OnGuestRemoved != null)
			OnGuestRemoved(guest);
	}

	public delegate void OnGuestEnteredParkHandler(Guest guest);
	public event OnGuestEnteredParkHandler OnGuestEnteredPark;
	/// <summary>
	/// Entering and leaving the park are separate events from a guest being added or removed, so
	/// each can be raised on its own.
	/// </summary>
	public void RaiseOnGuestEnteredPark(Guest guest)
	{
		if (OnGuestEnteredPark != null)
			OnGuestEnteredPark(guest);
	}

	public delegate void OnGuestLeftParkHandler(Guest guest);
	public event OnGuestLeftParkHandler OnGuestLeftPark;
	public void RaiseOnGuestLeftPark(Guest guest)
	{
		if (OnGuestLeftPark != null)
			OnGuestLeftPark(guest);
	}

	public delegate void OnGuestEnteredAttractionHandler(Guest guest, Attraction attraction);
	public event OnGuestEnteredAttractionHandler OnGuestEnteredAttraction;
	/// <summary>
	/// Both the guest and the attraction are passed, so a handler can track who is on which ride
	/// without looking it up.
	/// </summary>
	public void RaiseOnGuestEnteredAttraction(Guest guest, Attraction attraction)
	{
		if (OnGuestEnteredAttraction != null)
			OnGuestEnteredAttraction(guest, attraction);
	}

	public delegate void OnGuestLeftAttractionHandler(Guest guest, Attraction attraction);
	public event OnGuestLeftAttractionHandler OnGuestLeftAttraction;
	public void RaiseOnGuestLeftAttraction(Guest guest, Attraction attraction)
	{
		if (OnGuestLeftAttraction != null)
			OnGuestLeftAttraction(guest, attraction);
	}

	public delegate void OnEmployeeAddedHandler(Employee employee);
	public event OnEmployeeAddedHandler OnEmployeeAdded;
	/// <summary>
	/// Employees, attractions, shops and utility buildings each have a matching added and removed
	/// pair; a subscriber that tracks a set needs both.
	/// </summary>
	public void RaiseOnEmployeeAdded(Employee employee)
	{
		if (OnEmployeeAdded != null)
			OnEmployeeAdded(employee);
	}

	public delegate void OnEmployeeRemovedHandler(Employee employee);
	public event OnEmployeeRemovedHandler OnEmployeeRemoved;
	public void RaiseOnEmployeeRemoved(Employee employee)
	{
		if (OnEmployeeRemoved != null)
			OnEmployeeRemoved(employee);
	}

	public delegate void OnAttractionAddedHandler(Attraction attraction);
	public event OnAttractionAddedHandler OnAttractionAdded;
	public void RaiseOnAttractionAdded(Attraction attraction)
	{
		if (OnAttractionAdded != null)
			OnAttractionAdded(attraction);
	}

	public delegate void OnAttractionRemovedHandler(Attraction attraction);
	public event OnAttractionRemovedHandler OnAttractionRemoved;
	public void RaiseOnAttractionRemoved(Attraction attraction)
	{
		if (OnAttractionRemoved != null)
			OnAttractionRemoved(attraction);
	}

	public delegate void OnShopAddedHandler(Shop shop);
	public event OnShopAddedHandler OnShopAdded;
	public void RaiseOnShopAdded(Shop shop)
	{
		if (OnShopAdded != null)
			OnShopAdded(shop);
	}

	public delegate void OnShopRemovedHandler(Shop shop);
	public event OnShopRemovedHandler OnShopRemoved;
	public void RaiseOnShopRemoved(Shop shop)
	{
		if (OnShopRemoved != null)
			OnShopRemoved(shop);
	}

	public delegate void OnUtilityBuildingAddedHandler(UtilityBuilding utilityBuilding);
	public event OnUtilityBuildingAddedHandler OnUtilityBuildingAdded;
	public void RaiseOnUtilityBuildingAdded(UtilityBuilding utilityBuilding)
	{
		if (OnUtilityBuildingAdded != null)
			OnUtilityBuildingAdded(utilityBuilding);
	}

	public delegate void OnUtilityBuildingRemovedHandler(UtilityBuilding utilityBuilding);
	public event OnUtilityBuildingRemovedHandler OnUtilityBuildingRemoved;
	public void RaiseOnUtilityBuildingRemoved(UtilityBuilding utilityBuilding)
	{
		if (OnUtilityBuildingRemoved != null)
			OnUtilityBuildingRemoved(utilityBuilding);
	}

	// sound events of the callers that import Fabric go on to Fabric's event manager
	public void PostEvent(string eventName)
	{
		// Written with its namespace, since a plain EventManager here would name this class
		// instead of Fabric's.
		Fabric.EventManager.Instance.PostEvent(eventName);
	}

	public void PostEvent(string eventName, GameObject parentGameObject)
	{
		Fabric.EventManager.Instance.PostEvent(eventName, parentGameObject);
	}

	/// <summary>
	/// The overloads pass the event action and parent GameObject through unchanged.
	/// </summary>
	public void PostEvent(string eventName, EventAction eventAction)
	{
		Fabric.EventManager.Instance.PostEvent(eventName, eventAction);
	}

	public void PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
	{
		Fabric.EventManager.Instance.PostEvent(eventName, eventAction, parentGameObject);
	}
}
