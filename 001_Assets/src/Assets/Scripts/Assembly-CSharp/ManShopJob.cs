/*
 * Shopkeeper job to go to and staff a shop. It ends once the shop is gone and is always workable.
 * On assignment it switches the employee to ManShopBehaviour, and it is hidden from the UI.
 */
using UnityEngine;

public class ManShopJob : Job {

	public ManShopJob() {}

	public ManShopJob(ProductShop shop) {
		this.shop = shop;
	}

	[SerializedReference]
	public ProductShop shop { get; private set; }

	public override bool hasBecomeIrrelevant (){
		return base.hasBecomeIrrelevant() || shop == null;
	}

	public override bool canBeAssignedTo(Employee employee) {
		// Reach and distance use the shop's transform position, while zone matching uses its
		// center position.
		if(!(employee is Shopkeeper) || !ConnectivityMapper.Instance.canReachEmployees(employee.transform.position, shop.transform.position)) {
			return false;
		}

		return isWithinProximity(employee.transform.position, shop.transform.position);
	}

	public override Vector3 getZoneAssocPosition() {
		return shop.centerPosition;
	}

	public override bool canBeWorkedOn() {
		return true;
	}

	protected override void onAssignTo(Employee employee) {
		var manShopBehaviour = employee.getBehaviour<ManShopBehaviour>();
		manShopBehaviour.job = this;
		employee.changeBehaviour(manShopBehaviour);
	}

	public override string getDescription() {
		return I18N.GetString("Walk to shop");
	}

	public override bool exposeInUI() {
		return false;
	}
}
