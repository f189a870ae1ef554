using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pile of resource crates on a deliveries pad. Crates above the visible height are hidden.
/// </summary>
public class DeliveryStack {

	private const float crateHeight = 0.3f;
	private const int maxVisibleCrates = 4;

	// where handymen pick crates up, if they can't walk onto the pad itself
	public bool overridePickupPosition;
	public Vector3 pickupPosition;

	private readonly Vector3 position;
	private readonly List<ResourceDelivery> deliveries = new List<ResourceDelivery>();

	public DeliveryStack(Vector3 position) {
		this.position = position;
	}

	public List<ResourceDelivery> getDeliveries() {
		return new List<ResourceDelivery>(deliveries);
	}

	public void addDelivery(ResourceDelivery delivery) {
		delivery.removeFromStack();
		deliveries.Add(delivery);
		delivery.onHasBeenPutOnStack(this);
		arrange();
	}

	public void removeDelivery(ResourceDelivery delivery) {
		if(deliveries.Remove(delivery)) {
			delivery.gameObject.SetActive(true);
			delivery.onHasBeenRemovedFromStack(this);
			arrange();
		}
	}

	private void arrange() {
		for(int i = 0; i < deliveries.Count; i++) {
			deliveries[i].transform.position = position + Vector3.up * crateHeight * Mathf.Min(i, maxVisibleCrates - 1);
			deliveries[i].gameObject.SetActive(i < maxVisibleCrates);
		}
	}
}
