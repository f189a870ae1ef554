/*
 * Simulates one bird of a Flock. While flying, Update applies boids-style steering each frame:
 * attraction to the shared flock target, plus separation, cohesion, velocity matching, obstacle
 * avoidance and jitter while the bird is on screen. When the flock is in LANDING state and a bird
 * reaches the target, it sets perched and runs a coroutine that descends to the terrain. It then
 * idles with hops and head bobs until a random roll, a shockwave or the cursor makes it unperch,
 * which puts the whole flock back in FLYING. Chirps play on an independent real-time countdown.
 */
using UnityEngine;
using System.Collections;

public class Bird : MonoBehaviour
{
    [System.NonSerialized]
    public static readonly int animationParamIsFlying = Animator.StringToHash("IsFlying");

    public FabricEvent flapSound;
    public FabricEvent chirpSound;
    public GameObject flyingStateObject;
    public GameObject perchedStateObject;

    public Flock flock { private get; set; }
    
    /// <summary>
    /// About 5.56 units per second; flockingBehaviour clamps speed to this.
    /// </summary>
    private const float maxSpeed = 50.0f / 9;
    private Animator animator;
    private Renderer meshRenderer;
    private bool perched;
    private bool onGround;
    private Vector3 velocity;
    private float chirpCountdown;
    
    void Awake()
    {
        animator = GetComponent<Animator>();
        if (flyingStateObject != null) {
            meshRenderer = flyingStateObject.GetComponent<Renderer>();
        } else {
            meshRenderer = GetComponent<Renderer>();
        }

        if (perchedStateObject != null) {
            perchedStateObject.SetActive(false);
        }

        transform.parent = GameController.Instance.park.unclassifiedParent.transform;
        resetChirpCountdown();
    }
    
    void Update()
    {
        animator.SetBool(animationParamIsFlying, !onGround);

        if (!perched) {
            flockingBehaviour();
            // InverseLerp gives 1 at rest and 0 from speed 5/9 upward, so the animation runs
            // between 1x and 2.5x and is faster when slow: at speed 5/18 it runs at 1.25x.
            animator.speed = Mathf.Max(1, Mathf.InverseLerp(5.0f / 9, 0, velocity.magnitude) * 2.5f);
        }

        // Counts in real time, so chirps keep their spacing at any game speed; rain suppresses
        // only the sound, not the reset.
        chirpCountdown -= Time.unscaledDeltaTime;
        if (chirpCountdown < 0) {
            if (!GameController.Instance.park.weatherController.IsRaining) {
                Fabric.EventManager.Instance.PostEvent(chirpSound.name, gameObject);
            }
            resetChirpCountdown();
        }
    }

