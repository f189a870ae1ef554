/// <summary>
/// Research categories, numbered by declaration order from 0 (FLATRIDE) to 5 (STATISTICS).
/// </summary>
public enum ResearchCategoryType
{
     FLATRIDE,
     TRACKED_RIDE,
     TRANSPORT_RIDE,
     DECO,
     SHOPS,
     STATISTICS
}
