// Tile outside the park where janitors drop trash bags; the bags disappear after a while (see TrashBag).
public class TrashDump : Block, ITrashBagReceiver
{
    public override void Initialize()
    {
        base.Initialize();

        if (!isPreview)
        {
            gameController.park.trashBagReceivers.Add(this);
            ConnectivityMapper.Instance.triggerRemapping();
        }
    }

    public bool canReceiveTrashBag()
    {
        return true;
    }

    public Block getTrashDumpBlock()
    {
        return this;
    }

    public void onTrashBagReceived(TrashBag trashBag)
    {
        // the bag stays here until it disappears
    }

    protected override void onKill()
    {
        base.onKill();

        gameController.park.trashBagReceivers.Remove(this);
        if (!isPreview)
            ConnectivityMapper.Instance.triggerRemapping();
    }
}
