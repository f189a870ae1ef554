/*
 * Binds a whole-number slider to an attraction's duration, with each slider step worth 15 duration
 * units. setAttractionSettingDuration must run before onDurationChanged, which writes through the
 * stored setting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionSettingDurationUI : MonoBehaviour
    {
        [SerializeField]
        private Text labelText;

        [SerializeField]
        private Text durationText;

        [SerializeField]
        private Slider durationSlider;

        private AttractionSettingDuration attractionSettingDuration;

        private const int stepSize = 15;

        public void setAttractionSettingDuration(AttractionSettingDuration attractionSettingDuration)
        {
            this.attractionSettingDuration = attractionSettingDuration;

            int duration = attractionSettingDuration.duration;

            // Integer division truncates. For a default of 120: min = max(1, 60/15) = 4 and max =
            // max(9, 180/15) = 12, so the slider spans 60 to 180. The +1 floor keeps a small
            // default from giving an empty range.
            durationSlider.minValue = Mathf.Max(1, (attractionSettingDuration.defaultDuration - Mathf.RoundToInt(attractionSettingDuration.defaultDuration / 2f)) / stepSize);
            durationSlider.maxValue = Mathf.Max(attractionSettingDuration.defaultDuration / stepSize + 1, (attractionSettingDuration.defaultDuration + Mathf.RoundToInt(attractionSettingDuration.defaultDuration / 2f)) / stepSize);
            durationSlider.wholeNumbers = true;
            // A duration that is not a multiple of 15 is truncated to the step below for the
            // slider position.
            durationSlider.value = duration / stepSize;
            updateDurationLabel();
        }

        public void setLabelText(string labelTextString)
        {
            labelText.text = labelTextString;
        }

        public void onDurationChanged(float value)
        {
            // Converts the slider step back to units, so the stored duration is always a multiple
            // of 15 after a change.
            attractionSettingDuration.duration = Mathf.RoundToInt(value) * stepSize;
            updateDurationLabel();
        }

        private void updateDurationLabel()
        {
            durationText.text = TextUtility.formatTimeMinutes(attractionSettingDuration.duration);
        }
    }
}
