/*
 * Binds a slider to an attraction's round count, centred on its default.
 * setAttractionSettingRounds must run first, because onRoundsCountChanged writes through the
 * stored setting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionSettingRoundsUI : MonoBehaviour
    {
        [SerializeField]
        private Text labelText;

        [SerializeField]
        private Text roundsCountText;

        [SerializeField]
        private Slider roundsCountSlider;

        private AttractionSettingRounds attractionSettingRounds;

        public void setAttractionSettingRounds(AttractionSettingRounds attractionSettingRounds)
        {
            this.attractionSettingRounds = attractionSettingRounds;

            int rounds = attractionSettingRounds.rounds;

            // Mathf.RoundToInt rounds halves to even. For a default of 5, half rounds to 2, giving
            // a range of 3 to 7. For a default of 1, half rounds to 0, giving 1 to 2 through the
            // +1 floor.
            roundsCountSlider.minValue = Mathf.Max(1, attractionSettingRounds.defaultRounds - Mathf.RoundToInt(attractionSettingRounds.defaultRounds / 2f));
            roundsCountSlider.maxValue = Mathf.Max(attractionSettingRounds.defaultRounds + 1, attractionSettingRounds.defaultRounds + Mathf.RoundToInt(attractionSettingRounds.defaultRounds / 2f));
            roundsCountSlider.value = rounds;
            updateRoundsCountLabel();
        }

        public void setLabelText(string labelTextString)
        {
            labelText.text = labelTextString;
        }

        public void onRoundsCountChanged(float value)
        {
            // Rounding keeps the stored count whole even if the slider reports a fractional value.
            attractionSettingRounds.rounds = Mathf.RoundToInt(value);
            updateRoundsCountLabel();
        }

        private void updateRoundsCountLabel()
        {
            roundsCountText.text = attractionSettingRounds.rounds.ToString();
        }
    }
}
