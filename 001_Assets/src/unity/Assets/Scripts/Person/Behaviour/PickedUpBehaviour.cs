using UnityEngine;

/// <summary>
/// The person hangs from the player's claw; the PersonPickUpTool moves them and drops them again.
/// </summary>
public class PickedUpBehaviour : PersonBehaviour
{
    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        person.velocity = Vector3.zero;
    }

    public override string getDescription()
    {
        return I18N.GetString("Being carried around");
    }
}