    IEnumerator perchingBehaviour()
    {
        Vector3 pos = transform.position;
        while (true) {
            LandPatch patch = GameController.Instance.park.getTerrain(pos);
            // Terrain height falls back to 0 where no land patch exists.
            float terrainHeight = 0;
            if (patch != null) {
                terrainHeight = patch.getPoint(pos).y;
            }

            // Landing ends once the bird is at or below the ground; it is snapped to the surface
            // and set upright.
            if (pos.y <= terrainHeight) {
                pos.y = terrainHeight;
                transform.up = Vector3.up;
                transform.position = pos;
                break;
            }

            Vector3 dir = flock.target - transform.position;
            dir.y = 0;

            Vector3 acc = ruleAvoidObstacles() + ruleKeepDistance() * 0.6f + dir * 0.3f;
            // The downward pull grows by one third per unit of height and stays between 0.5 and
            // 9.8: a bird 6 units up is pulled by 2.
            acc.y -= Mathf.Max(0.5f, Mathf.Min(9.8f, ((pos.y - terrainHeight) / 3)));

            velocity += acc * Time.deltaTime;
            velocity -= velocity * 0.5f * Time.deltaTime;
            pos += velocity * Time.deltaTime;

            Vector3 viewDir = velocity;
            viewDir.y *= 0.2f;
            transform.forward = viewDir;
            transform.position = pos;

            yield return null;
        }

        onGround = true;
        
        if (flyingStateObject != null) {
            flyingStateObject.SetActive(false);
        }
        if (perchedStateObject != null) {
            perchedStateObject.SetActive(true);
        }

        float t = 0;
        Vector3 perchingPosition = transform.position;
        
        while (perched) {
            if (!meshRenderer.isVisible) {
                yield return null;
            }

            // Each perched frame has a 1 in 10 chance of a hop; within a hop, a 1 in 15 chance
            // switches the animation to flying until the hop ends.
            if (Random.Range(0, 10) == 0) {
                t = 0;
                if (Random.Range(0, 15) == 0) {
                    onGround = false;
                }
                float startY = transform.position.y;
                float jumpHeight = Random.Range(0.01f, 0.03f);
                Vector2 randomVector = Random.insideUnitCircle / 15;
                Vector3 jumpToPosition = perchingPosition;
                jumpToPosition.x += randomVector.x;
                jumpToPosition.z += randomVector.y;
                Vector3 jumpDirection = (jumpToPosition - pos).normalized;

                while (t < 1) {
                    // Each hop lasts about 0.2 seconds of game time, and the sine height offset
                    // returns to zero at t = 1.
                    float dt = Time.deltaTime * 5;
                    t = Mathf.Clamp01(t + dt);
                    jumpToPosition.y = startY + Mathf.Sin(t * Mathf.PI * 2) * jumpHeight;
                    pos = Vector3.Lerp(pos, jumpToPosition, t);
                    transform.position = pos;
                    
                    if (jumpDirection != Vector3.zero) {
                        transform.forward = Vector3.Lerp(transform.forward, jumpDirection, t);
                    }
                    
                    yield return null;
                }
                onGround = true;
                pos.y = startY;
                transform.position = pos;
            } else if (Random.Range(0, 15) == 0) {
                t = 0;
                Vector3 eulerRotation = transform.eulerAngles;
                while (t < 1) {
                    float dt = Time.deltaTime * 5;
                    t = Mathf.Clamp01(t + dt);
                    // The head bob pitches up to 50 degrees and back over the same 0.2 seconds.
                    eulerRotation.x = Mathf.Sin(t * Mathf.PI) * 50;
                    transform.eulerAngles = eulerRotation;

                    yield return null;
                }
            }

            // The chance to take off is 1 in this value: a perched bird in a flock of 4 gets 100,
            // lowered by 20 per flying flockmate so that it tends to follow its flock. Because
            // this bird is perched, at least 40 remains.
            int unperchProbability = 20 + flock.birds.Length * 20;
            if (flock.state == Flock.State.FLYING) {
                var numBirdsFlying = 0;

                foreach (var bird in flock.birds) {
                    if (!bird.perched) {
                        numBirdsFlying++;
                    }
                }

                unperchProbability -= numBirdsFlying * 20;
            }

            if (Random.Range(0, unperchProbability) == 0) {
                unperch();
            }

            if (ShockwaveController.Instance.getAccelerationVector(transform.position) != Vector3.zero) {
                unperch();
                Fabric.EventManager.Instance.PostEvent(chirpSound.name, gameObject);
            }

            var screenPoint = Camera.main.WorldToScreenPoint(transform.position);
            // A cursor within 25 screen pixels scares the bird off.
            if (Vector2.Distance(screenPoint, Input.mousePosition) < 25) {
                unperch();
                Fabric.EventManager.Instance.PostEvent(chirpSound.name, gameObject);
            }

            yield return null;
        }
    }

    private void resetChirpCountdown()
    {
        chirpCountdown = Random.Range(15, 60);
    }

    private void unperch()
    {
        // Several triggers can fire in one frame; this guard keeps the later ones from repeating
        // the take-off.
        if (!perched) return;
        
        perched = false;
        onGround = false;
        if (flyingStateObject != null) {
            flyingStateObject.SetActive(true);
        }
        if (perchedStateObject != null) {
            perchedStateObject.SetActive(false);
        }
        
        // Only the first bird to leave a landed flock picks a new target, set to the minimum
        // flight height of 10; later birds join the existing target.
        if (flock.state != Flock.State.FLYING) {
            flock.generateNewTarget();
            flock.target.y = 10;
        }
        
        velocity = Vector3.zero;
        flock.state = Flock.State.FLYING;
        
        Fabric.EventManager.Instance.PostEvent(flapSound.name, gameObject);
    }

