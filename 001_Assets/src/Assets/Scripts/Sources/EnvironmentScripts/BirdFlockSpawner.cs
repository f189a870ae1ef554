/*
 * Populates the park with bird flocks and keeps their species in step with the season. Start
 * spawns a number of flocks scaled to the park area, each holding weighted-random Bird instances
 * tied to one Flock. When a month change selects a different bird set, every tracked flock is sent
 * off the park edge. Once a flock reports that it has despawned, it is dropped from the list, and
 * a replacement from the current set enters from that edge and flies to a random point inside the
 * park.
 */
using System.Collections.Generic;
using UnityEngine;

public class BirdFlockSpawner : MonoBehaviour
{
    public BirdType[] summerBirds;
    public BirdType[] winterBirds;

    private BirdType[] currentBirdTypes;
    
    public int minBirdsPerFlock = 2;
    public int maxBirdsPerFlock = 6;

    private List<Flock> flocks = new List<Flock>();
    
    private Park park;

    [System.Serializable]
    public struct BirdType
    {
        public Bird birdGO;

        [Range(0, 1)]
        public float spawnProbability;
    }

    void Awake()
    {
        currentBirdTypes = getCurrentBirdTypes();
    }

    void Start()
    {
        park = GameController.Instance.park;
        // Integer division makes the count step by 5 per 100 units of the area's square root: a
        // 250 by 250 park gives 250 / 100 = 2, times 5 = 10 flocks. A root under 100 clamps up to
        // 1, and the result is capped at 50.
        var numFlocks = Mathf.Min(50, Mathf.Max(1, Mathf.RoundToInt(Mathf.Sqrt(park.xSize * park.zSize)) / 100 * 5));
        // The integer upper bound is exclusive, so a count of 10 yields between 2 and 9 flocks.
        var maxFlocks = Random.Range(numFlocks / 4, numFlocks);
        
        for (int i = 0; i < maxFlocks; i++) {
            var flockOrigin = new Vector3(Random.Range(0, park.xSize), 15, Random.Range(0, park.zSize));
            spawnFlock(currentBirdTypes, flockOrigin);
        }

        EventManager.Instance.OnMonthChanged += onMonthChanged;
    }

    void OnDestroy()
    {
        if (GameController.Instance.isQuittingGame) {
            return;
        }
        
        EventManager.Instance.OnMonthChanged -= onMonthChanged;
    }

    private void onMonthChanged(int newMonth)
    {
        var newBirdTypes = getCurrentBirdTypes();
        // Compares array references, so flocks leave only when the choice switches between the two
        // configured arrays.
        if (newBirdTypes != currentBirdTypes) {
            currentBirdTypes = newBirdTypes;

            foreach (var flock in flocks) {
                // Despawn points lie 50 units beyond the z = 0 edge of the park.
                var despawnPosition = new Vector3(Random.Range(0, park.xSize), 15, -50);
                flock.despawn(despawnPosition);
            }
        }
    }

    private void onFlockDespawned(Flock flock)
    {
        // Only flocks still in the list are replaced, so a repeated report spawns nothing.
        if (flocks.Remove(flock)) {
            var despawnPosition = new Vector3(Random.Range(0, park.xSize), 15, -50);
            var newFlock = spawnFlock(currentBirdTypes, despawnPosition);
            newFlock.target = new Vector3(Random.Range(0, park.xSize), 15, Random.Range(0, park.zSize));
        }
    }

    private BirdType[] getCurrentBirdTypes()
    {
        var today = System.DateTime.Now;
        // One fixed day of the year always uses the winter set, whatever the season.
        if (today.Month == 10 && today.Day == 31) {
            return winterBirds;
        }
        
        var season = Calendar.getSeason();
        if (season == Calendar.Season.AUTUMN || season == Calendar.Season.WINTER) {
            return winterBirds;
        } else {
            return summerBirds;
        }
    }

    private Flock spawnFlock(BirdType[] birdTypes, Vector3 flockOrigin)
    {
        float totalProbability = 0;
        foreach (var bird in birdTypes) {
            totalProbability += bird.spawnProbability;
        }

        var flock = new Flock();
        flock.target = flockOrigin;
        
        // The integer upper bound is exclusive, hence the + 1; the defaults give 2 to 6 birds.
        var spawnedBirds = Random.Range(minBirdsPerFlock, maxBirdsPerFlock + 1);
        flock.birds = new Bird[spawnedBirds];
        
        for (int i = 0; i < spawnedBirds; i++) {
            Bird prefabToInstantiate = null;
            // Roulette selection: with weights 0.5 and 0.3 the total is 0.8, and a roll of 0.6
            // passes the first running sum of 0.5 and picks the second type at 0.8.
            var rand = Random.Range(0, totalProbability);
            float val = 0;
            foreach (var bird in birdTypes) {
                val += bird.spawnProbability;
                if (val >= rand) {
                    prefabToInstantiate = bird.birdGO;
                    break;
                }
            }

            var birdInstance = Instantiate(prefabToInstantiate);
            birdInstance.flock = flock;
            birdInstance.transform.position = flockOrigin;

            flock.birds[i] = birdInstance;
        }

        flock.OnDespawned += onFlockDespawned;
        flocks.Add(flock);

        return flock;
    }
}
