/*
 * Simulates a person who fell into water: they drop in, bob at the surface, and after a delay sink
 * and die. Initialize starts the drowning animation and screaming mouth and, on a fresh start that
 * is not deserialized, spawns a two-second splashdown effect at water level. Each tick drains
 * happiness and thirst, adds tiredness, and moves the person with gravity, buoyancy and damping.
 * It also keeps a splash particle system at the surface while they float. Tick ends the behaviour
 * by switching to terrain traversal once the person is clear of the water, or calls die after
 * sinking. onChangeAwayFromThisBehaviour stops the splashes and releases the animation and mouth
 * locks.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class DrowningBehaviour : PersonBehaviour
{
    private const float drowningDuration = 90f;
    /// <summary>
    /// Seconds spent drowning; Initialize resets it to zero, even after deserialization.
    /// </summary>
    private float drowningSinceTime;
    /// <summary>
    /// floating pins the person to the bobbing waterline; sinking, set once the delay has passed,
    /// disables the upward push.
    /// </summary>
    private bool floating, sinking;
    private ParticleSystem drowningSplashes;

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        // anim
        person.animator.Play(Person.animationDrowning);
        person.animator.SetBool(Person.animationParamIsDrowning, true);
        person.setAnimationSpeedFromWalkingSpeed(0f);
        person.lockMouthTo(PeopleFaceMaterialManager.MouthType.SCREAMING);

        drowningSinceTime = 0f;
        floating = false;
        sinking = false;
        
        if (isDeserialized)
            return;

        LandPatch terrain = gameController.park.getTerrain(person.transform.position);
        var splashdownPos = person.transform.position;
        splashdownPos.y = terrain.WaterHeight;
        var splashdownGO = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.drowningSplashdownGO);
        splashdownGO.transform.parent = gameController.park.unclassifiedParent.transform;
        splashdownGO.transform.position = splashdownPos;
        Object.Destroy(splashdownGO.gameObject, 2f);
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);
        
        person.interpolateMovement();

        // misc needs
        person.Happiness -= deltaTime / (drowningDuration * Mathf.Lerp(1f, 1.25f, person.Patience));
        person.Tiredness += deltaTime / drowningDuration/2f;
        person.Thirst -= deltaTime/ drowningDuration/2f;

        drowningSinceTime += deltaTime;

        Vector3 pos = person.currentPosition;
        LandPatch terrain = gameController.park.getTerrain(pos);

        var waterPos = pos;
        // Target surface height: water level plus the wave offset, lowered 0.36 for the body below
        // the surface, plus a bob of amplitude 0.0125 at 8 radians per second.
        waterPos.y = terrain.WaterHeight + Utility.getWaveOffset(pos) - 0.36f + // -(person height in water)
                     Mathf.Sin(Time.time * 8) * 0.0125f;

        // Being 0.25 above still water level means the person has reached land or shallows, so
        // normal traversal takes over.
        if (pos.y > terrain.WaterHeight + 0.25f)    // -(person height in water) +(person height above water)
        {
            person.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
            return;
        }

        if (!floating)
        {
            // Above the waterline gravity pulls down; below it, an upward push of 4 per second
            // squared applies until sinking starts.
            if (pos.y > waterPos.y)
                person.velocity.y -= 9.81f * deltaTime;
            else if (!sinking)
                person.velocity += Vector3.up * 4 * deltaTime;
            // Movement uses a third of the velocity, e.g. a downward speed of 3 moves the person 1
            // unit per second.
            pos += person.velocity * 0.33333334f * deltaTime;
        }

        // Rising or resting at or above the waterline latches floating; the thought is only spoken
        // on that first transition.
        if (person.velocity.y >= 0 && pos.y >= waterPos.y)
        {
            var spashdownPos = waterPos;
            spashdownPos.y = terrain.WaterHeight;
            if(drowningSplashes == null)
            {
                drowningSplashes = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.drowningSplashesGO);
                drowningSplashes.transform.parent = gameController.park.unclassifiedParent.transform;
            }
            drowningSplashes.transform.position = spashdownPos;

            if (!floating)
            {
                string[] sayings = { "Help!", "I can't swim!", "Glub glubbb..."};
                // The int overload of Random.Range excludes the upper bound, so guests with max
                // intensity above 0.75 get the happy line with a 1 in 10 chance.
                if(person.MaxIntensity > 0.75f && Random.Range(0, 10) == 0)
                    person.think(new Thought(I18N.GetString("Weeee! Splish splash!"), Thought.Emotion.HAPPY));
                else
                    person.think(new Thought(I18N.GetString(sayings[Random.Range(0, sayings.Length)]), Thought.Emotion.SAD));
            }
            floating = true;
        }

        if (floating)
        {
            pos = waterPos;
            person.velocity.y = 0f;
        }

        if (person.velocity.y < 0)
        {
            // While falling, the terrain height clamps the position and stops all motion.
            float terrainHeight = gameController.park.getHeightAt(pos);
            if (pos.y < terrainHeight)
            {
                pos.y = terrainHeight;
                person.velocity = Vector3.zero;
            }
        }

        person.currentPosition = pos;

        // Damping: at a deltaTime of 0.1 the velocity keeps 80.2% of itself per tick.
        person.velocity -= person.velocity * 0.99f * deltaTime * 2f;

        // The delay before sinking grows with tiredness: 90 seconds at Tiredness 0 and 135 at
        // Tiredness 1; death follows 10 seconds after the delay.
        float drownSinceDelay = drowningDuration * Mathf.Lerp(1f, 1.5f, person.Tiredness);
        if (drowningSinceTime > drownSinceDelay)
        {
            floating = false;
            sinking = true;

            person.velocity -= Vector3.up * 3 * deltaTime;

            if (drowningSinceTime > drownSinceDelay + 10f)
            {
                person.die(DeathReason.DROWNED);
            }
        }
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        // anim
        if(drowningSplashes != null)
        {
            // Stop lets existing particles finish before the object is destroyed two seconds
            // later.
            drowningSplashes.Stop();
            Object.Destroy(drowningSplashes.gameObject, 2f);
            drowningSplashes = null;
        }
        person.animator.SetBool(Person.animationParamIsDrowning, false);
        person.unlockMouth();
    }

    public override string getDescription()
    {
        return I18N.GetString("Drowning");
    }
}
