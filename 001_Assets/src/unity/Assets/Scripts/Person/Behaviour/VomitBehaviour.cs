/*
 * Stops a guest in place for three seconds to throw up. Initialize halts movement, picks the
 * violent animation when nausea is above 0.9, and posts the vomit sound event if one is assigned.
 * tick drops the vomit once, halfway through, and returns the guest to roaming when the time runs
 * out.
 */
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A sick guest stops and throws up onto the path.
/// </summary>
public class VomitBehaviour : GuestBehaviour
{
    private const float vomitDuration = 3f;

    private float remainingTime;
    private bool hasVomited;

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
        person.animator.Play(person.Nausea > 0.9f ? Guest.animationVomitViolent : Guest.animationVomit);
        if (ScriptableSingleton<SoundAssetManager>.Instance.personVomit != null)
            Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.personVomit.name, gameObject);

        remainingTime = vomitDuration;
        hasVomited = false;
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        remainingTime -= deltaTime;
        // hasVomited stops the halfway point from firing again on later ticks. With a 3 s duration
        // it fires once the remaining time falls below 1.5 s.
        if (!hasVomited && remainingTime < vomitDuration / 2f)
        {
            hasVomited = true;
            vomit();
        }

        if (remainingTime <= 0f)
            person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    private void vomit()
    {
        // The vomit is placed 0.15 units ahead of the guest, uses one of two prefabs at random,
        // lies flat (90° on x) and has a random heading.
        Vector3 position = person.transform.position + person.transform.forward * 0.15f;
        Vomit vomit = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Vomit>(
            Random.Range(0, 2) == 0 ? Prefabs.Vomit1 : Prefabs.Vomit2, position,
            Quaternion.Euler(90f, Random.Range(0f, 360f), 0f));
        vomit.Initialize();

        // Nausea drops to a quarter, so 0.8 becomes 0.2.
        person.Nausea *= 0.25f;
        person.Happiness -= 0.1f;
        person.think(new Thought(I18N.GetString("I feel sick..."), Thought.Emotion.SICK));
        guest.setPukeCountdown();
    }

    public override string getDescription()
    {
        return I18N.GetString("Throwing up");
    }
}
