/*
 * Base for all person behaviours, as components on the person's object. Each stays disabled from
 * Awake until switched to. onChangeToThisBehaviour enables it and then runs Initialize;
 * onChangeAwayFromThisBehaviour disables it again.
 */
using System;
using UnityEngine;

public abstract class PersonBehaviour : SerializedMonoBehaviour
{
    /// <summary>
    /// The person this behaviour is attached to.
    /// </summary>
    [NonSerialized]
    public Person person;

    protected override void Awake()
    {
        base.Awake();
        person = GetComponent<Person>();
        // Only the active behaviour is enabled.
        enabled = false;
    }

    public virtual void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        enabled = true;
        Initialize(isDeserialized);
    }

    protected virtual void Initialize(bool isDeserialized)
    {
    }

    public virtual void onChangeAwayFromThisBehaviour()
    {
        enabled = false;
    }

    public virtual void tick(float deltaTime)
    {
    }

    public virtual void onReachedNewBlock()
    {
    }

    public virtual bool canBeInterrupted()
    {
        return false;
    }

    public virtual bool canPoseArms()
    {
        return false;
    }

    /// <summary>
    /// Subclasses override these defaults; the base is not interruptible, poses no arms and walks
    /// at least 0.2.
    /// </summary>
    public virtual float getMinWalkingSpeed()
    {
        return 0.2f;
    }

    /// <summary>
    /// Seconds between two ticks of this behaviour while the person isn't visible.
    /// </summary>
    public virtual float getTickDelta()
    {
        return 0.25f;
    }

    public virtual PersonStatus getStatus()
    {
        return new PersonStatus(getDescription());
    }
}
