public interface IAdvertisable
{
	string getAdvertisingName();
}
