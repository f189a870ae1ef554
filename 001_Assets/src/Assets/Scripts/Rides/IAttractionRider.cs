/// <summary>
/// Someone whose interest in an attraction can be gauged.
/// </summary>
public interface IAttractionRider
{
    float getMinIntensity();
    float getMaxIntensity();
    float getGenerosity();
    float ratePriceStatisfaction(float price, float worth);
    void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime);
}
