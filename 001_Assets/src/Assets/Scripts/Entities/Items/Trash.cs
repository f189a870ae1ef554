using UnityEngine;
using System.Collections;

[SerializedPosition]
[SerializedRotation]
/// <summary>
/// Trash that can be cleaned up.
/// </summary>
public class Trash : Item, ITickedWhileIdleItem {

	[Range(0f, 1f)]
	public float disgustFactor = 0.5f; // If a person sees a lot of these they will be sad and angry
	[Range(0f, 1f)]
	public float volume = 0.1f; // How much trash this looks like
	public bool canWiggle = true;
	[System.NonSerialized]
	[Serialized]
	public float hasBeenCarriedFor = 0;
	[System.NonSerialized]
	public bool reservedForCleaning = false;

	private Vector3 velocity;
	private Renderer meshRenderer;

	protected override void Awake() {
		base.Awake();
		meshRenderer = GetComponent<Renderer>();
	}

	public override void Start() {
		base.Start();
		// Parented under the park rather than whatever spawned it.
		transform.parent = gameController.park.transform;
		onStart();
	}

	protected virtual void onStart() {
		StartCoroutine(FallDown());
	}

	private IEnumerator FallDown() {
		Block block = gameController.park.blockData.getBlock(transform.position);
		if(block == null) {
			Kill();
			yield break;
		}
		// Rests 0.05 above the block's top surface.
		float targetY = block.getTopSideY(transform.position) + 0.05f;
		Vector3 rotation = new Vector3(Random.value, Random.value, Random.value) * 270; // Random rotation
		while(transform.position.y > targetY) {
			// Falls at half gravity.
			velocity += Physics.gravity * Time.deltaTime * 0.5f;
			transform.position += velocity * Time.deltaTime;
			transform.Rotate(rotation * Time.deltaTime);
			yield return null;
		}

		// Position at the top of the path
		Vector3 position = transform.position;
		// The last frame can overshoot below the target, so snap to it exactly.
		position.y = targetY;
		transform.position = position;

		// Only trash that lands on a path is kept. On any other block it is destroyed, as it is
		// when there is no block at all.
		if(block is Path) {
			((block as Path)).addTrash(this);
		}
		else {
			Kill(); // Not on path, so delete
		}
	}
	
	
	/// <summary>
	/// Animate this trash around its z-axis
	/// </summary>
	public void wiggle() {
		// Off-screen trash does not wiggle.
		if(canWiggle && meshRenderer.isVisible) {
			StopCoroutine("animateWiggle");
			StartCoroutine("animateWiggle");
		}
	}
	
	private IEnumerator animateWiggle() {
		Vector3 euler = transform.eulerAngles;
		float startAngle = euler.z;
		float t = 0;
		while(t < 1) {
			// Lasts a third of a second: one full sine swing of ±20 degrees around the starting
			// angle.
			t += Time.deltaTime * 3;
			euler.z = startAngle + Mathf.Sin(2 * Mathf.PI * t) * 20;
			transform.eulerAngles = euler;
			yield return null;
		}
	}

	public void tick(Person person) {
		hasBeenCarriedFor += Time.deltaTime;
	}

	public bool hasBeenCarriedForTooLong(Person person) {
		// Limit in seconds. At happiness 0 and tidiness 0 it is 120. At happiness 1 and tidiness 1
		// it is 5 * 60 * 1.5 = 450.
		return hasBeenCarriedFor > (2f + 3f * person.Happiness) * 60f * Mathf.Lerp(1f, 1.5f, person.Tidiness);
	}

	public override string getName() {
		return I18N.GetString("Trash");
	}
}
