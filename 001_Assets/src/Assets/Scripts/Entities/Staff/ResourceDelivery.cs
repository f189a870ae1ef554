/*
 * A delivery item that carries an amount of a resource to a ProductShop. setDeliverTo keeps the
 * shop's list of ordered deliveries and the job agency in step: it unregisters from the old shop
 * and cancels any job, then registers with the new shop and queues a DeliveryJob. Initialize
 * registers the delivery with the park, and onKill undoes that registration and the shop's. Stack
 * membership is set through callbacks from DeliveryStack and can change the pickup position.
 */
using UnityEngine;

[SerializedPosition]
/// <summary>
/// Item that is carried to a shop for restocking.
/// </summary>
public class ResourceDelivery : Item, CarriedItem {

	public GameObject sticker;

	[System.NonSerialized]
	public Resource resource;
	[System.NonSerialized]
	[Serialized]
	public int amount;
	public DeliveryJob deliveryJob;
	[Serialized]
	public ProductShop deliverTo { get; private set; }

	private DeliveryStack stack;

	public override void Initialize() {
		base.Initialize();
		// Only loaded deliveries register with their shop here; new ones do it through
		// setDeliverTo.
		if(isDeserialized && deliverTo != null) {
			deliverTo.addOrderedResourceDelivery(this);
			startDeliveryJob();
		}

		// Randomize sticker rotation
		Vector3 rotation = sticker.transform.eulerAngles;
		rotation.y = Random.Range(0, 360);
		sticker.transform.eulerAngles = rotation;

		// Give sticker the right texture
		if(resource.resourceTexture != null) {
			Renderer stickerRenderer = sticker.GetComponent<Renderer>();
			MaterialPropertyBlock mpb = new MaterialPropertyBlock();
			stickerRenderer.GetPropertyBlock(mpb);
			mpb.SetTexture("_MainTex", resource.resourceTexture);
			stickerRenderer.SetPropertyBlock(mpb);
		}

		gameController.park.addResourceDelivery(this);
	}

	/// <summary>
	/// Set the ProductShop this delivery should be delivered to.
	/// </summary>
	/// <param name="deliverTo">The supply manager which should carry this item.</param>
	public void setDeliverTo(ProductShop deliverTo) {
		// The same shop means nothing changes, so the running job is neither cancelled nor queued
		// again.
		if(this.deliverTo == deliverTo) {
			return;
		}

		if(this.deliverTo != null) {
			this.deliverTo.removeOrderedResourceDelivery(this);
		}
		stopDeliveryJob();
		
		this.deliverTo = deliverTo;

		// A null shop leaves the delivery unassigned and with no job.
		if(deliverTo == null) {
			return;
		}

		deliverTo.addOrderedResourceDelivery(this);
		startDeliveryJob();
	}


	public void startDeliveryJob() {
		// A job is queued only when none is held or the held one is no longer valid, so a live job
		// is not duplicated.
		if(deliveryJob == null || !deliveryJob.isValid()) {
			if(deliverTo != null) {
				gameController.park.jobAgency.addJob(new DeliveryJob(this));
			}
		}
	}

	public void stopDeliveryJob() {
		if(deliveryJob != null) {
			gameController.park.jobAgency.cancelJob(deliveryJob);
			deliveryJob = null;
		}
	}

	protected override void onKill() {
		base.onKill();
		if(deliverTo != null) {
			deliverTo.removeOrderedResourceDelivery(this);
		}
		gameController.park.removeResourceDelivery(this);
		removeFromStack();
	}

	public override void onPickup() {
		removeFromStack();
	}

	public void onHasBeenPutOnStack(DeliveryStack stack) {
		this.stack = stack;
	}

	public void onHasBeenRemovedFromStack(DeliveryStack stack) {
		// The field is cleared only when the stack matches the current one, so a callback from an
		// earlier stack cannot detach it from a newer stack.
		if(this.stack == stack) {
			this.stack = null;
		}
	}

	public void removeFromStack() {
		// Called from onPickup and onKill, so a carried or destroyed delivery does not stay on a
		// stack.
		gameObject.SetActive(true);
		if(stack != null) {
			stack.removeDelivery(this);
		}
	}

	public bool isOnStack() {
		return stack != null;
	}

	public override Vector3 getPickupPosition() {
		if(isOnStack() && stack.overridePickupPosition) {
			return stack.pickupPosition;
		}

		return base.getPickupPosition();
	}

	public override void serialize(SerializationContext context, System.Collections.Generic.Dictionary<string, object> values) {
		base.serialize(context, values);
		// The resource is saved by its reference name, which deserialize looks up again.
		values.Add("resource", resource.getReferenceName());
	}

	public override void deserialize(SerializationContext context, System.Collections.Generic.Dictionary<string, object> values) {
		base.deserialize(context, values);

		string resourceRef = (string) values["resource"];
		resource = ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(resourceRef);
		// An unknown reference name kills the delivery instead of keeping one with no resource.
		if(resource == null) {
			Debug.LogWarning("A resource named \"" + resourceRef + "\" doesn't exist. Deleting this delivery.");
			Kill();
		}
	}
}
