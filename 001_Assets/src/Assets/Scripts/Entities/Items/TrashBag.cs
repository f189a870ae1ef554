using UnityEngine;

/// <summary>
/// Item that can be used to pile up a lot of trash in (up to 10 trash items).
/// </summary>
[SerializedPosition]
[SerializedRotation]
public class TrashBag : Item, CarriedItem {

	private const int disappearAfterTime = 600; // 600 is ~1 day

	public Transform carriedState;
	public Transform[] droppedStates; // Randomly one is chosen when dropping this
	[Serialized]
	private int droppedAtTime = 0;

	public TransportTrashOutOfParkJob transportJob { get; private set; }

	protected override void Awake() {
		base.Awake();
		// Disable all visual
		carriedState.gameObject.SetActive(false);
		foreach(Transform state in droppedStates) {
			state.gameObject.SetActive(false);
		}

		// Every bag starts in one randomly chosen dropped look, with all other visuals off.
		enableDroppedState();
	}

	public override void Initialize() {
		base.Initialize();
		// Only newly created bags register a transport job here.
		if(!isDeserialized) {
			transportJob = new TransportTrashOutOfParkJob(this);
			gameController.park.jobAgency.addJob(transportJob);
		}
	}

	public override void Start() {
		base.Start();
		if(isDeserialized && deserializedFromContext.header.savegameVersion == 3) {
			// Migrate old trash bags from 0.7 to 1.0
			updateDroppedAtTime();
		}
	}

	private void Update() {
		// A droppedAtTime of 0 means no timer. Only bags left on a trash dump get one.
		if(droppedAtTime > 0 && ParkInfo.ParkTime > droppedAtTime + disappearAfterTime) {
			// Properly dispose this trash bag
			Kill();
		}
	}

	public override void onPickup() {
		base.onPickup();
		// Picking the bag up stops the disposal timer.
		droppedAtTime = 0;
		// Disable all visual
		carriedState.gameObject.SetActive(true);
		foreach(Transform state in droppedStates) {
			state.gameObject.SetActive(false);
		}
	}

	public override void onDrop() {
		base.onDrop();
		enableDroppedState();
		// The timer only starts on a trash dump and only when none is running.
		updateDroppedAtTime();
		Block block = gameController.park.blockData.getBlock(transform.position);
		if(block != null) {
			// The receiver may sit on the block or on one of its parents.
			ITrashBagReceiver trashBagReceiver = block.GetComponentInParent<ITrashBagReceiver>();
			if(trashBagReceiver != null) {
				trashBagReceiver.onTrashBagReceived(this);
			}
		}
	}

	private void enableDroppedState() {
		carriedState.gameObject.SetActive(false);
		// The integer Range excludes the upper bound, so any index can be picked. At least one
		// dropped state is needed.
		droppedStates[Random.Range(0, droppedStates.Length)].gameObject.SetActive(true);
	}

	private void updateDroppedAtTime() {
		if(gameController.park.blockData.getBlock(transform.position) is TrashDump && droppedAtTime <= 0) {
			droppedAtTime = ParkInfo.ParkTime;
		}
	}
}
