/*
 * Holds the game-wide settings in one abstract class that is never instantiated. The const values
 * are fixed when the code is compiled. The public static fields can be changed while the game runs
 * and are read and written through the class itself.
 */
using UnityEngine;


public abstract class Global
{
	/// <summary>
	/// These three are constants, so code that tests them is fixed when the code is compiled and
	/// cannot be switched at runtime, unlike the static flags below.
	/// </summary>
	public const bool IS_RELEASE_BUILD = true;
	public const bool YARR = false;
	public const bool ALWAYS_SUNNY = false;

	/// <summary>
	/// The static bool fields from here down to USE_RUNTIME_BATCHER have no initializer, so they
	/// start as false until code sets them.
	/// </summary>
	public static bool CAN_BUILD_OUTSIDE_PARKBOUNDS;

	public static bool NO_TRACKBUILDER_RESTRICTIONS;

	public static bool CULL_ONSCREEN;

	public static bool DRAW_COORDS_AT_MOUSE;

	public static bool DRAW_STATION_INFO;

	public static bool DRAW_TRACK_CONTROLPOINTS;

	public static bool DRAW_TRACK_SPAWNLOCATIONS;

	public static bool DRAW_TRACK_TUNNEL_BOUNDS;

	public static bool DRAW_TRAIN_INFO;

	public static bool DRAW_FLATRIDE_INFO;

	public static bool DRAW_PERSON_INFO;

	public static bool DRAW_PERSON_LOOKAT;

	public static bool DRAW_PERSON_WALKTO;

	public static bool DRAW_PERSON_PATHS;

	public static bool DRAW_PERSON_BINS;

	public static bool DRAW_SECURITY_PATROL_TIMES;

	public static bool DRAW_SCENERY_VISIBILITY;

	public static bool DRAW_COLLIDER_BOUNDS;


	public static bool DRAW_SHOCKWAVES;

	public static bool DRAW_CONNECTIVITY_GUESTS;

	public static bool DRAW_CONNECTIVITY_STAFF;

	public static bool GUESTS_LIKE_EVERY_RIDE;

	public static bool USE_RUNTIME_BATCHER;

	/// <summary>
	/// Holds a scroll position shared through this class; it starts at Vector2.zero.
	/// </summary>
	public static Vector2 DEBUG_UI_SCROLLPOSITION;

	/// <summary>
	/// These three switches start as true, unlike the flags above.
	/// </summary>
	public static bool PERSON_SPAWN = true;
    public static bool PERSON_FOOTPRINTS_ENABLED = true;
    public static bool PERSON_HEADLOOK_ENABLED = true;

