/*
 * Base for market research graphs: each subclass fills its results from a guest sample drawn here,
 * applies a per-instance skew, and gives titles for display.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract class GraphResult : SerializedRawObject
{
    protected const int fuzzyRange = 15;
    protected const int spread = 2;

    /// <summary>
    /// Chosen once per instance; the integer Random.Range excludes its maximum, so the skew is −2
    /// to 1.
    /// </summary>
    protected int skew = Random.Range(-spread, spread);

    protected GraphResult() { }

    public abstract void calculate(float reach);

    public abstract string getGraphTitle();
    public abstract string getYAxisTitle();
    public abstract string getXAxisTitle();

    public abstract List<Vector2> getResults();

    protected List<Guest> getPopulation(float reach)
    {
        // Each guest is kept with chance of about reach, so the sample size varies from call to
        // call.
        return GameController.Instance.park.getGuests()
            .Where(g => UnityEngine.Random.value > 1f - reach)
            .ToList();
    }
}
