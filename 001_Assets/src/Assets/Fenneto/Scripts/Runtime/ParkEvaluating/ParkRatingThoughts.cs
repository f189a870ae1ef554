/// <summary>
/// Supplies random guest remarks about park cleanliness and prices. Each getter picks one line from
/// its own fixed English pool, passes it to I18N.GetString and returns that result. The pools are
/// static and read-only in practice, and the class keeps no other state, so the getters can be
/// called in any order and from anywhere.
/// </summary>
public abstract class ParkRatingThoughts
{
    /// <summary>
    /// Pools differ in size (8, 8, 8 and 11 lines). Each getter reads its own array's Length, so
    /// lines can be added or removed without touching the selection code.
    /// </summary>
    private static string[] cleanParkThoughts = new[]
    {
        "It's a really clean park!", "The park is amazingly clean.", "Everything is really clean.",
        "There's not much trash, it's really nice.",
        "The janitors are doing a really good job keeping everything clean.", "I'm really impressed how tidy this park is.",
        "One of my favorite things is how tidy everything is.", "Everything's neat and tidy! That's great."
    };

    private static string[] dirtyParkThoughts = new[]
    {
        "The park is disgustingly dirty.", "Everything is super dirty, it's disgusting.", "There's trash everywhere!",
        "Having to wade through piles of trash is really disgusting.",
        "I didn't like how dirty everything is, there's so much trash.",
        "They really need to do something about the trash everywhere.",
        "Can't they do something about all the trash? It's a shame.", "This park is really filthy, urgh."
    };

    private static string[] goodPricesThoughts = new[]
    {
        "You really get a lot for your money.", "The prices are super low.", "Absolutely worth the money!",
        "The prices are so low, can they even make a profit with this park?", "I can't believe how affordable everything is.",
        "Well, they offered a lot considering the prices.", "I wouldn't even mind paying a bit more!",
        "I surely would pay more for what they're offering!"
    };

    private static string[] badPricesThoughts = new[]
    {
        "I'm not sure if the prices are really worth it.",
        "It might be a nice park, but the prices are horrible.", "What a rip-off.", "The prices are too damn high!",
        "The prices should really be lower.", "I don't think it's really worth the money.", "The prices are insane.",
        "Everything costs so much!", "I'm not satisfied with how expensive everything is.",
        "They should reconsider their prices.", "I'll have to save some money before I can afford my next trip..."
    };

    public static string getCleanParkThought()
    {
        // The int overload of Random.Range excludes its upper bound, so with 8 lines the index is
        // 0 to 7 and never runs past the end.
        return I18N.GetString(cleanParkThoughts[UnityEngine.Random.Range(0, cleanParkThoughts.Length)]);
    }

    public static string getDirtyParkThought()
    {
        return I18N.GetString(dirtyParkThoughts[UnityEngine.Random.Range(0, dirtyParkThoughts.Length)]);
    }

    public static string getGoodPricesThought()
    {
        return I18N.GetString(goodPricesThoughts[UnityEngine.Random.Range(0, goodPricesThoughts.Length)]);
    }

    public static string getBadPricesThought()
    {
        // Same selection as the other getters. With 11 lines the index ranges from 0 to 10.
        return I18N.GetString(badPricesThoughts[UnityEngine.Random.Range(0, badPricesThoughts.Length)]);
    }
}
