/*
 * Base for park shops: it registers with the park's shop list (unless flagged not to serialize)
 * and with connectivity mapping on Initialize, and undoes both on kill. It builds path-connector
 * tiles toward adjacent paths and pulls guest walk targets into the inner part of its cell. Guest
 * appeal combines a subclass interest value with a running satisfaction average and the park's
 * campaign multiplier. open and close set the opened flag and start one of two shutter coroutines,
 * and each stops the other by name. Customer and missed-customer counters raise events, the missed
 * count rolls over on each month change, and revenue and profit are read from the transaction
 * history.
 */
using UnityEngine;

public abstract class Shop : Block, IOpinionableObject, ICustomizableName, IResearchable, IAdvertisable, ISerialized
{
	public event OnCustomersCountChangedHandler OnCustomersCountChanged;

	public event OnMissedCustomersLastMonthCountChangedHandler OnMissedCustomersCountChanged;

	public event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;

	public event EventHandlers.OnSatisfactionRateChangedHandler OnSatisfactionRateChanged;

	/// <summary>
	/// Left out of blueprint and scenario saves, like the three counters below.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public ShopTransactionHistories transactionHistories = new ShopTransactionHistories();

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int customersCount { get; private set; }

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int missedCustomersLastMonthCount { get; private set; }

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int missedCustomersCurrentMonthCount { get; private set; }

	[Serialized]
	public bool opened { get; private set; }

	[Serialized]
	private string customizedName;

	/// <summary>
	/// Starts at the midpoint 0.5; it is kept in scenario saves but not in blueprints.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float satisfactionRate = 0.5f;

	/// <summary>
	/// Starts true so that the first open() actually plays the opening animation.
	/// </summary>
	private bool shuttersClosed = true;

	private Transform shutter;

	private GameObject tile;

	protected override void Reset()
	{
		base.Reset();
		collidesWith = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain;
	}

	public override void Initialize()
	{
		base.Initialize();
		// Null when no child named shutter exists; the shutter animations are then skipped.
		shutter = transform.FindRecursive("shutter");
		opened = true;
		// Blocks flagged not to serialize are not added to the park's shop list.
		if (!dontSerialize)
		{
			gameController.park.addShop(this);
		}
		if (!isPreview)
		{
			ConnectivityMapper.Instance.triggerRemapping();
		}
		// Unsubscribed in onKill; without that, the event would keep calling into a destroyed
		// shop.
		EventManager.Instance.OnMonthChanged += updateMissedCustomersCount;
	}

	protected override void spawnDecorators()
	{
		base.spawnDecorators();
		spawnCorrectTile();
	}

