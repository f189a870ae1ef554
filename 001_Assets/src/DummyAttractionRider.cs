/*
 * Acts as an attraction rider with fixed tastes: one settable intensity, no generosity, a neutral
 * price rating and no past visits.
 */
using UnityEngine;

public class DummyAttractionRider : IAttractionRider
{
    private float preferredIntensity;
    
    public void setPreferredIntensity(float intensity)
    {
        this.preferredIntensity = intensity;
    }
    
    /// <summary>
    /// Min and max both return the preferred intensity, so the accepted range is a single point.
    /// </summary>
    public float getMinIntensity()
    {
        return this.preferredIntensity;
    }
    
    public float getMaxIntensity()
    {
        return this.preferredIntensity;
    }
    
    public float getGenerosity()
    {
        return 0;
    }
    
    public float ratePriceStatisfaction(float price, float worth)
    {
        return 0.5f;
    }
    
    public void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime)
    {
        previousVisitsCount = 0;
        lastVisitTime = 0;
    }
}
