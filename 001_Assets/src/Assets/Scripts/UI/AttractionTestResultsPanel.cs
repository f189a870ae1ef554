/*
 * Shows an attraction's test results as rich text: the duration, plus excitement, intensity and
 * nausea ratings each with its category name. A red warning heads the text when the stats are
 * outdated. The text is rebuilt in setObject, on each enable once an attraction is set, and on
 * OnStatsChanged until the window closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    internal class AttractionTestResultsPanel : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private Text statsText;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);
            updateStats();
            attraction.OnStatsChanged += updateStats;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (getObject() != null)
            {
                updateStats();
            }
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);
            getObject().OnStatsChanged -= updateStats;
        }

        private void updateStats()
        {
            var text = string.Empty;
            if (getObject().statsAreOutdated)
            {
                text += "<color=#ff0000ff><b>" + I18N.GetString("Outdated values. Awaiting new test results...") +
                        "</b></color>\n";
            }
            // Duration is rounded to a whole number before it is formatted.
            text += I18N.GetString("<b>Duration:</b> {0}", TextUtility.formatTime(Mathf.RoundToInt(getObject().duration)));
            // Each rating is shown times 100 with one decimal, so 0.4567 reads as about 45.7. The
            // category name is looked up from the unscaled rating.
            text += '\n' + I18N.GetString("<b>Excitement:</b> {0} ({1})", TextUtility.formatNumber(getObject().getExcitementRating() * 100, 1),
                        TextUtility.getRideRatingCategoryName(getObject().getExcitementRating()));
            text += '\n' + I18N.GetString("<b>Intensity:</b> {0} ({1})", TextUtility.formatNumber(getObject().getIntensityRating() * 100, 1),
                        TextUtility.getRideRatingCategoryName(getObject().getIntensityRating()));
            text += '\n' + I18N.GetString("<b>Nausea:</b> {0} ({1})", TextUtility.formatNumber(getObject().getNauseaRating() * 100, 1),
                        TextUtility.getRideRatingCategoryName(getObject().getNauseaRating()));
            statsText.text = text;
        }
    }
}
