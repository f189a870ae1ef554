/// <summary>
/// Why a person died; Person.die picks the notification text from it.
/// </summary>
public enum DeathReason
{
    DROWNED,
    COASTER_CRASHED
}
