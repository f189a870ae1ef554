using System;

/// <summary>
/// One step of a long term plan: the experience that completes it, and what to do when it starts, ends,
/// or when the person's behaviour changes in between.
/// </summary>
public struct ExpectedExperience
{
    public Experience experience;
    public Action onStartedTakeAction;
    public Action onFinishedTakeAction;
    public Action<PersonBehaviour, PersonBehaviour> OnBehaviourChanged;
}
