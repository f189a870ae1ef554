/*
 * Spawns a rain particle system, if the rain graphics setting is on, that follows the main camera
 * each frame and plays faster in storms. When lightning is on, it strikes a random park tile at
 * its highest terrain height at random intervals of 5 to 30 seconds.
 */
using UnityEngine;

// Rain around the camera while it rains; in storms lightning also strikes somewhere in the park now and then.
public class RainController : MonoBehaviour
{
    public enum RAIN_SPEED
    {
        RAIN,
        STORM
    }

    public ParticleSystem rainParticlesGO;

    public RAIN_SPEED rainFallSpeed;

    public bool lightning;

    private ParticleSystem rainParticles;

    private float nextLightningTime;

    private void Start()
    {
        if (Settings.Instance.graphicsRainEffect)
        {
            InstantiateRainParticles();
        }
        // The first strike comes at least 5 seconds after start.
        nextLightningTime = Time.time + Random.Range(5f, 30f);
    }

    private void Update()
    {
        if (rainParticles != null)
        {
            rainParticles.transform.position = Camera.main.transform.position;
            rainParticles.playbackSpeed = rainFallSpeed == RAIN_SPEED.STORM ? 1.5f : 1f;
        }
        if (lightning && Time.time > nextLightningTime)
        {
            nextLightningTime = Time.time + Random.Range(5f, 30f);
            Park park = GameController.Instance.park;
            // Integer Random.Range excludes the maximum, so x stays within 0 to xSize-1.
            int x = Random.Range(0, park.xSize);
            int z = Random.Range(0, park.zSize);
            spawnLightning(new Vector3(x, park.getTerrain(x, z).getHighestHeight(), z));
        }
    }

    public void InstantiateRainParticles()
    {
        // Guarded so a second call doesn't create another system; KillRainParticles clears the
        // field so the system can be created again.
        if (rainParticles == null)
        {
            rainParticles = Instantiate(rainParticlesGO, transform);
        }
    }

    public void KillRainParticles()
    {
        if (rainParticles != null)
        {
            Destroy(rainParticles.gameObject);
            rainParticles = null;
        }
    }

    public static void spawnLightning(Vector3 position)
    {
        ParticleSystem strike = Instantiate(ScriptableSingleton<AssetManager>.Instance.lightningStrikeGO, position, Quaternion.identity);
        // The strike object is destroyed once its particle duration has passed.
        Destroy(strike.gameObject, strike.duration);
    }

    public void Kill()
    {
        Destroy(gameObject);
    }
}
