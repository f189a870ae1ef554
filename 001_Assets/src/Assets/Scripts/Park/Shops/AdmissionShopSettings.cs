public class AdmissionShopSettings : ShopSettings
{
	[Serialized]
	public float price;

	// if true, the price is kept the same as in the other shops of this kind
	[Serialized]
	public bool synchronizedPrice = true;
}
