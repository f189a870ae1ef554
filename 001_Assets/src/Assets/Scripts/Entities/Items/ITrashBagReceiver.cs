/// <summary>
/// Something janitors can bring full trash bags to.
/// </summary>
public interface ITrashBagReceiver {

	bool canReceiveTrashBag();

	// the block the janitor walks to and drops the bag on
	Block getTrashDumpBlock();

	void onTrashBagReceived(TrashBag trashBag);
}
