/*
 * Formats numbers, money, dates, durations and physical quantities as display strings, localizing
 * wording through I18N and choosing metric or imperial units from Settings.Instance.unitSystem.
 * Each unit quantity has a matching convert-to-display function and unit-name getter, which the
 * format functions join as "value unit". Every method is static and keeps no state, so the result
 * depends only on the arguments and the current settings and currency format.
 */
using System;
using Fabric;
using UnityEngine;

public abstract class TextUtility
{
    public static string formatNumber(float number, int decimals = 2)
    {
        return number.ToString("N" + decimals);
    }

    public static string formatNumber(long number)
    {
        return number.ToString("N0");
    }

    public static string formatPercentage(float value, int decimals = 0)
    {
        return formatNumber(value * 100f, decimals) + "%";
    }

    /// <summary>
    /// Renders a height as a whole number plus the nearest eighth glyph. Subtracting 1/16 first
    /// moves each bin edge halfway between eighths, so each glyph covers the range centred on its
    /// eighth. Example: 3.3 gives whole 3 and shifted fraction 0.2375, which is below 0.25, so the
    /// quarter glyph is used and the result is "3 ¼". A shifted fraction below zero (original below
    /// 0.0625) drops the fraction. At 0.875 or more (original 0.9375 or more) the height is rounded
    /// up to the next whole number.
    /// </summary>
    public static string formatHeightmark(float height)
    {
        float wholeHeight = Mathf.FloorToInt(height);
        float fraction = height - wholeHeight;
        fraction -= 0.0625f;
        char fractionChar = '?';
        if (fraction < 0f)
        {
            return wholeHeight.ToString();
        }
        if ((double)fraction < 0.125)
        {
            fractionChar = '\u215b';
        }
        else if ((double)fraction < 0.25)
        {
            fractionChar = '\u00bc';
        }
        else if ((double)fraction < 0.375)
        {
            fractionChar = '\u215c';
        }
        else if ((double)fraction < 0.5)
        {
            fractionChar = '\u00bd';
        }
        else if ((double)fraction < 0.625)
        {
            fractionChar = '\u215d';
        }
        else if ((double)fraction < 0.75)
        {
            fractionChar = '\u00be';
        }
        else if ((double)fraction < 0.875)
        {
            fractionChar = '\u215e';
        }
        else
        {
            return Mathf.RoundToInt(height).ToString();
        }
        return wholeHeight + " " + fractionChar;
    }

    /// <summary>
    /// If rounding to cents gives the same value as rounding to whole units, the price has no
    /// visible cents and is shown without decimals. For example, 12.004 gives 12 both ways.
    /// Otherwise, 12.25 versus 12 falls through to formatMoney with default currency decimals.
    /// </summary>
    public static string formatPrice(float money)
    {
        if (Mathf.Round(money * 100f) / 100f == Mathf.Round(money))
        {
            return money.ToString("C0", GameController.currencyFormat);
        }
        return formatMoney(money);
    }

    public static string formatMoney(float money)
    {
        return money.ToString("C", GameController.currencyFormat);
    }

    public static string formatTemperature(float temperature)
    {
        if (Settings.Instance.unitSystem != Settings.UnitSystem.IMPERIAL)
        {
            return temperature.ToString("F0") + "°C";
        }
        return (temperature * 1.8f + 32f).ToString("F0") + "°F";
    }

