/*
 * Controls lighting frame by frame. Start stores the key light's scene intensity and fills
 * seasonSettings with one preset per Calendar season, indexed by the season's integer value. Each
 * preset holds light angle, intensity, shadow strength and tangents for the red, green and blue
 * color-correction curves. Update works out which two presets the current moment lies between and
 * how far along it is. It then eases the key light's intensity toward the stored default, or
 * toward half of it while the weather controller reports rain. lerpAnimationCurve blends the
 * tangents of a curve's first two keys between two presets.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Season = Calendar.Season;

public class LightMoodController : MonoBehaviour
{
    public Light keyLight;
    public ColorCorrectionCurves c;
    AnimationCurve ac;

    /// <summary>
    /// Captured in Start from the scene's light, so rain dimming always works from the original
    /// value rather than compounding.
    /// </summary>
    private float defaultKeyLightIntensity;

    /// <summary>
    /// The Start and End keyframes stand for the first and second key of each channel's curve;
    /// lerpAnimationCurve reads only their tangents, not their times or values.
    /// </summary>
    class Settings
    {
        public Quaternion keyLightRotation;
        public float keyLightIntensity;
        public float shadowStrength;
        public Keyframe redKeyframeStart, greenKeyframeStart, blueKeyframeStart;
        public Keyframe redKeyframeEnd, greenKeyframeEnd, blueKeyframeEnd;
    }

    /// <summary>
    /// Four slots, so Season must cast to 0 to 3; Update wraps its neighbour indices within that
    /// range.
    /// </summary>
    Settings[] seasonSettings = new Settings[4];

    // Start is called before the first frame update
    void Start()
    {
        defaultKeyLightIntensity = keyLight.intensity;

        Settings spring = new Settings()
        {
            keyLightIntensity = 0.85f,
            keyLightRotation = Quaternion.Euler(25f, 315f, 0f),
            shadowStrength = 0.2f,
            redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f), redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            greenKeyframeStart = new Keyframe(0f, 0f, 0f, 1f), greenKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            blueKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f), blueKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f),
        };

        Settings summer = new Settings()
        {
            keyLightIntensity = 0.9f,
            keyLightRotation = Quaternion.Euler(35f, 315f, 0f),
            shadowStrength = 0.35f,
            redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f), redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            greenKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f), greenKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f),
            blueKeyframeStart = new Keyframe(0f, 0f, 0f, 1f), blueKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
        };

        Settings autumn = new Settings()
        {
            keyLightIntensity = 1f,
            keyLightRotation = Quaternion.Euler(45f, 315f, 0f),
            shadowStrength = 0.5f,
            redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f), redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            greenKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f), greenKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f),
            blueKeyframeStart = new Keyframe(0f, 0f, 0f, 1f), blueKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
        };

        Settings winter = new Settings()
        {
            keyLightIntensity = 0.9f,
            keyLightRotation = Quaternion.Euler(35f, 315f, 0f),
            shadowStrength = 0.35f,
            redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f), redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            greenKeyframeStart = new Keyframe(0f, 0f, 0f, 1f), greenKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            blueKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f), blueKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f),
        };

        seasonSettings[(int)Season.SPRING] = spring;
        seasonSettings[(int)Season.SUMMER] = summer;
        seasonSettings[(int)Season.AUTUMN] = autumn;
        seasonSettings[(int)Season.WINTER] = winter;
    }

    // Update is called once per frame
    void Update()
    {
        int currentSeason = (int)Calendar.getSeason();
        float seasonProgress = Calendar.getSeasonProgress();

        Settings fromSeasonSettings;
        Settings toSeasonSettings;
        float lightingT;

        // Each preset is fully reached at the middle of its season. In the first half, the blend
        // runs from the previous season, e.g. progress 0.2 in summer gives spring to summer with t
        // 0.7; the season before index 0 wraps to 3.
        if (seasonProgress < 0.5f)
        {
            int fromSeasonI = currentSeason - 1;
            if (fromSeasonI < 0)
            {
                fromSeasonI = 3;
            }

            toSeasonSettings = seasonSettings[currentSeason];
            fromSeasonSettings = seasonSettings[fromSeasonI];

            lightingT = seasonProgress + 0.5f;
        }
        else
        {
            // In the second half, the blend runs toward the next season, e.g. progress 0.75 in
            // summer gives summer to autumn with t 0.25; the last index wraps to 0.
            int toSeasonI = currentSeason + 1;
            if (toSeasonI > 3)
            {
                toSeasonI = 0;
            }

            fromSeasonSettings = seasonSettings[currentSeason];
            toSeasonSettings = seasonSettings[toSeasonI];

            lightingT = seasonProgress - 0.5f;
        }

        float targetLightIntensity = defaultKeyLightIntensity;
        // The null check lets the light run before or without a weather controller.
        if (GameController.Instance.park.weatherController != null && GameController.Instance.park.weatherController.IsRaining)
        {
            targetLightIntensity *= 0.5f;
        }

        // Each frame moves deltaTime times 0.5 of the remaining gap, an eased approach of about
        // 0.8 percent per frame at 60 frames per second, so rain dims the light over several
        // seconds.
        keyLight.intensity = Mathf.Lerp(keyLight.intensity, targetLightIntensity, Time.deltaTime * 0.5f);
    }

    private void lerpAnimationCurve(AnimationCurve curve, Keyframe fromStart, Keyframe fromEnd, Keyframe toStart, Keyframe toEnd, float t)
    {
        // AnimationCurve.keys hands back a copy, so the edited array must be assigned back for the
        // change to take effect; the curve needs at least two keys.
        Keyframe[] keyframes = curve.keys;

        keyframes[0].inTangent = Mathf.Lerp(fromStart.inTangent, toStart.inTangent, t);
        keyframes[0].outTangent = Mathf.Lerp(fromStart.outTangent, toStart.outTangent, t);

        keyframes[1].inTangent = Mathf.Lerp(fromEnd.inTangent, toEnd.inTangent, t);
        keyframes[1].outTangent = Mathf.Lerp(fromEnd.outTangent, toEnd.outTangent, t);

        curve.keys = keyframes;
    }
}
