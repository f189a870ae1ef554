/*
 * Drives the in-game weather. A climate list of WeatherMonth entries, copied from one of the
 * presets built in Awake, supplies each month's temperature range and weighted weather types.
 * Every frame the controller checks whether the calendar has crossed into a new quarter of the
 * month, and if so it draws a new WeatherType from the current month. Each switch goes through
 * startWeather, which stops the old type, starts the new one, raises change events, re-rolls
 * temperature and cloudiness, and fades the screen-space cloud shadows toward the new cloudiness.
 * The nested WeatherType subclasses hold their own cloudiness ranges and side effects, and Rainy
 * and Stormy share the controller's rain object, creating it in onStart and killing it in onStop.
 */
using Fabric;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeatherController : SerializedMonoBehaviour
{
    /// <summary>
    /// Number of weather re-rolls per calendar month. calculateNewWeather splits month progress
    /// into slots of 1/4 each, so progress 0.6 falls in slot 2.
    /// </summary>
    public const float weatherChangesPerMonth = 4f;

    /// <summary>
    /// Maps a preset name to its months of climate. Keys are the localized names returned by
    /// I18N.GetString, so lookups must use the translated string. Rebuilt on every Awake.
    /// </summary>
    public Dictionary<string, WeatherMonth[]> presets;

    /// <summary>
    /// The active per-month climate, indexed by calendar month minus one. It holds clones made by
    /// setPreset, so editing these entries leaves the preset arrays unchanged.
    /// </summary>
    [Serialized]
    private List<WeatherMonth> climate;

    public List<WeatherMonth> Climate => climate;

    /// <summary>
    /// Calendar.getMonth() is treated as one-based here, so month 1 reads index 0. The climate must
    /// have an entry for every month the calendar can return.
    /// </summary>
    public WeatherMonth Month => Climate[Calendar.getMonth() - 1];

    /// <summary>
    /// Current weather object. It is null until Start or loaded data supplies one, and Start uses
    /// that null to decide whether to roll fresh weather. When chosen by randomWeather, it is the
    /// very instance stored in the month's Weathers list.
    /// </summary>
    [Serialized]
    public WeatherType Weather { get; private set; }

    /// <summary>
    /// Storms count as raining, so both Rainy and Stormy report true. The rain-change event in
    /// startWeather depends on this combined flag.
    /// </summary>
    public bool IsRaining => (IsStorming || Weather is Rainy);

    public bool IsStorming => Weather is Stormy;

    private float __temperature;

    public float Temperature
    {
        get
        {
            return __temperature;
        }
        // Every assignment raises the temperature event, even when the value is unchanged.
        // startWeather writes through this setter but reads the backing field directly.
        set
        {
            __temperature = value;
            EventManager.Instance.RaiseOnTemperatureChanged();
        }
    }

    /// <summary>
    /// Target cloudiness for the current weather, drawn from the weather type's range. fadeClouds
    /// eases the cloud shadow toward it.
    /// </summary>
    [Serialized]
    private float cloudiness;

    public ScreenSpaceCloudShadow cloudShadows;
    /// <summary>
    /// Rain effect object owned by the Rainy and Stormy types, which create it on start and kill
    /// and clear it on stop.
    /// </summary>
    private RainController rainController;

    /// <summary>
    /// Index of the month-quarter slot in which weather was last rolled. The value -1 matches no
    /// slot, so the first check always rolls.
    /// </summary>
    private int lastWeatherCalculationIndex = -1;

    /// <summary>
    /// Icons returned by each weather type's getSprite.
    /// </summary>
    public Sprite cloudySprite;
    public Sprite rainSprite;
    public Sprite sunnySprite;
    public Sprite stormySprite;

    /// <summary>
    /// Replaces the climate with clones of the named preset's months. Throws if the name is not a
    /// key of presets, and names must be the localized strings used in Awake. The current weather
    /// is not restarted; the new climate applies from the next roll.
    /// </summary>
    public void setPreset(string name)
    {
        List<WeatherMonth> newClimate = new List<WeatherMonth>();
        foreach (WeatherMonth month in presets[name])
        {
            newClimate.Add(month.Clone() as WeatherMonth);
        }
        climate = newClimate;
    }

    protected override void Awake()
    {
        base.Awake();
        // Rates within a month are relative weights, not probabilities, because randomWeather
        // draws over their sum. In the High temperatures January the four rates add to 0.97, so
        // Sunny wins 0.7/0.97, about 72% of draws.
        presets = new Dictionary<string, WeatherMonth[]>
        {
            {
                I18N.GetString("Default"),
                new WeatherMonth[]
                {
                    new WeatherMonth(-8f, 5f, new List<WeatherType>
                    {
                        new Rainy(0.1f),
                        new Stormy(0.05f),
                        new Cloudy(0.4f),
                        new Sunny(0.45f)
                    }),
                    new WeatherMonth(-9f, 6f, new List<WeatherType>
                    {
                        new Rainy(0.1f),
                        new Stormy(0.05f),
                        new Cloudy(0.3f),
                        new Sunny(0.55f)
                    }),
                    new WeatherMonth(-3f, 10f, new List<WeatherType>
                    {
                        new Rainy(0.075f),
                        new Stormy(0.05f),
                        new Cloudy(0.25f),
                        new Sunny(0.625f)
                    }),
                    new WeatherMonth(5f, 18f, new List<WeatherType>
                    {
                        new Rainy(0.05f),
                        new Stormy(0.03f),
                        new Cloudy(0.25f),
                        new Sunny(0.67f)
                    }),
                    new WeatherMonth(7f, 22f, new List<WeatherType>
                    {
                        new Rainy(0.025f),
                        new Stormy(0.02f),
                        new Cloudy(0.25f),
                        new Sunny(0.705f)
                    }),
                    new WeatherMonth(15f, 30f, new List<WeatherType>
                    {
                        new Rainy(0.025f),
                        new Stormy(0.02f),
                        new Cloudy(0.2f),
                        new Sunny(0.755f)
                    }),
                    new WeatherMonth(18f, 36f, new List<WeatherType>
                    {
                        new Rainy(0.025f),
                        new Stormy(0.02f),
                        new Cloudy(0.2f),
                        new Sunny(0.755f)
                    }),
                    new WeatherMonth(16f, 34f, new List<WeatherType>
                    {
                        new Rainy(0.05f),
                        new Stormy(0.03f),
                        new Cloudy(0.2f),
                        new Sunny(0.72f)
                    }),
                    new WeatherMonth(12f, 30f, new List<WeatherType>
                    {
                        new Rainy(0.05f),
                        new Stormy(0.03f),
                        new Cloudy(0.25f),
                        new Sunny(0.67f)
                    }),
                    new WeatherMonth(6f, 18f, new List<WeatherType>
                    {
                        new Rainy(0.075f),
                        new Stormy(0.03f),
                        new Cloudy(0.3f),
                        new Sunny(0.595f)
                    }),
                    new WeatherMonth(-1f, 10f, new List<WeatherType>
                    {
                        new Rainy(0.075f),
                        new Stormy(0.05f),
                        new Cloudy(0.35f),
                        new Sunny(0.525f)
                    }),
                    new WeatherMonth(-3f, 6f, new List<WeatherType>
                    {
                        new Rainy(0.1f),
                        new Stormy(0.05f),
                        new Cloudy(0.4f),
                        new Sunny(0.45f)
                    })
                }
            },
            {
                I18N.GetString("High temperatures"),
                new WeatherMonth[]
                {
                    new WeatherMonth(20f, 30f, new List<WeatherType>
                    {
                        new Rainy(0.02f),
                        new Stormy(0.05f),
                        new Cloudy(0.2f),
                        new Sunny(0.7f)
                    }),
                    new WeatherMonth(21f, 32f, new List<WeatherType>
                    {
                        new Rainy(0.01f),
                        new Stormy(0.05f),
                        new Cloudy(0.2f),
                        new Sunny(0.7f)
                    }),
                    new WeatherMonth(22f, 34f, new List<WeatherType>
                    {
                        new Rainy(0f),
                        new Stormy(0.05f),
                        new Cloudy(0.2f),
                        new Sunny(0.8f)
                    }),
                    new WeatherMonth(23f, 36f, new List<WeatherType>
                    {
                        new Rainy(0f),
                        new Stormy(0.03f),
                        new Cloudy(0.2f),
                        new Sunny(0.8f)
                    }),
                    new WeatherMonth(24f, 36f, new List<WeatherType>
                    {
                        new Rainy(0f),
                        new Stormy(0.02f),
                        new Cloudy(0.15f),
                        new Sunny(0.9f)
                    }),
                    new WeatherMonth(25f, 38f, new List<WeatherType>
                    {
                        new Rainy(0f),
                        new Stormy(0.02f),
                        new Cloudy(0.15f),
                        new Sunny(0.9f)
                    }),
                    new WeatherMonth(26f, 40f, new List<WeatherType>
                    {
                        new Rainy(0f),
                        new Stormy(0.02f),
                        new Cloudy(0.1f),
                        new Sunny(0.9f)
                    }),
                    new WeatherMonth(27f, 38f, new List<WeatherType>
                    {
                        new Rainy(0f),
                        new Stormy(0.03f),
                        new Cloudy(0.1f),
                        new Sunny(0.9f)
                    }),
                    new WeatherMonth(24f, 36f, new List<WeatherType>
                    {
                        new Rainy(0.02f),
                        new Stormy(0.03f),
                        new Cloudy(0.15f),
                        new Sunny(0.9f)
                    }),
                    new WeatherMonth(23f, 34f, new List<WeatherType>
                    {
                        new Rainy(0.01f),
                        new Stormy(0.03f),
                        new Cloudy(0.15f),
                        new Sunny(0.8f)
                    }),
                    new WeatherMonth(22f, 33f, new List<WeatherType>
                    {
                        new Rainy(0.02f),
                        new Stormy(0.05f),
                        new Cloudy(0.15f),
                        new Sunny(0.8f)
                    }),
                    new WeatherMonth(21f, 31f, new List<WeatherType>
                    {
                        new Rainy(0.03f),
                        new Stormy(0.05f),
                        new Cloudy(0.2f),
                        new Sunny(0.7f)
                    })
                }
            },
            {
                I18N.GetString("Rainy"),
                new WeatherMonth[]
                {
                    new WeatherMonth(-8f, 5f, new List<WeatherType>
                    {
                        new Rainy(0.1f),
                        new Stormy(0.05f),
                        new Cloudy(0.4f),
                        new Sunny(0.5f)
                    }),
                    new WeatherMonth(-3f, 10f, new List<WeatherType>
                    {
                        new Rainy(0.1f),
                        new Stormy(0.05f),
                        new Cloudy(0.35f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(4f, 13f, new List<WeatherType>
                    {
                        new Rainy(0.1f),
                        new Stormy(0.05f),
                        new Cloudy(0.35f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(8f, 17f, new List<WeatherType>
                    {
                        new Rainy(0.08f),
                        new Stormy(0.03f),
                        new Cloudy(0.35f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(14f, 19f, new List<WeatherType>
                    {
                        new Rainy(0.07f),
                        new Stormy(0.02f),
                        new Cloudy(0.3f),
                        new Sunny(0.7f)
                    }),
                    new WeatherMonth(15f, 24f, new List<WeatherType>
                    {
                        new Rainy(0.05f),
                        new Stormy(0.02f),
                        new Cloudy(0.3f),
                        new Sunny(0.7f)
                    }),
                    new WeatherMonth(16f, 26f, new List<WeatherType>
                    {
                        new Rainy(0.05f),
                        new Stormy(0.02f),
                        new Cloudy(0.25f),
                        new Sunny(0.7f)
                    }),
                    new WeatherMonth(17f, 25f, new List<WeatherType>
                    {
                        new Rainy(0.05f),
                        new Stormy(0.03f),
                        new Cloudy(0.25f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(10f, 23f, new List<WeatherType>
                    {
                        new Rainy(0.07f),
                        new Stormy(0.03f),
                        new Cloudy(0.3f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(6f, 19f, new List<WeatherType>
                    {
                        new Rainy(0.08f),
                        new Stormy(0.03f),
                        new Cloudy(0.3f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(3f, 15f, new List<WeatherType>
                    {
                        new Rainy(0.1f),
                        new Stormy(0.05f),
                        new Cloudy(0.35f),
                        new Sunny(0.5f)
                    }),
                    new WeatherMonth(-4f, 7f, new List<WeatherType>
                    {
                        new Rainy(0.15f),
                        new Stormy(0.05f),
                        new Cloudy(0.4f),
                        new Sunny(0.5f)
                    })
                }
            }
        };
        // Uses the same localized key as the dictionary entry above, so the lookup matches in any
        // language.
        setPreset(I18N.GetString("Default"));
    }

    /// <summary>
    /// With no weather yet, rolls one immediately. With weather already set, it re-enters that
    /// weather without re-rolling temperature or cloudiness. It first records the current slot so
    /// the next Update does not replace the restored weather straight away.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (Weather == null)
        {
            calculateNewWeather();
        }
        else
        {
            lastWeatherCalculationIndex = Mathf.FloorToInt(Calendar.getMonthProgress() / (1f / weatherChangesPerMonth));
            startWeather(Weather, false);
        }
        // Plays the ambient sound event after the weather's onStart has already chosen its sun or
        // rain switch.
        Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.ambient.name, EventAction.PlaySound);
    }

    /// <summary>
    /// Runs every frame, but calculateNewWeather only acts when the slot changes or weather is
    /// missing.
    /// </summary>
    void Update()
    {
        calculateNewWeather();
    }

    /// <summary>
    /// Dispatches to the current type's sprite. Weather must be non-null here.
    /// </summary>
    public Sprite getCurrentWeatherSprite()
    {
        return Weather.getSprite(this);
    }

    /// <summary>
    /// Flips between raining and clear; a storm also counts as raining and becomes Sunny.
    /// Temperature and cloudiness are re-rolled. The new weather is not taken from the month's list
    /// and lasts only until the next slot change re-rolls it.
    /// </summary>
    public void debugToggleRain()
    {
        WeatherType toggled;
        if (IsRaining)
        {
            toggled = new Sunny(1f);
        }
        else
        {
            toggled = new Rainy(1f);
        }
        startWeather(toggled, true);
    }

    public void drawDebugUI()
    {
        GUILayout.Label("Weather");
        GUILayout.Label("Temp: " + Temperature);
        GUILayout.Label("Weather: " + Weather);
        GUILayout.Label("Cloudiness: " + cloudiness);
    }

    /// <summary>
    /// Acts only while a rain object exists, which is during Rainy or Stormy weather.
    /// </summary>
    public void onRainEffectSettingChanged(bool enabled)
    {
        if (rainController != null)
        {
            if (enabled)
            {
                rainController.InstantiateRainParticles();
            }
            else
            {
                rainController.KillRainParticles();
            }
        }
    }

    private void calculateNewWeather()
    {
        float monthProgress = Calendar.getMonthProgress();
        // The slot index is floor(progress / 0.25). Progress 0.74 gives 2 and 0.75 gives 3, so
        // weather changes four times per month.
        int weatherCalculationIndex = Mathf.FloorToInt(monthProgress / (1f / weatherChangesPerMonth));
        if (Weather == null || weatherCalculationIndex != lastWeatherCalculationIndex)
        {
            lastWeatherCalculationIndex = weatherCalculationIndex;
            WeatherType newWeather = Month.randomWeather();
            // The first month of year zero is forced sunny. The random roll above is still made
            // and then discarded.
            if (Calendar.getMonth() == 1 && Calendar.getYear() == 0)
            {
                newWeather = new Sunny(1f);
            }
            startWeather(newWeather, true);
        }
    }

    /// <summary>
    /// Central weather switch used by Start, calculateNewWeather and the debug toggle. Passing
    /// false for updateParameters keeps the current temperature and cloudiness, as when resuming
    /// existing weather in Start.
    /// </summary>
    private void startWeather(WeatherType weather, bool updateParameters)
    {
        // Captured before the swap so the rain-change event fires only when the raining state
        // actually flips. Switching from Rainy to Stormy, for example, raises none.
        bool wasRaining = IsRaining;
        // The old type stops before the new one starts. Rainy and Stormy kill and clear the shared
        // rain object on stop, so reversing the order would destroy the rain object the new type
        // had just set up.
        if (Weather != null)
            Weather.onStop(this);
        Weather = weather;
        Weather.onStart(this);
        EventManager.Instance.RaiseOnWeatherChanged();
        if (IsRaining != wasRaining)
        {
            EventManager.Instance.RaiseOnRainingChanged(IsRaining);
        }
        if (updateParameters)
        {
            float temperature = Month.randomTemperature();
            // Moves 70% of the way from the old temperature to the new roll, which smooths jumps.
            // An old value of 10 and a roll of 20 gives 17.
            temperature = Mathf.Lerp(__temperature, temperature, 0.7f);
            Temperature = temperature;
            cloudiness = weather.randomCloudiness();
        }
        // A fade starts on every switch, including when parameters are kept, so the shadows always
        // head toward the stored cloudiness.
        StartCoroutine(fadeClouds());
    }

    /// <summary>
    /// Eases the cloud shadow from its value when the fade starts toward the cloudiness field. That
    /// field is read every frame, over ten minutes of scaled game time.
    /// </summary>
    private IEnumerator fadeClouds()
    {
        float oldCloudinessValue = cloudShadows.cloudiness;
        float t = 0;
        while (t < 1)
        {
            // deltaTime / 600 makes t reach 1 after 600 seconds. Clamp01 lands t exactly on 1, so
            // the loop ends with the shadow at the target.
            t = Mathf.Clamp01(t + Time.deltaTime / (10 * 60));
            cloudShadows.cloudiness = Mathf.Lerp(oldCloudinessValue, cloudiness, t);
            yield return null;
        }
    }

    /// <summary>
    /// One month of climate: a temperature range and a list of weighted weather types, with rain
    /// chance and average cloudiness derived from that list. The derived values are not serialized
    /// and must be refreshed with updateRates whenever Weathers or a rate changes.
    /// </summary>
    public class WeatherMonth : SerializedRawObject, System.ICloneable, System.IEquatable<WeatherMonth>
    {
        /// <summary>
        /// Cached total of all rates. randomWeather draws between 0 and this sum, so the value goes
        /// stale if Weathers changes without a call to updateRates.
        /// </summary>
        private float weatherRateSum;

        public WeatherMonth()
        {
        }

        public WeatherMonth(float minTemperature, float maxTemperature, List<WeatherType> weathers)
        {
            MinTemperature = minTemperature;
            MaxTemperature = maxTemperature;
            Weathers = weathers;
            updateRates();
        }

        [Serialized]
        public List<WeatherType> Weathers { get; set; }


        [Serialized]
        public float MinTemperature { get; set; }

        [Serialized]
        public float MaxTemperature { get; set; }

        public float RainChance { get; private set; }

        public float AverageCloudiness { get; private set; }

        public object Clone()
        {
            // The constructor computes rates over an empty list, so updateRates runs again once
            // the cloned types are added. Each weather type is cloned, so the copy shares no type
            // objects with the source.
            var month = new WeatherMonth(MinTemperature, MaxTemperature, new List<WeatherType>());
            foreach (var weather in Weathers)
            {
                month.Weathers.Add(weather.Clone() as WeatherType);
            }
            month.updateRates();
            return month;
        }

        public void updateRates()
        {
            weatherRateSum = Weathers.Sum(w => w.Rate);
            // Share of the total weight held by Rainy alone; Stormy is not counted. For Default
            // January this is 0.1 / 1.0 = 0.1.
            RainChance = Weathers.Sum(w => w is Rainy ? w.Rate : 0) / weatherRateSum;
            // Takes each type's midpoint cloudiness times its share of the weight, then averages
            // those terms over the number of types. For Default January, 0.0875 + 0.0475 + 0.25 +
            // 0.16875 = 0.55375, divided by 4 gives about 0.138. An empty list gives 0.
            AverageCloudiness = (Weathers.Count == 0 ? 0 : Weathers.Average(w => ((w.MaxCloudiness - w.MinCloudiness) / 2 + w.MinCloudiness) * (w.Rate / weatherRateSum)));
        }

        public float randomTemperature()
        {
            return Random.Range(MinTemperature, MaxTemperature);
        }

        /// <summary>
        /// Makes a weighted pick by walking a running total of rates until it reaches a random
        /// point. With rates 0.1, 0.05, 0.4, 0.45 and a draw of 0.3, the totals 0.1, 0.15, 0.55
        /// stop at the third type, Cloudy. A zero-rate type can only win when the draw equals the
        /// running total exactly.
        /// </summary>
        public WeatherType randomWeather()
        {
            if (weatherRateSum > 0)
            {
                float rand = Random.Range(0f, weatherRateSum);
                float current = 0;
                foreach (var weather in Weathers)
                {
                    current += weather.Rate;
                    if (current >= rand)
                    {
                        // Returns the list's own instance, not a clone, so the active Weather is
                        // shared with the climate entry.
                        return weather;
                    }
                }
            }

            // Fallback - should never happen
            return new Sunny(1f);
        }

        /// <summary>
        /// Loaded data restores only Weathers and the temperatures, so the cached sum, RainChance
        /// and AverageCloudiness are rebuilt after loading.
        /// </summary>
        public override void deserialize(SerializationContext context, Dictionary<string, object> values)
        {
            base.deserialize(context, values);
            updateRates();
        }

        /// <summary>
        /// Compares by weather mix only: temperatures and list order are ignored, and types with a
        /// rate of 0 or below are skipped. [Rainy 0, Sunny 1] equals [Sunny 1], while a different
        /// rate for any type makes them unequal.
        /// </summary>
        public bool Equals(WeatherMonth other)
        {
            if (other == null)
            {
                return false;
            }
            var weatherNonZeroRates = new Dictionary<System.Type, float>();
            foreach (var weather in Weathers)
            {
                if (weather.Rate > 0)
                {
                    // Keyed by runtime type, so if a type appears twice, the later rate overwrites
                    // the earlier one.
                    weatherNonZeroRates[weather.GetType()] = weather.Rate;
                }
            }

            int actualCountOtherNonZeroRates = 0;
            foreach (var otherWeather in other.Weathers)
            {
                if (otherWeather.Rate <= 0f)
                {
                    continue;
                }
                actualCountOtherNonZeroRates++;
                float weatherRate;
                if (weatherNonZeroRates.TryGetValue(otherWeather.GetType(), out weatherRate))
                {
                    if (!otherWeather.Rate.Equals(weatherRate))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            // The count check catches types this month has that the other lacks. A type repeated
            // in the other list also makes the counts differ.
            return actualCountOtherNonZeroRates == weatherNonZeroRates.Count;
        }
    }

    /// <summary>
    /// Base of the weather kinds. Rate is the relative weight used by WeatherMonth, and each
    /// subclass fixes a cloudiness range, its start and stop side effects on the controller, and
    /// its icon.
    /// </summary>
    public abstract class WeatherType : SerializedRawObject, System.ICloneable
    {
        [Serialized]
        public float Rate { get; set; }

        /// <summary>
        /// Uses Unity's float Random.Range, so the result lies between MinCloudiness and
        /// MaxCloudiness.
        /// </summary>
        public float randomCloudiness()
        {
            return Random.Range(MinCloudiness, MaxCloudiness);
        }

        public abstract float MinCloudiness { get; }

        public abstract float MaxCloudiness { get; }

        public abstract object Clone();

        public abstract void onStart(WeatherController weatherController);

        public abstract void onStop(WeatherController weatherController);

        public abstract Sprite getSprite(WeatherController weatherController);

        protected WeatherType()
        {
        }

        protected WeatherType(float rate)
        {
            Rate = rate;
        }
    }

    public class Sunny : WeatherType
    {
        public Sunny()
        {
        }

        public Sunny(float rate) : base(rate)
        {
        }

        public override float MinCloudiness => 0.25f;

        public override float MaxCloudiness => 0.5f;

        /// <summary>
        /// Sunny and Cloudy both select the sun ambient switch and leave the rain object alone.
        /// </summary>
        public override void onStart(WeatherController weatherController)
        {
            Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.ambient.name, EventAction.SetSwitch, ScriptableSingleton<SoundAssetManager>.Instance.ambientSun);
        }

        public override void onStop(WeatherController weatherController)
        {
        }

        public override Sprite getSprite(WeatherController weatherController)
        {
            return weatherController.sunnySprite;
        }

        public override object Clone()
        {
            return new Sunny(Rate);
        }
    }

    public class Cloudy : WeatherType
    {
        public Cloudy()
        {
        }

        public Cloudy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness => 0.5f;
        public override float MaxCloudiness => 0.75f;

        public override void onStart(WeatherController weatherController)
        {
            Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.ambient.name, EventAction.SetSwitch, ScriptableSingleton<SoundAssetManager>.Instance.ambientSun);
        }

        public override void onStop(WeatherController weatherController)
        {
        }

        public override Sprite getSprite(WeatherController weatherController)
        {
            return weatherController.cloudySprite;
        }

        public override object Clone()
        {
            return new Cloudy(Rate);
        }
    }

    public class Rainy : WeatherType
    {
        public Rainy()
        {
        }

        public Rainy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness => 0.75f;
        public override float MaxCloudiness => 1;

        /// <summary>
        /// Being nested in WeatherController, this type can reach the private rainController. It
        /// reuses an existing rain object or instantiates one, sets normal rain speed with no
        /// lightning, and switches the ambient sound to rain.
        /// </summary>
        public override void onStart(WeatherController weatherController)
        {
            if (weatherController.rainController == null)
                weatherController.rainController = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.rainControllerGO);
            weatherController.rainController.rainFallSpeed = RainController.RAIN_SPEED.RAIN;
            weatherController.rainController.lightning = false;
            Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.ambient.name, EventAction.SetSwitch, ScriptableSingleton<SoundAssetManager>.Instance.ambientRain);
        }

        /// <summary>
        /// Stormy does the same. Clearing the field lets the next rain type create a fresh object.
        /// </summary>
        public override void onStop(WeatherController weatherController)
        {
            if (weatherController.rainController != null)
            {
                weatherController.rainController.Kill();
                weatherController.rainController = null;
            }
        }

        public override Sprite getSprite(WeatherController weatherController)
        {
            return weatherController.rainSprite;
        }

        public override object Clone()
        {
            return new Rainy(Rate);
        }
    }

    public class Stormy : WeatherType
    {
        public Stormy()
        {
        }

        public Stormy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness => 0.9f;

        public override float MaxCloudiness => 1;

        public override void onStart(WeatherController weatherController)
        {
            if (weatherController.rainController == null)
                weatherController.rainController = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.rainControllerGO);
            // Same as Rainy, but with storm speed and lightning on. The cloudiness range of 0.9 to
            // 1 overlaps the top of Rainy's range.
            weatherController.rainController.rainFallSpeed = RainController.RAIN_SPEED.STORM;
            weatherController.rainController.lightning = true;
            Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.ambient.name, EventAction.SetSwitch, ScriptableSingleton<SoundAssetManager>.Instance.ambientRain);
        }

        public override void onStop(WeatherController weatherController)
        {
            if (weatherController.rainController != null)
            {
                weatherController.rainController.Kill();
                weatherController.rainController = null;
            }
        }

        public override Sprite getSprite(WeatherController weatherController)
        {
            return weatherController.stormySprite;
        }

        public override object Clone()
        {
            return new Stormy(Rate);
        }
    }
}
