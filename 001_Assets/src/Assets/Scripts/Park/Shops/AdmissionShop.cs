// A shop guests pay an entrance fee for to use it (e.g. toilets).
public abstract class AdmissionShop : Shop
{
	public float defaultPrice;

	private AdmissionShopSettings admissionShopSettings;

	public override ShopSettings getSettings()
	{
		if (admissionShopSettings == null)
		{
			// not synchronized until the price is known, so this shop doesn't report its own empty price
			admissionShopSettings = new AdmissionShopSettings { synchronizedPrice = false };
			admissionShopSettings.price = gameController.park.getSynchronizedAdmissionPrice(this);
			admissionShopSettings.synchronizedPrice = true;
		}
		return admissionShopSettings;
	}

	public float getPrice()
	{
		return ((AdmissionShopSettings)getSettings()).price;
	}

	public void setPrice(float price)
	{
		AdmissionShopSettings settings = (AdmissionShopSettings)getSettings();
		settings.price = price;
		if (settings.synchronizedPrice)
		{
			gameController.park.setSynchronizedAdmissionPrice(this, price);
		}
	}

	// value the guest really gets out of using this shop, and the value he expects before using it
	public abstract float calculateRealisticValueFor(Person person);

	public abstract float calculatePerceivedValueFor(Person person);

	protected float getIndividuallyAdjustedValue(float amount, Person person)
	{
		return amount * person.getGenerosityMultiplicator();
	}
}