    public static string formatTime(int seconds)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
        return $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
    }

    /// <summary>
    /// The argument is multiplied by 1000 before FromMilliseconds, so 1.5 becomes 1500 ms and
    /// prints "00:00:01:500". Hours is TimeSpan's 0 to 23 component, so whole days are not shown.
    /// </summary>
    public static string formatTime(float milliseconds)
    {
        TimeSpan timeSpan = TimeSpan.FromMilliseconds(Mathf.RoundToInt(milliseconds * 1000f));
        return $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}:{timeSpan.Milliseconds:D2}";
    }

    public static string formatTimeMinutes(int seconds)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
        return $"{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
    }

    public static string formatDate(int time)
    {
        return I18N.GetString("{0}, Year {1}", Calendar.getMonthName(Calendar.getMonth(time)), Calendar.getYear(time));
    }

    /// <summary>
    /// Time units here are 75 per week, 300 per month and 3600 per year (12 months). For example,
    /// 4000 gives 1 year with 400 left, which is more than 300, so it reads "1 year, 1 month". A
    /// remainder of exactly 300 or less shows years only. Anything under 75 is "Few days".
    /// </summary>
    public static string formatTimespan(int time)
    {
        if (time >= 3600)
        {
            int years = time / 3600;
            time -= years * 300 * 12;
            if (time > 300)
            {
                return string.Concat(I18N.GetPluralString("{0} year", "{0} years", years), ", ", I18N.GetPluralString("{0} month", "{0} months", time / 300));
            }
            return I18N.GetPluralString("{0} year", "{0} years", years);
        }
        if (time >= 300)
        {
            return I18N.GetPluralString("{0} month", "{0} months", time / 300);
        }
        if (time >= 75)
        {
            return I18N.GetPluralString("{0} week", "{0} weeks", time / 75);
        }
        return I18N.GetString("Few days");
    }

    /// <summary>
    /// Thresholds are strict, so exactly 0.9 is "High" and exactly 0.3 is "Low".
    /// </summary>
    public static string getRideRatingCategoryName(float ratingValue)
    {
        if (ratingValue > 0.9f)
        {
            return I18N.GetString("Very High");
        }
        if (ratingValue > 0.6f)
        {
            return I18N.GetString("High");
        }
        if (ratingValue > 0.3f)
        {
            return I18N.GetString("Medium");
        }
        return I18N.GetString("Low");
    }

    /// <summary>
    /// Multiplying m/s by 3.6 gives km/h, and dividing that by 1.609344 km per mile gives mph.
    /// </summary>
    public static float convertToDisplayVelocity(float velocityMS)
    {
        if (Settings.Instance.unitSystem != Settings.UnitSystem.IMPERIAL)
        {
            return velocityMS * 3.6f;
        }
        return velocityMS * 3.6f * 1f / 1.609344f;
    }

    // This converts the units from the current unit system back to meters/s
    // reversing convertToDisplayVelocity
    public static float convertFromDisplayVelocity(float displayVelocity)
    {
        if (Settings.Instance.unitSystem != Settings.UnitSystem.IMPERIAL)
        {
            return displayVelocity * 0.2777778f;
        }
        return displayVelocity * 0.2777778f * 1.609344f;
    }

    public static string getVelocityUnit()
    {
        if (Settings.Instance.unitSystem != Settings.UnitSystem.IMPERIAL)
        {
            return "km/h";
        }
        return "mph";
    }

    /// <summary>
    /// Imperial output divides meters by the code's meters-per-foot constant. The area conversion
    /// below divides by that constant squared.
    /// </summary>
    public static float convertToDisplayDistance(float distanceMeters)
    {
        if (Settings.Instance.unitSystem != Settings.UnitSystem.IMPERIAL)
        {
            return distanceMeters;
        }
        return distanceMeters * 1f / 0.3048006f;
    }

    public static string getDistanceUnit()
    {
        if (Settings.Instance.unitSystem != Settings.UnitSystem.IMPERIAL)
        {
            return "m";
        }
        return "ft";
    }

    public static float convertToDisplayArea(float areaSquareMeters)
    {
        if (Settings.Instance.unitSystem != Settings.UnitSystem.IMPERIAL)
        {
            return areaSquareMeters;
        }
        return areaSquareMeters * 1f / (0.3048006f * 0.3048006f);
    }

    public static string getAreaUnit()
    {
        if (Settings.Instance.unitSystem != Settings.UnitSystem.IMPERIAL)
        {
            return "m²";
        }
        return "ft²";
    }

    // Use it to get just the valueString or to parse a single value into a string
    // Use formatVelocity to output the velocity with correct units

    public static string formatVelocityValue(float velocity, int decimals = 2)
    {
        // The absolute value is taken, so the sign is dropped. The "#.00" custom format omits a
        // leading zero, so 0.5 m/s in metric (1.8 km/h) prints "1.80", while 0.1 km/h would print
        // ".10".
        return Mathf.Abs(convertToDisplayVelocity(velocity)).ToString("#." + new string('0', decimals));
    }

    public static string formatVelocity(float velocity, int decimals = 2)
    {
        return formatVelocityValue(velocity, decimals) + ' ' + getVelocityUnit();
    }

    public static string formatDistance(float distanceInMeters)
    {
        return convertToDisplayDistance(distanceInMeters).ToString("F2") + ' ' + getDistanceUnit();
    }

    public static string formatArea(float areaInSqMeters)
    {
        return convertToDisplayArea(areaInSqMeters).ToString("F2") + ' ' + getAreaUnit();
    }

    /// <summary>
    /// When TryParse fails, result stays 0, so bad input converts to 0 m/s. The input is read in
    /// display units and converted back to m/s.
    /// </summary>
    public static float parseVelocity(string velocity)
    {
        float result = 0.0f;
        float.TryParse(velocity, out result);
        return convertFromDisplayVelocity(result);
    }

    public static string formatGs(float g)
    {
        return g.ToString("F2") + " G";
    }
}
