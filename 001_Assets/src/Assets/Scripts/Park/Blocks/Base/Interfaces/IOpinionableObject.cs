public interface IOpinionableObject
{
	event EventHandlers.OnSatisfactionRateChangedHandler OnSatisfactionRateChanged;

	float getSatisfactionRate();
}
