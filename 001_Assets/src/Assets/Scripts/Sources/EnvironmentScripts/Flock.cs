using UnityEngine;

/// <summary>
/// Represents a collection of birds that belong together and fly around together.
/// </summary>
public class Flock
{
    /// <summary>
    /// Determines whether the flock lands on the ground once it has reached its target or continues flying indefinitely.
    /// </summary>
    public State state;
    
    /// <summary>
    /// Shared by all birds. Each bird steers toward it, and the first to arrive moves it.
    /// </summary>
    public Vector3 target;
    public Bird[] birds;

    /// <summary>
    /// Set by despawn. The next generateNewTarget call destroys the flock instead of moving the
    /// target.
    /// </summary>
    private bool shouldDespawn;

    /// <summary>
    /// Delegate that describes the method signature of the despawned callback.
    /// </summary>
    /// <param name="flock">The flock that has been despawned.</param>
    public delegate void OnDespawnedHandler(Flock flock);

    /// <summary>
    /// Occurs when this flock reaches its initial target after <see cref="despawn"/> was called.
    /// </summary>
    public event OnDespawnedHandler OnDespawned;

    /// <summary>
    /// Minimum height of the flying phase
    /// </summary>
    public const float minFlightHeight = 10.0f;

    /// <summary>
    /// Maximum height of the flying phase
    /// </summary>
    public const float maxFlightHeight = 15.0f;
    
    public enum State
    {
        FLYING,
        LANDING
    };

    /// <summary>
    /// Generates the next random target to fly towards.
    /// </summary>
    public void generateNewTarget()
    {
        // Runs when the first bird reaches the despawn point. All birds are destroyed and the
        // target is left unchanged.
        if (shouldDespawn) {
            foreach (var bird in birds) {
                Object.Destroy(bird.gameObject);
            }

            if (OnDespawned != null) {
                OnDespawned(this);
            }

            return;
        }

        // Random walk of up to ±4 horizontally and ±2 vertically. The result is clamped to the
        // park area and to heights of 10..15.
        target += new Vector3(Random.Range(-4.0f, 4.0f), Random.Range(-2.0f, 2.0f), Random.Range(-4.0f, 4.0f));

        if (target.x < 0) {
            target.x = 0;
        } else if (target.x > GameController.Instance.park.xSize) {
            target.x = GameController.Instance.park.xSize;
        }

        if (target.y < minFlightHeight) {
            target.y = minFlightHeight;
        } else if (target.y > maxFlightHeight) {
            target.y = maxFlightHeight;
        }

        if (target.z < 0) {
            target.z = 0;
        } else if (target.z > GameController.Instance.park.zSize) {
            target.z = GameController.Instance.park.zSize;
        }
    }

    /// <summary>
    /// The flock flies to despawnPosition and is removed on arrival.
    /// </summary>
    public void despawn(Vector3 despawnPosition)
    {
        target = despawnPosition;
        shouldDespawn = true;
    }
}
