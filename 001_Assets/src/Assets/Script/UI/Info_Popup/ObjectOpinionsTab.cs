/*
 * Tab that shows guest satisfaction with an opinionable object. On setObject it points the
 * thoughts list at the target and draws the current rate once. It then redraws on every
 * OnSatisfactionRateChanged until the window closes.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class ObjectOpinionsTab<T> : ObjectInfoTab<T> where T : SerializedMonoBehaviour, IOpinionableObject
    {
        [SerializeField] private PaletteGradient sliderColorPaletteGradient;
        [SerializeField] private Slider satisfactionSlider;
        [SerializeField] private Text satisfactionPercentText;
        [SerializeField] private CollectedThoughtsList collectedThoughtsList;

        public override void setObject(T t)
        {
            base.setObject(t);

            collectedThoughtsList.setThoughtsTarget(t);

            updateStats();
            t.OnSatisfactionRateChanged += updateStats;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            getObject().OnSatisfactionRateChanged -= updateStats;
        }

        private void updateStats()
        {
            // The rate is used as a 0–1 fraction, since normalizedValue and Gradient.Evaluate both
            // take that range. For example, 0.75 fills the slider three quarters and tints it with
            // the gradient colour at 0.75.
            float percentage = getObject().getSatisfactionRate();
            satisfactionPercentText.text = TextUtility.formatPercentage(percentage, 0);
            satisfactionSlider.normalizedValue = percentage;
            satisfactionSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(percentage);
        }
    }
}
