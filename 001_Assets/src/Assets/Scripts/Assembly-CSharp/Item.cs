/*
 * Holdable item that can be lined up in a hand by an optional child named "handle", and shown,
 * hidden or removed with scale animations run as coroutines. show and hide share one coroutine
 * slot, so a new animation stops the running one. A kill marks the item so later hides are
 * ignored. It animates only when the item is active and its renderer is visible, and otherwise
 * removes the item at once.
 */
using UnityEngine;
using System.Collections;

public class Item : SerializedMonoBehaviour {

	public Hand.Side handSide = Hand.Side.RIGHT;

	public bool interestingToLookAt = false;
	public bool isTwoHanded = false;

	protected Transform handle;
	protected Coroutine hideShowCoroutine = null;
	protected bool isBeingKilled = false;

	public virtual void onPickup() {}
	public virtual void onDrop() {}
	public virtual void onPutInHand(Hand hand) {}

	protected override void Awake() {

		base.Awake();

		this.handle = this.transform.FindChild("handle");
	}

	/// <summary>
	/// Puts the handle at the parent's origin by applying the inverse of the handle's rotation,
	/// then moving back by the handle's offset in the item's own rotated space.
	/// </summary>
	public void positionToHandle(Transform parent) {
		if(handle != null) {
			transform.localRotation = Quaternion.Inverse(handle.localRotation);

			transform.localPosition = Vector3.zero;

			transform.Translate(-handle.localPosition);
		}
		else {
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
	}

	public virtual void show() {
		// Acts only when the item is hidden or mid-animation; a visible, settled item is left as
		// it is.
		if(hideShowCoroutine != null || !gameObject.activeSelf) {
			if(hideShowCoroutine != null) {
				StopCoroutine(hideShowCoroutine);
			}
			gameObject.SetActive(true);

			if(gameObject.activeInHierarchy) {
				this.hideShowCoroutine = StartCoroutine(this.animateShow());
			}
		}
	}

	public virtual void hide() {
		if(!isBeingKilled && gameObject.activeSelf) {
			if(hideShowCoroutine != null) {
				StopCoroutine(hideShowCoroutine);
			}

			if(gameObject.activeInHierarchy) {
				this.hideShowCoroutine = StartCoroutine(this.animateHide(false));
			}
			else {
				gameObject.SetActive(false);
				transform.localScale = Vector3.one;
			}
		}
	}

	public void animatedKill() {
		isBeingKilled = true;

		var renderer = gameObject.GetComponent<Renderer>();
		if(gameObject.activeInHierarchy && renderer != null && renderer.isVisible) {
			StopAllCoroutines();
			StartCoroutine(animateHide(true));
		}
		else {
			this.Kill();
		}
	}

	public virtual Vector3 getPickupPosition() {
		return transform.position;
	}

	protected IEnumerator animateShow() {

		float t = 0f;

		while(t < 1f)
		{
			// Three times deltaTime per frame, so the scale goes from 0 to 1 in about a third of a
			// second.
			t = Mathf.Clamp01(t + Time.deltaTime * 3f);
			transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);

			yield return null;
		}
	}

	protected IEnumerator animateHide(bool kill) {

		Vector3 startScale = transform.localScale;

		float t = 0f;

		while(t < 1f)
		{
			t = Mathf.Clamp01(t + Time.deltaTime * 3f);
			transform.localScale = Vector3.Lerp(startScale, Vector3.zero, t);

			yield return null;
		}

		if(kill) {
			this.Kill();
		}
		else {
			gameObject.SetActive(false);
			// Restores the starting scale so the item is not left at zero when it is next
			// activated.
			transform.localScale = startScale;
		}
	}
}
