/*
 * Makes the person the shopkeeper of the ProductShop block they stand on. Entering checks the shop
 * and falls back to RoamingBehaviour, Initialize registers the person, and leaving unregisters
 * them.
 */
using UnityEngine;

public class SellProductsBehaviour : PersonBehaviour {

	private ProductShop productShop;

	public SellProductsBehaviour () {
	}


	public override void onChangeToThisBehaviour (PersonBehaviour fromBehaviour, bool isDeserialized)
	{
		productShop = person.currentBlock as ProductShop;
		// Each failed check returns before base.onChangeToThisBehaviour, so the base entry logic
		// is skipped after the switch to roaming.
		if (productShop == null) {
			Debug.LogWarning ("Tried to sell products, but is not on a ProductShop tile!");
			person.instantlyChangeBehaviour<RoamingBehaviour> ();
			return;
		}
		if (!productShop.requiresShopkeeper) {
			Debug.LogWarning ("Tried to sell products in a shop (" + productShop.getReferenceName () + ") that doesn't require a shopkeeper!");
			person.instantlyChangeBehaviour<RoamingBehaviour> ();
			return;
		}
		if (productShop.shopkeeper != null) {
			Debug.LogWarning ("Tried to sell products in a shop (" + productShop.getReferenceName () + ") that already has a shopkeeper!");
			person.instantlyChangeBehaviour<RoamingBehaviour> ();
			return;
		}
		base.onChangeToThisBehaviour (fromBehaviour, isDeserialized);
	}

	protected override void Initialize (bool isDeserialized)
	{
		base.Initialize (isDeserialized);
		// The cast assumes the person is a Shopkeeper; any other person type throws
		// InvalidCastException here.
		productShop.setShopkeeper ((Shopkeeper)person);
	}

	public override void onChangeAwayFromThisBehaviour ()
	{
		base.onChangeAwayFromThisBehaviour ();
		// The slot is cleared only while it still holds this person, so a different shopkeeper's
		// registration is left intact.
		if (productShop != null && productShop.shopkeeper == person) {
			productShop.setShopkeeper (null);
		}
	}

	public override string getDescription ()
	{
		return I18N.GetString ("Selling stuff");
	}
}
