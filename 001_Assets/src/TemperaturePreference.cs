/// <summary>
/// Temperature preference whose first member, NONE, is 0 and so the default value.
/// </summary>
public enum TemperaturePreference
{
  NONE,
  COLD,
  HOT,
}
