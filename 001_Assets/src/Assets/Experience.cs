using UnityEngine;

/// <summary>
/// Something a person did at some place and time; kept in their ExperienceLog and matched by long term plans.
/// </summary>
public abstract class Experience : SerializedRawObject
{
    [Serialized] public Vector3 position;
    [Serialized] public int timeStamp;

    protected Experience()
    {
        timeStamp = ParkInfo.ParkTime;
    }

    protected Experience(Vector3 position) : this()
    {
        this.position = position;
    }

    public abstract string getDescription();

    public virtual bool isEqualTo(Experience other)
    {
        return other != null && other.GetType() == GetType();
    }
}
