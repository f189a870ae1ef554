/*
 * Tracks the park's money, its monthly transaction history, guest counters, running guest averages
 * and four rating components, and persists them through the serialized-object system. Static state
 * measures park time as the seconds stored at the last load or save plus the Time.time elapsed
 * since this instance was constructed. onStartPlayingPark hooks the month-change and guest-entry
 * events. Each month change closes the newest MonthlyTransactions record with balance, ratings and
 * population, opens a new record and rolls the customer counters. Money changes through
 * moneyTransaction or setMoney, both of which raise the money-changed event, and the transaction
 * list is stored as base64 protobuf outside scenario saves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using ProtoBuf;

public class ParkInfo : SerializedRawObject
{
    /// <summary>
    /// Snapshot of ParkTime taken in onStartPlayingPark.
    /// </summary>
    public static int startPlayingParkTime { get; private set; }
	/// <summary>
	/// Static, so shared by every ParkInfo; the constructor zeroes it and deserialize overwrites it
	/// with the saved time.
	/// </summary>
	static int timeOfLastSave = 0;
	/// <summary>
	/// Time.time at construction; ParkTime counts elapsed seconds from here.
	/// </summary>
	static float loadingFinishedTime = -1;

	/// <summary>
	/// Total ParkTime in seconds, including the time sinnce the last load or save.
	/// </summary>
	public static int ParkTime
	{
		get {
			// Time stays frozen at the saved value in the scenario editor. Otherwise, for example,
			// a saved 3600 with construction at Time.time 10 and a current 70.5 gives 3600 +
			// (int)60.5 = 3660.
			if (GameController.Instance != null && GameController.Instance.isInScenarioEditor)
				return timeOfLastSave;
			return timeOfLastSave + (int)(Time.time - loadingFinishedTime);
		}
		// Setting replaces only the saved base; time since construction is still added on read.
		set { timeOfLastSave = value; }
	}

	[System.NonSerialized]
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public int guestsLeftCount;

	[Serialized]
	public float money
	{
		get;
		private set;
	}

	/// <summary>
	/// The park entrance fee.
	/// </summary>
	[System.NonSerialized]
	[Serialized]
	public float parkEntranceFee = 1.0f;
	[Serialized]
	public float landTilePrice = 25f;

	[Serialized]
	private WagesPaymentProcessor wagesPaymentProcessor;

	[DontSerializeIn(SerializationContext.Context.Scenario), Serialized]
	public int totalGuests
	{
		get;
		private set;
	}

	[DontSerializeIn(SerializationContext.Context.Scenario), Serialized]
	public int customersMissedLastMonth
	{
		get;
		private set;
	}
	[DontSerializeIn(SerializationContext.Context.Scenario), Serialized]
	public int customersMissedCurrentMonth
	{
		get;
		private set;
	}

	[DontSerializeIn(SerializationContext.Context.Scenario), Serialized]
	public int customersLastMonth
	{
		get;
		private set;
	}
	[DontSerializeIn(SerializationContext.Context.Scenario), Serialized]
	public int customersCurrentMonth
	{
		get;
		private set;
	}

	/// <summary>
	/// One record per month, oldest first; moneyTransaction books into the last one. The
	/// constructor seeds a record for the current month.
	/// </summary>
	List<MonthlyTransactions> monthlyTransactions = new List<MonthlyTransactions>();

	/// <summary>
	/// Ratings start neutral at 0.5.
	/// </summary>
	[Serialized]
	private float ratingPriceSatisfaction = 0.5f;
	[Serialized]
	private float ratingExperiences = 0.5f;
	[Serialized]
	private float ratingCleanliness = 0.5f;
	[Serialized]
	private float ratingHappiness = 0.5f;

	public float RatingPriceSatisfaction { get { return ratingPriceSatisfaction; }}
	public float RatingExperiences { get { return ratingExperiences; } }
	public float RatingCleanliness { get { return ratingCleanliness; } }
	public float RatingHappiness { get { return ratingHappiness; } }

	/// <summary>
	/// -1 means no sample yet; the first add replaces it, and the public getters report 0 until
	/// then.
	/// </summary>
	[Serialized]
	private float averageTimeInPark = -1;
	[Serialized]
	private float averageMoneySpent = -1;
	[Serialized]
	private float averageRidesVisited = -1;
	[Serialized]
	private float averageFoodConsumed = -1;
	public float AverageTimeInPark { get { return Mathf.Max(0, averageTimeInPark); } }
	public float AverageMoneySpent { get { return Mathf.Max(0, averageMoneySpent); } }
	public float AverageRidesVisited { get { return Mathf.Max(0, averageRidesVisited); } }
	public float AverageFoodConsumed { get { return Mathf.Max(0, averageFoodConsumed); } }

	/// <summary>
	/// Holds at most the three newest ratings, oldest first.
	/// </summary>
	List<Rating> recentParkRatings = new List<Rating>();

	public ParkInfo()
	{
		loadingFinishedTime = Time.time;

		money = 25000;

		monthlyTransactions.Add(new MonthlyTransactions(Calendar.getMonth(), Calendar.getYear()));

		timeOfLastSave = 0;
	}

    public void onStartPlayingPark ()
    {
        startPlayingParkTime = ParkTime;

        // Month rollover and guest counting don't update until this runs.
        EventManager.Instance.OnMonthChanged += OnMonthChangedHandler;

        EventManager.Instance.OnGuestEnteredPark += onGuestEntered;
	    // Announces the current money and rating before raising the start-playing event.
	    EventManager.Instance.RaiseOnMoneyChanged(money);
        EventManager.Instance.RaiseOnParkRatingChanged();

        EventManager.Instance.RaiseOnStartPlayingPark();

		// Creates a processor only when none was deserialized, then initializes it in either case.
		if(wagesPaymentProcessor == null)
			wagesPaymentProcessor = new WagesPaymentProcessor();

		wagesPaymentProcessor.initialize();
    }

	void OnMonthChangedHandler(int newMonth)
	{
		// If the newest record already matches the calendar month, nothing is closed, so a
		// repeated event for the same month does nothing.
		MonthlyTransactions lastTransaction = monthlyTransactions[monthlyTransactions.Count - 1];
		if (lastTransaction.month == Calendar.getMonth() && lastTransaction.year == Calendar.getYear())
		{
			return;
		}
		lastTransaction.endOfMonthBalance = money;
		EventManager.Instance.RaiseOnIncomeChanged(lastTransaction.getOverall());

        // Happiness is recomputed before the snapshot; the other three ratings are running
        // averages and need no recalculation.
        triggerRecalculateCurrentRatings();

        lastTransaction.endOfMonthRatingPriceSatisfaction = RatingPriceSatisfaction;
        lastTransaction.endOfMonthRatingExperiences = RatingExperiences;
        lastTransaction.endOfMonthRatingCleanliness = RatingCleanliness;
        lastTransaction.endOfMonthRatingHappiness = RatingHappiness;
        lastTransaction.endOfMonthRatingOverall = getOverallRating();

        lastTransaction.endOfMonthParkPopulation = GameController.Instance.park.getGuestCount();

		// The new record is opened after the old one is closed, so later transactions book into
		// the new month.
		monthlyTransactions.Add(new MonthlyTransactions(Calendar.getMonth(), Calendar.getYear()));

		// Current-month counters become last month's and restart at zero.
		customersMissedLastMonth = customersMissedCurrentMonth;
		customersMissedCurrentMonth = 0;

		customersLastMonth = customersCurrentMonth;
		customersCurrentMonth = 0;
	}

	public bool mayDoPurchase(float value)
	{
		// For example, money 100 and value 150 gives -50, which is refused unless the park is a
		// sandbox; a value equal to the balance is allowed.
		return money - value >= 0 || GameController.Instance.park.isSandbox;
	}

	public void moneyTransaction(float value, MonthlyTransactions.Transaction transactionType)
	{
		// The scenario editor changes neither money nor history.
		if(GameController.Instance.isInScenarioEditor)
			return;
		
		// value is added as given, so only a negative value lowers money.
		MonthlyTransactions monthTransactions = monthlyTransactions[monthlyTransactions.Count - 1];
		money += value;
		monthTransactions.addTransaction(transactionType, value);
		EventManager.Instance.RaiseOnMoneyChanged(money);
	}

	public List<MonthlyTransactions> getMonthlyTransactions()
	{
		return monthlyTransactions;
	}

	//Intentionaly weighted average, the value ranges around the average-range and avoids flattening too quickly.
	void addToAverage(ref float average, float newValue)
	{
		if(float.IsNaN(newValue))
			Debug.LogError("Trying to add a NaN value to an average!");

		// Each sample moves the average 3% of the way: an average of 0.5 and a sample of 1.0 give
		// 0.5*0.97 + 1.0*0.03 = 0.515. A NaN sample is logged and still blended in.
		average = average * (1-0.03f) + newValue * 0.03f;
	}

	public void addTimeInParkToAverage(float timeInPark)
	{
		// The first sample seeds the average directly instead of being blended with the -1
		// placeholder.
		if(averageTimeInPark < 0)
		{
			averageTimeInPark = timeInPark;
			return;
		}
		addToAverage(ref averageTimeInPark, timeInPark);
	}

	public void addMoneySpentToAverage(float moneySpent)
	{
		if (averageMoneySpent < 0)
		{
			averageMoneySpent = moneySpent;
			return;
		}
		addToAverage(ref averageMoneySpent, moneySpent);
	}

	public void addRidesVisitedToAverage(float ridesVisited)
	{
		if (averageRidesVisited < 0)
		{
			averageRidesVisited = ridesVisited;
			return;
		}
		addToAverage(ref averageRidesVisited, ridesVisited);
	}

	public void addFoodConsumedToAverage(float foodConsumed)
	{
		if (averageFoodConsumed < 0)
		{
			averageFoodConsumed = foodConsumed;
			return;
		}
		addToAverage(ref averageFoodConsumed, foodConsumed);
	}

	public void onGuestEntered(Guest guest)
	{
		// Both counters grow on each entry, but only customersCurrentMonth is reset at month
		// change.
		totalGuests++;
		customersCurrentMonth++;
	}

	public void addMissedCustomer()
	{
		customersMissedCurrentMonth++;
	}

	public void triggerRecalculateCurrentRatings()
	{
		rateGuestHappiness();
	}

	private void rateGuestHappiness()
	{
		// Below 10 guests the rating stays at a neutral 0.5; otherwise it is the plain mean of
		// guest Happiness, so 10 guests totalling 7 give 0.7.
		int numGuests = GameController.Instance.park.getGuests().Count;

		if (numGuests < 10){
			ratingHappiness = 0.5f;
			return;
		}

		float totalGuestHappiness = 0;
		foreach (Guest guest in GameController.Instance.park.getGuests())
		{
			totalGuestHappiness += guest.Happiness;
		}

		ratingHappiness = totalGuestHappiness / numGuests;
	}

	/// <summary>
	/// Price, experience and cleanliness ratings are running averages fed one sample at a time,
	/// while happiness is only recalculated.
	/// </summary>
	public void ratePriceSatisfaction(float rating)
	{
		addToAverage(ref ratingPriceSatisfaction, rating);
	}

	public void rateExperiences(float rating)
	{
		addToAverage(ref ratingExperiences, rating);
	}

	public void rateCleanliness(float rating)
	{
		addToAverage(ref ratingCleanliness, rating);
	}

	public float getOverallRating()
	{
		return calculateOverallRating(ratingPriceSatisfaction, ratingExperiences, ratingCleanliness, ratingHappiness);
	}

	public static float calculateOverallRating(float ratingPriceSatisfaction, float ratingExperiences, float ratingCleanliness, float ratingHappiness)
	{
		// Weighted mean using weights from Global; with equal weights, ratings of 0.4, 0.6, 0.5
		// and 0.5 give 0.5.
		float pricesWeight = Global.PARK_RATING_WEIGHT_PRICESATISFACTION;
		float experiencesWeight = Global.PARK_RATING_WEIGHT_EXPERIENCES;
		float cleanlinessWeight = Global.PARK_RATING_WEIGHT_CLEANLINESS;
		float happinessWeight = Global.PARK_RATING_WEIGHT_HAPPINESS;
		float totalWeight = pricesWeight + experiencesWeight + cleanlinessWeight + happinessWeight;

		return (ratingPriceSatisfaction * pricesWeight
			+ ratingExperiences * experiencesWeight
			+ ratingCleanliness * cleanlinessWeight
			+ ratingHappiness * happinessWeight) / totalWeight;
	}

	public void addParkRatingThought(Person ratingPerson, float cleanlinessRating, float pricesRating, float experiencesRating)
	{
		Rating rating = new Rating();
		rating.ratingPersonName = ratingPerson.getName();
		rating.cleanlinessRating = cleanlinessRating;
		rating.pricesRating = pricesRating;
		rating.experiencesRating = experiencesRating;

		recentParkRatings.Add(rating);
		// The oldest rating is dropped once a fourth arrives, so three remain.
		if (recentParkRatings.Count > 3)
		{
			recentParkRatings.RemoveAt(0);
		}

		EventManager.Instance.RaiseOnNewParkRating(rating);
	}

	public List<Rating> getRecentParkRatings()
	{
		return recentParkRatings;
	}

	public void setMoney(float money)
	{
		// Unlike moneyTransaction, this records no transaction, but it still raises the money
		// event.
		this.money = money;
		EventManager.Instance.RaiseOnMoneyChanged(money);
	}

	#region Serialization

	public override string getReferenceName()
	{
		return "ParkInfo";
	}
    
	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);

		// Stores the total ParkTime, which deserialize restores as the new base.
		values.Add("time", ParkInfo.ParkTime);
		// Transactions are left out of scenario saves.
		if (!context.isContext(SerializationContext.Context.Scenario))
		{
			string serialized;
			using (MemoryStream streamWriter = new System.IO.MemoryStream())
			{
                // protobuf-net writes the list, and the bytes are base64-encoded to fit the
                // string-keyed values.
                Serializer.Serialize(streamWriter, monthlyTransactions);
                streamWriter.Flush();
				streamWriter.Position = 0;
				serialized = Convert.ToBase64String(streamWriter.ToArray());
			}

			values.Add("transactions", serialized);
		}
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		// The saved time comes back boxed as a long, so it is unboxed to long before being
		// narrowed to int.
		ParkInfo.timeOfLastSave = (int)(long)values["time"];
		if (!context.isContext(SerializationContext.Context.Scenario))
		{
			// Without this key, the constructor's single current-month record is kept.
			if (values.ContainsKey("transactions")) //migration, for old parks which have not yet their transactions stored
			{
				byte[] data = Convert.FromBase64String((string)values["transactions"]);
				using (MemoryStream memStream = new MemoryStream(data))
				{
					memStream.Seek(0, SeekOrigin.Begin);

                    monthlyTransactions = Serializer.Deserialize<List<MonthlyTransactions>>(memStream);
                }
			}
		}
	}

	#endregion
}
