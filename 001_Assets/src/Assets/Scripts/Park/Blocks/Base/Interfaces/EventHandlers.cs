public static class EventHandlers
{
	public delegate void OnSatisfactionRateChangedHandler();

	public delegate void OnCustomizedNameChangedHandler();
}