    private void flockingBehaviour()
    {
        var acceleration = ruleMoveTowards();
        acceleration *= 0.6f;

        // Birds off screen skip the neighbour rules and only steer toward the target.
        if (meshRenderer.isVisible) {
            var separation = ruleKeepDistance();
            var cohesion = ruleFlyTowardsCentre();
            var alignment = ruleMatchVelocity();
            var obstacleAvoidance = ruleAvoidObstacles();

            var randomJitter = Random.insideUnitSphere;
            separation *= 0.6f;
            cohesion *= 0.2f;
            alignment *= 0.2f;

            acceleration += separation + cohesion + alignment + obstacleAvoidance + randomJitter;
        }

        velocity += acceleration * Time.deltaTime;

        var magnitudeSqr = velocity.sqrMagnitude;
        if (magnitudeSqr >= maxSpeed * maxSpeed) {
            velocity = velocity.normalized * maxSpeed;
        }

        // Drag removes a quarter of the velocity per second, applied after the speed cap.
        velocity -= (velocity * 0.25f) * Time.deltaTime;
        
        var position = transform.position + velocity * Time.deltaTime;
        transform.position = position;

        if (velocity != Vector3.zero) {
            var viewDirection = velocity;
            viewDirection.y *= 0.2f;
            transform.forward = viewDirection;
        }
    }

    private Vector3 ruleMoveTowards()
    {
        Debug.DrawLine(transform.position, flock.target, Color.magenta);
        
        var vec = flock.target - transform.position;
        if (flock.state == Flock.State.LANDING) {
            // While landing only horizontal distance counts, so the bird can arrive above the
            // target and descend in the perching coroutine.
            vec.y = 0;
        }

        // A squared distance of 2 means within about 1.41 units.
        if (vec.sqrMagnitude <= 2) {
            if (flock.state == Flock.State.LANDING) {
                perched = true;
                
                StopCoroutine("perchingBehaviour");
                StartCoroutine("perchingBehaviour");

                return vec;
            }

            // For a flock marked to despawn, this call destroys its birds and raises OnDespawned
            // instead of moving the target.
            flock.generateNewTarget();

            LandPatch patch = GameController.Instance.park.getTerrain(flock.target);
            // One arrival in five switches the flock to landing, and only over terrain without
            // water.
            if (Random.Range(0, 5) == 0 && patch != null && !patch.hasWater()) {
                flock.state = Flock.State.LANDING;
            }
        }

        return vec;
    }

    private Vector3 ruleKeepDistance()
    {
        var result = Vector3.zero;

        foreach (var bird in flock.birds) {
            if (bird == this || bird.perched) {
                continue;
            }

            var distanceSqr = (bird.transform.position - transform.position).sqrMagnitude;
            // Pushes back along the offset to each flying flockmate within about 0.71 units
            // (squared 0.5); perched birds are ignored.
            if (distanceSqr <= 0.5f) {
                result -= bird.transform.position - transform.position;
            }
        }

        return result;
    }

    private Vector3 ruleFlyTowardsCentre()
    {
        var center = Vector3.zero;

        int numBirds = 0;
        foreach (var bird in flock.birds) {
            if (bird == this || bird.perched) {
                continue;
            }

            center += bird.transform.position;
            numBirds++;
        }

        if (numBirds > 0) {
            center = center / numBirds;
            // Steers toward the mean position of the other flying birds; with none, the rule
            // contributes nothing.
            var vec = center - transform.position;

            return vec;
        }

        return Vector3.zero;
    }

    private Vector3 ruleMatchVelocity()
    {
        var result = Vector3.zero;

        var numBirds = 0;
        foreach (var bird in flock.birds) {
            if (bird == this || bird.perched) {
                continue;
            }

            result += bird.velocity;
            numBirds++;
        }

        if (numBirds > 0) {
            result /= numBirds;
            
            // The mean velocity of the other flying birds minus this bird's own.
            return result - velocity;
        }

        return Vector3.zero;
    }

    private Vector3 ruleAvoidObstacles()
    {
        var nextPosition = transform.position + velocity * Time.deltaTime;
        // Looks one frame ahead; if that point falls in a build-volume box, the rule pushes away
        // from the box centre with the vertical part scaled to a tenth.
        var bounds = Collisions.Instance.getBoundingBoxThisPointIsIn(nextPosition, BoundingVolume.Layers.Buildvolume);

        if (bounds.HasValue) {
            var vec = transform.position - bounds.Value.center;
            vec.y *= 0.1f;

            return vec;
        }

        return Vector3.zero;
    }
}
