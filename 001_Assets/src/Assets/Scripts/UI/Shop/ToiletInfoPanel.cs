/*
 * Shows a toilet's dirtiness and the time since it was last cleaned. It refreshes on the toilet's
 * dirtiness event and once per second. The event subscription is dropped when the window closes.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class ToiletInfoPanel : ObjectInfoTab<Shop>
{
    [SerializeField] private PaletteGradient sliderColorPaletteGradient;

    [SerializeField] private Slider dirtinessSlider;
    [SerializeField] private Text dirtinessPercentText;
    [SerializeField] private Text lastCleanedText;

    /// <summary>
    /// Casts on each read and gives null for a shop that is not a Toilet.
    /// </summary>
    private Toilet Toilet
    {
        get { return getObject() as Toilet; }
    }
    
    public override void setObject(Shop shop)
    {
        base.setObject(shop);
        Toilet.OnDirtinessChanged += updateStats;
        // Called by method name, first after one second and then every second, so renaming
        // updateStats breaks this call without a compile error. It keeps the last-cleaned time
        // advancing between dirtiness events.
        InvokeRepeating("updateStats", 1, 1);
        updateStats();
    }

    protected override void onWindowClose(UIWindowFrame window)
    {
        base.onWindowClose(window);
        Toilet.OnDirtinessChanged -= updateStats;
    }

    private void updateStats()
    {
        lastCleanedText.text = I18N.GetString("<b>Last cleaned:</b> {0} ago", TextUtility.formatTime(ParkInfo.ParkTime - Toilet.lastCleanedTime));
        
        var dirtiness = Toilet.dirtiness;
        dirtinessPercentText.text = TextUtility.formatNumber(dirtiness * 100, 2) + '%';
        dirtinessSlider.normalizedValue = dirtiness;
        // The gradient is read backwards: dirtiness 0.25 shows 25% in the text and takes the color
        // at 0.75, so a clean toilet gets the gradient's end color.
        dirtinessSlider.fillRect.GetComponent<Image>().color =
            sliderColorPaletteGradient.gradient.Evaluate(1f - dirtiness);
    }
}