	/// <summary>
	/// Rebuilds the connectors from scratch. The first path neighbour's connector becomes the root
	/// tile, raised 0.004 above the block, and later connectors are parented to it, so destroying
	/// the root removes them all. Each connector takes the material of its path's style and faces
	/// that neighbour's side.
	/// </summary>
	protected virtual void spawnCorrectTile()
	{
		if (tile != null)
		{
			Object.Destroy(tile);
			tile = null;
		}
		BlockNeighbour[] connected = getConnected();
		foreach (BlockNeighbour blockNeighbour in connected)
		{
			// Only path neighbours get a connector; other connected blocks are ignored.
			if (!(blockNeighbour.block is Path))
			{
				continue;
			}
			Path path = (Path)blockNeighbour.block;
			GameObject connectorGO = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.pathTileMapper.tileShopConnectorGO);
			connectorGO.GetComponent<Renderer>().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.pathStyles.getPathStyle(path.pathStyleID).material;
			if (tile == null)
			{
				tile = connectorGO;
				tile.transform.parent = transform;
				tile.transform.localPosition = new Vector3(0f, 0.004f, 0f);
			}
			else
			{
				connectorGO.transform.parent = tile.transform;
				connectorGO.transform.localPosition = Vector3.zero;
			}
			connectorGO.transform.forward = getAttachmentForward(blockNeighbour.side);
		}
	}

	/// <summary>
	/// Reverses the base block's attachment direction for every side.
	/// </summary>
	public override Vector3 getAttachmentForward(int side)
	{
		return -base.getAttachmentForward(side);
	}

	/// <summary>
	/// Scales the subclass interest by satisfaction mapped from 0..1 onto 0.2..1 and by the
	/// campaign multiplier, then clamps the result to 0..1. Example: interest 0.5, satisfaction 0.5
	/// (factor 0.6) and multiplier 1 give 0.3. A shop with zero satisfaction still keeps a fifth of
	/// its interest.
	/// </summary>
	public virtual float gaugeInterest(Person person)
	{
		return Mathf.Clamp01(calculateInterest(person) * Mathf.Lerp(0.2f, 1f, satisfactionRate) * GameController.Instance.park.getExtraCampaignInterestMultiplier(this));
	}

	protected abstract float calculateInterest(Person person);

	/// <summary>
	/// Ignores the given target and starts from the border point closest to walkFrom. It then
	/// pushes that point's x and z offsets from intPosition into the 0.3..0.7 range. Example: a
	/// local x of 0.1 moves by 0.2 to 0.3, while a z of 0.5 is left alone.
	/// </summary>
	public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
	{
		walkTo = getClosestBorderPoint(walkFrom);
		Vector3 localOffset = walkTo - (Vector3)intPosition;
		if (localOffset.x < getMinWalkRange())
		{
			walkTo.x += getMinWalkRange() - localOffset.x;
		}
		else if (localOffset.x > getMaxWalkRange())
		{
			walkTo.x += getMaxWalkRange() - localOffset.x;
		}
		if (localOffset.z < getMinWalkRange())
		{
			walkTo.z += getMinWalkRange() - localOffset.z;
		}
		else if (localOffset.z > getMaxWalkRange())
		{
			walkTo.z += getMaxWalkRange() - localOffset.z;
		}
		return base.makeValidWalkToPosition(walkFrom, walkTo);
	}

	public override float getMinWalkRange()
	{
		return 0.3f;
	}

	public override float getMaxWalkRange()
	{
		return 0.7f;
	}

	/// <summary>
	/// Exponential moving average with weight 0.05 per rating; the input is clamped to 0..1.
	/// Example: from 0.5, a rating of 1 gives 0.5*0.95 + 0.05 = 0.525.
	/// </summary>
	public void receiveRating(float satisfaction)
	{
		satisfactionRate = satisfactionRate * 0.95f + Mathf.Clamp(satisfaction, 0f, 1f) * 0.05f;
		if (this.OnSatisfactionRateChanged != null)
		{
			this.OnSatisfactionRateChanged();
		}
	}

	public float getSatisfactionRate()
	{
		return satisfactionRate;
	}

	/// <summary>
	/// Guests can't route through a shop or wander onto it; they only step on it as canBeSteppedOn
	/// allows.
	/// </summary>
	public override bool canPathThrough()
	{
		return false;
	}

	public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
	{
		return false;
	}

	/// <summary>
	/// For directional shops, a non-employee may only step on from a block in front, meaning the
	/// direction to fromBlock has a positive dot product with forward. Employees and other flags
	/// use the base rule.
	/// </summary>
	public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
	{
		if (walkableFlag == WalkableFlagType.DIRECTIONAL && !byPerson.isEmployee())
		{
			Vector3 fromBlockDirection = (fromBlock.transform.position - transform.position).normalized;
			return Vector3.Dot(transform.forward, fromBlockDirection) > 0f;
		}
		return base.canBeSteppedOn(fromBlock, byPerson);
	}

	public virtual bool canBeUsed()
	{
		return opened;
	}

	/// <summary>
	/// Each call adds one customer and notifies listeners.
	/// </summary>
	protected void increaseCustomersCount()
	{
		customersCount++;
		if (this.OnCustomersCountChanged != null)
		{
			this.OnCustomersCountChanged();
		}
	}

	protected virtual MonthlyTransactions.Transaction getTransactionType()
	{
		return MonthlyTransactions.Transaction.SOUVENIR;
	}

	public virtual string getAdditionalStatsString()
	{
		return string.Empty;
	}

	public virtual void open()
	{
		opened = true;
		openShutters();
	}

	/// <summary>
	/// The coroutines are started and stopped by method name, which is what lets StopCoroutine find
	/// the one running the other way. The flag updates even when there is no shutter.
	/// </summary>
	protected void openShutters()
	{
		if (shutter != null && shuttersClosed)
		{
			StopCoroutine("animateClose");
			StartCoroutine("animateOpen");
		}
		shuttersClosed = false;
	}

	/// <summary>
	/// Each frame lerps from the current offset toward -0.5 with a growing t, so the texture slides
	/// fast at first and arrives within about one second of scaled time. The exact offset is then
	/// set and the shutter hidden.
	/// </summary>
	private System.Collections.IEnumerator animateOpen()
	{
		Renderer shutterRenderer = shutter.GetComponent<Renderer>();
		Vector2 uvOffset = new Vector2(0f, 0f);
		Vector2 targetOffset = new Vector2(0f, -0.5f);
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime;
			uvOffset = Vector2.Lerp(uvOffset, targetOffset, t);
			shutterRenderer.material.SetTextureOffset("_MainTex", uvOffset);
			yield return null;
		}
		uvOffset = targetOffset;
		shutterRenderer.material.SetTextureOffset("_MainTex", uvOffset);
		shutter.gameObject.SetActive(false);
	}

	public void close()
	{
		opened = false;
		closeShutters();
	}

	protected void closeShutters()
	{
		if (shutter != null && !shuttersClosed)
		{
			StopCoroutine("animateOpen");
			StartCoroutine("animateClose");
		}
		shuttersClosed = true;
	}

	/// <summary>
	/// Mirror of animateOpen: the shutter is shown first so the slide back to 0 is visible, and it
	/// stays active afterwards.
	/// </summary>
	private System.Collections.IEnumerator animateClose()
	{
		Renderer shutterRenderer = shutter.GetComponent<Renderer>();
		shutter.gameObject.SetActive(true);
		Vector2 uvOffset = new Vector2(0f, -0.5f);
		Vector2 targetOffset = new Vector2(0f, 0f);
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime;
			uvOffset = Vector2.Lerp(uvOffset, targetOffset, t);
			shutterRenderer.material.SetTextureOffset("_MainTex", uvOffset);
			yield return null;
		}
		uvOffset = targetOffset;
		shutterRenderer.material.SetTextureOffset("_MainTex", uvOffset);
	}

	public override void onOpenInfoWindow()
	{
		Parkitect.UI.ShopInfoWindow shopInfoWindow = Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.ShopInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.shopInfoWindowGO, this);
		shopInfoWindow.setObject(this);
	}

	public void setCustomizedName(string attractionName)
	{
		customizedName = attractionName;
		if (this.OnCustomizedNameChanged != null)
		{
			this.OnCustomizedNameChanged();
		}
	}

	/// <summary>
	/// Falls back to the block's own name until a custom name has been set.
	/// </summary>
	public string getCustomizedName()
	{
		if (customizedName != null)
		{
			return customizedName;
		}
		return getName();
	}

	public string getAdvertisingName()
	{
		return getCustomizedName();
	}

	/// <summary>
	/// Reverses Initialize: it leaves the shop list, remaps connectivity for non-previews and
	/// unsubscribes from month changes.
	/// </summary>
	protected override void onKill()
	{
		base.onKill();
		gameController.park.removeShop(this);
		if (!isPreview)
		{
			ConnectivityMapper.Instance.triggerRemapping();
		}
		EventManager.Instance.OnMonthChanged -= updateMissedCustomersCount;
	}

	public virtual System.Collections.Generic.List<RectTransform> getInfoUIPanels()
	{
		return new System.Collections.Generic.List<RectTransform> { Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopInfoPanelGO) };
	}

	/// <summary>
	/// Settings are nested as their own dictionary under the key settings. deserialize requires
	/// that key and fills the object returned by getSettings in place.
	/// </summary>
	public override void serialize(SerializationContext context, System.Collections.Generic.Dictionary<string, object> values)
	{
		base.serialize(context, values);
		values.Add("settings", Serializer.serialize(context, getSettings()));
	}

	public override void deserialize(SerializationContext context, System.Collections.Generic.Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		Serializer.deserialize(context, getSettings(), (System.Collections.Generic.Dictionary<string, object>)values["settings"]);
	}

	/// <summary>
	/// deserialize fills the returned instance in place, so it must be the shop's live settings
	/// object.
	/// </summary>
	public abstract ShopSettings getSettings();

	public ResearchCategoryType getResearchCategory()
	{
		return ResearchCategoryType.SHOPS;
	}

	public string getResearchReferenceName()
	{
		return getReferenceName();
	}

	public string getResearchName()
	{
		return getName();
	}

	/// <summary>
	/// Placeable when the base allows it and at least one holds: there is no scenario, the shop's
	/// research is unlocked, or the park is a sandbox.
	/// </summary>
	public override bool isAvailable()
	{
		return base.isAvailable() && (GameController.Instance.park.scenario == null || GameController.Instance.park.scenario.research.isUnlocked(getResearchReferenceName()) || GameController.Instance.park.isSandbox);
	}

	/// <summary>
	/// Counts guests turned away during the running month.
	/// </summary>
	public void onGuestReject()
	{
		missedCustomersCurrentMonthCount++;
	}

	/// <summary>
	/// Runs on each month change: the finished month's missed count becomes last month's, and the
	/// current counter restarts at zero.
	/// </summary>
	public void updateMissedCustomersCount(int newMonth)
	{
		missedCustomersLastMonthCount = missedCustomersCurrentMonthCount;
		missedCustomersCurrentMonthCount = 0;
		if (this.OnMissedCustomersCountChanged != null)
		{
			this.OnMissedCustomersCountChanged();
		}
	}

	/// <summary>
	/// Reads the second-to-last history entry, skipping the newest one; with fewer than two entries
	/// it returns 0.
	/// </summary>
	public float getRevenueLastMonth()
	{
		System.Collections.ObjectModel.ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> histories = transactionHistories.getHistories();
		if (histories.Count >= 2)
		{
			ShopTransactionHistories.HistoryEntry historyEntry = histories[histories.Count - 2];
			return historyEntry.totalIncome;
		}
		return 0f;
	}

	/// <summary>
	/// Uses the same entry as getRevenueLastMonth, reading profit instead of income.
	/// </summary>
	public float getProfitLastMonth()
	{
		System.Collections.ObjectModel.ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> histories = transactionHistories.getHistories();
		if (histories.Count >= 2)
		{
			ShopTransactionHistories.HistoryEntry historyEntry = histories[histories.Count - 2];
			return historyEntry.totalProfit;
		}
		return 0f;
	}

	/// <summary>
	/// Sums over every stored entry, including the newest.
	/// </summary>
	public float getTotalProfit()
	{
		float profitSum = 0f;
		System.Collections.ObjectModel.ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> histories = transactionHistories.getHistories();
		foreach (ShopTransactionHistories.HistoryEntry entry in histories)
		{
			profitSum += entry.totalProfit;
		}
		return profitSum;
	}

	public float getTotalRevenue()
	{
		float revenueSum = 0f;
		System.Collections.ObjectModel.ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> histories = transactionHistories.getHistories();
		foreach (ShopTransactionHistories.HistoryEntry entry in histories)
		{
			revenueSum += entry.totalIncome;
		}
		return revenueSum;
	}

	public delegate void OnCustomersCountChangedHandler();

	public delegate void OnMissedCustomersLastMonthCountChangedHandler();
}