    /// <summary>
    /// Each multiplier starts at 1. DIFFICULTY_MULTIPLICATOR_MIN and MAX below declare the 0 to 2
    /// bounds next to them, but nothing in this class clamps the fields to those bounds.
    /// </summary>
    public static float PERSON_HUNGER_MULTIPLICATOR = 1f;
	public static float PERSON_THIRST_MULTIPLICATOR = 1f;
	public static float PERSON_TIREDNESS_MULTIPLICATOR = 1f;
	public static float PERSON_HAPPINESS_MULTIPLICATOR = 1f;
	public static float PERSON_NAUSEA_MULTIPLICATOR = 1f;
	public static float PERSON_SPEED_MULTIPLICATOR = 1f;
	public const float DIFFICULTY_MULTIPLICATOR_MIN = 0f;
	public const float DIFFICULTY_MULTIPLICATOR_MAX = 2f;
	public const float PERSON_MAX_TIME_IN_PARK = 7200f;
	public const float PERSON_MAX_QUEUE_WAIT_TIME = 900f;
	public const float PERSON_MIN_QUEUE_WAIT_TIME = 120f;
	public const float PERSON_MAX_NO_MONEY_SPENT_TIME = 600f;
	public const float PERSON_MAX_MONEY_SPENT_AMOUNT = 120f;
	public const float PERSON_LEAVE_AFTER_TIRED_FOR_TIME = 480f;
	public const float PERSON_LEAVE_AFTER_ANGRY_FOR_TIME = 300f;
	public const float PERSONS_ATTRACTED_PER_EXCITEMENT_POINT = 150f;
	public const float PERSON_FOOD_TO_TOILET_CONVERSION = 0.2f;
	public const float PERSON_DRINK_TO_TOILET_CONVERSION = 0.4f;
	public const float PERSON_RIDE_INTENSITY_BRACKET_MIN_WIDTH = 0.2f;
	public const float PERSON_RIDE_INTENSITY_BRACKET_MAX_WIDTH = 0.5f;
	public const float PERSON_RIDE_INTENSITY_BRACKET_MAX_INCREASE = 0.02f;
	public const float PERSON_RIDE_INSTANT_REJOIN_COOLDOWN = 180f;
	public const float PERSON_RIDE_INTENSITY_MATCH_REQUIRED = 0.33f;
	public const float PERSON_RIDE_INTENSITY_MEAN_MIN = 0.3f;
	public const float PERSON_RIDE_INTENSITY_MEAN_MAX = 0.7f;
	public const float PERSON_RIDE_INTENSITY_STD_DEV = 0.275f;
	public const float PERSON_SPAWN_MONEY_MIN = 50f;
	public const float PERSON_SPAWN_MONEY_MAX = 150f;
	public static float AD_MAX_SHOP_INTEREST_INCREASEMENT = 0.2f;
	public static float AD_MAX_ATTRACTION_INTEREST_INCREASEMENT = 0.75f;
	public static float AD_MAX_PARK_INTEREST_INCREASEMENT = 0.25f;
	public static float PARK_RATING_WEIGHT_HAPPINESS = 1.5f;
	public static float PARK_RATING_WEIGHT_PRICESATISFACTION = 0.5f;
    public static float PARK_RATING_WEIGHT_EXPERIENCES = 1f;
    public static float PARK_RATING_WEIGHT_CLEANLINESS = 1f;
	public const float VALUE_OF_EXCITEMENT = 16f;
	public const int ATTRACTION_NEW_POPULARITY_BOOST_DURATION = 900;
	public const float EXTRA_RAISED_BUILDING_COSTS_PERCENTAGE_PER_LEVEL = 10f;
	public const float EXTRA_BELOW_GROUND_BUILDING_COSTS_PERCENTAGE_PER_LEVEL = 20f;
	public const int ATTRACTION_MAINTENANCE_INTERVAL_REQUIRED_NEW = 2700;
	public const int ATTRACTION_MAINTENANCE_INTERVAL_REQUIRED_OLD = 1200;
	public const int ATTRACTION_MAINTENANCE_DURATION_UNTIL_OLD = 14400;
	public const float ATTRACTION_CLOSED_MAINTENANCE = 0.1f;
	public const int ATTRACTION_BREAKDOWN_RATE = 3600;
	public const int ATTRACTION_NEW_CANT_BREAK_TIME = 900;
	/// <summary>
	/// Together these calendar constants give 300 / 75 = 4 weeks per month and 48 / 4 = 12 months
	/// per year, which makes a year 3600 seconds.
	/// </summary>
	public const int CALENDAR_SECONDS_PER_MONTH = 300;
	public const int CALENDAR_WEEKS_PER_YEAR = 48;
	public const int CALENDAR_SECONDS_PER_WEEK = 75;
	/// <summary>
	/// Two shared colors: white and black, each at an alpha of 0.08.
	/// </summary>
	public static Color oddColor = new Color(1f, 1f, 1f, 0.08f);
	public static Color evenColor = new Color(0f, 0f, 0f, 0.08f);
	public const int REFUND_FULL_TIMESPAN = 300;
	public const int REFUND_TIMESPAN = 2700;
	public const float REFUND_MIN_PERCENTAGE = 0.2f;
	/// <summary>
	/// One unit is 3 meters, and METERS_TO_UNITS is the reciprocal, so 6 meters is 2 units.
	/// </summary>
	public const float UNITS_TO_METERS = 3f;
	public const float METERS_TO_UNITS = 1f / 3f;
	/// <summary>
	/// Speeds convert by a factor of 3.6, so 10 m/s is 36 km/h. KMH_TO_MS is 1/3.6 rounded to float
	/// precision.
	/// </summary>
	public const float MS_TO_KMH = 3.6f;
	public const float KMH_TO_MS = 0.2777778f;
	public const float GRAVITY = 9.81f;
}
