/*
 * Base component for anything the player can place. It decides whether building is allowed, finds
 * colliding objects through its bounding volumes, works out prices and refunds, and handles
 * destruction. canBuild checks building rights, money, collisions and then child objects, and
 * merges their results into one CanBuild. Start registers a placed object with batching,
 * visibility and mouse selection, and onKill unregisters its bounding volumes; for placed objects
 * both also notify overlapping supports.
 */
using System.Collections.Generic;
using Fabric;
using Parkitect.UI;
using UnityEngine;

[DisallowMultipleComponent]
public class BuildableObject : SerializedMonoBehaviour, IExtractString
{
    /// <summary>
    /// Result of a build check. merge fails if either result fails and removes objects if either
    /// one does, and a non-null message from the other result replaces this one. isEquivalent
    /// compares only the two flags and ignores the message.
    /// </summary>
    public struct CanBuild
    {
        public bool result;
        public bool removesObjects;
        public string message;

        public void merge(CanBuild other)
        {
            result = result && other.result;
            removesObjects = removesObjects || other.removesObjects;
            
            if(other.message != null)
                message = other.message;
        }

        public bool isEquivalent(CanBuild other)
        {
            return result == other.result && removesObjects == other.removesObjects;
        }
    }
    
    /// <summary>
    /// Category that getCategoryTag returns when categoryTag is null or empty.
    /// </summary>
    private const string UndefinedCategoryTag = "Other";

    [SerializeField]
    private string displayName;
    
    [BuildableObjectCategoryTagProperty]
    public string categoryTag;

    [BuildableObjectThemeTagProperty] public string themeTag = "Generic";

    public float price;
    
    [EnumFlags]
    public BoundingVolume.Layers collidesWith = BoundingVolume.Layers.Buildvolume;

    public bool canBeBlueprinted = true;
    public bool canAutoRemove;

    /// <summary>
    /// Switch set through setCanBeDestroyedByPlayer. canBeDestroyedByPlayer also requires
    /// canBeDestroyed and a valid location.
    /// </summary>
    private bool __canBeDestroyedByPlayer = true;

    /// <summary>
    /// Optional size component found in Awake; when present, it scales the base price.
    /// </summary>
    private CustomSize customSize;

    public FabricEvent spawnSound = new FabricEvent();

    public FabricEvent despawnSound = new FabricEvent();

    /// <summary>
    /// Does nothing if the player may not destroy the object. Otherwise it destroys the object at
    /// once, or only after the confirmation window is accepted.
    /// </summary>
    public virtual void onDestructionClick()
    {
        if (!canBeDestroyedByPlayer())
            return;

        if (!requiresDestroyConfirmation())
        {
            destruct();
        }
        else
        {
            ConfirmationWindow.launch(I18N.GetString("Are you sure you want to remove this?"), onDestructionConfirmed);
        }
    }

    private void onDestructionConfirmed()
    {
        destruct();
    }

    public virtual bool destruct()
    {
        // Outside the scenario editor, a Path on land the park does not own is not removed, and
        // false is returned.
        if (!gameController.isInScenarioEditor && this is Path)
        {
            LandPatch landPatch = GameController.Instance.park.getTerrain(transform.position);
            if (landPatch != null && landPatch.Ownership != LandPatch.OwnershipState.OWNED)
                return false;
        }

        // Read before TryKill; objects excluded from serialization get no refund.
        bool shouldGiveMoneyBack = !dontSerialize;

        if (TryKill())
        {
            if (shouldGiveMoneyBack)
            {
                var realPrice = getRealPrice();
                var timeElapsedSinceBuilt = ParkInfo.ParkTime - spawnedAtTime;
                // Mathf.Lerp clamps its factor, so the full price comes back in the first 300
                // park-time units after spawning and 20% after 2700. For example, 1500 units on a
                // price of 100 gives a factor of 0.5 and a refund of 60. The amount is rounded to
                // two decimals, and a zero amount posts no transaction and no label.
                var giveBackMoney = Mathf.Lerp(realPrice, realPrice * 0.2f, (timeElapsedSinceBuilt - 300) / 2400f);
                var moneyToGive = Mathf.RoundToInt(giveBackMoney * 100) / 100f;
                if (moneyToGive != 0)
                {
                    GameController.Instance.park.parkInfo.moneyTransaction(moneyToGive, MonthlyTransactions.Transaction.CONSTRUCTION);
                    MoneyLabelMerger.Instance.AddLabel(new MoneyLabelMerger.MoneyLabel
                    {
                        money = moneyToGive,
                        worldPosition = getMoneyLabelPosition(),
                        speed = MoneyLabelMerger.MoneyLabel.Speed.SLOW
                    });
                }
            }

            return true;
        }

        return false;
    }

    public void destructCollidingObjects()
    {
        // Only colliding objects marked canAutoRemove are destroyed; all others stay in place.
        foreach (var hitGO in getCollidingGameObjects())
        {
            BuildableObject go = hitGO.GetComponent<BuildableObject>();
            if (go != null && go.canAutoRemove)
                go.destruct();
        }
    }

    public void setCanBeDestroyedByPlayer(bool canBeDestructedByPlayer)
    {
        __canBeDestroyedByPlayer = canBeDestructedByPlayer;
    }

    public virtual bool canBeDestroyedByPlayer()
    {
        // In the scenario editor, land ownership is ignored; elsewhere, the object must also stand
        // on land the park owns.
        return __canBeDestroyedByPlayer && canBeDestroyed() && (gameController.isInScenarioEditor || isInsidePark());
    }

    public virtual bool isInsidePark()
    {
        LandPatch landPatch = GameController.Instance.park.getTerrain(transform.position);
        return landPatch != null && landPatch.Ownership == LandPatch.OwnershipState.OWNED;
    }

    protected virtual Vector3 getMoneyLabelPosition()
    {
        return transform.position;
    }


    public List<GameObject> getCollidingGameObjects()
    {
        List<GameObject> collidingObjects = new List<GameObject>();
        List<GameObject> hits = new List<GameObject>();

        // Only volumes on the Buildvolume layer are checked, against the collidesWith layers at
        // the current transform. An object hit by several volumes is listed only once.
        var bvs = GetComponents<BoundingVolume>();
        foreach (BoundingVolume bv in bvs)
        {
            if (!bv.hasMask(BoundingVolume.Layers.Buildvolume))
                continue;

            Collisions.Instance.getColliding(hits, bv, collidesWith, transform.position, transform.rotation);

            for (int i = 0; i < hits.Count; i++)
                if(!collidingObjects.Contains(hits[i]))
                    collidingObjects.Add(hits[i]);
        }

        return collidingObjects;
    }

    public virtual CanBuild canBuild()
    {
        // The checks run in order and stop at the first hard failure, returning its message:
        // building rights, then money for getRealPrice, then collisions. Colliding objects that
        // can be auto-removed only set removesObjects.
        CanBuild returnStruct = new CanBuild();
        returnStruct.result = true;

        if (!isValidBuildPosition())
        {
            returnStruct.result = false;
            returnStruct.message = I18N.GetString("The park does not own building rights for this location.");
            return returnStruct;
        }

        if (!GameController.Instance.park.parkInfo.mayDoPurchase(getRealPrice()))
        {
            returnStruct.result = false;
            returnStruct.message = I18N.GetString("You don't have enough money");
            return returnStruct;
        }

        List<GameObject> hitGOs = getCollidingGameObjects();
        foreach (GameObject hitGO in hitGOs)
        {
            Debug.Assert(hitGO != null);

            BuildableObject go = hitGO.GetComponent<BuildableObject>();
            if (go == null || !go.canAutoRemove)
            {
                returnStruct.result = false;
                returnStruct.message = I18N.GetString("This location is already occupied.");
                return returnStruct;
            }
            else
            {
                returnStruct.removesObjects = true;
            }
        }

        // GetComponentsInChildren also returns this object, which is skipped. Each child's result
        // is merged, so any failing child fails the whole check.
        BuildableObject[] bos = GetComponentsInChildren<BuildableObject>();
        foreach (BuildableObject bo in bos)
        {
            if (bo == this)
                continue;
            
            returnStruct.merge(bo.canBuild());
        }

        return returnStruct;
    }

    public virtual bool isUnderground()
    {
        return gameController.park.shouldEnableUndergroundMode(transform.position);
    }

    public virtual bool needsUndergroundViewEnabled()
    {
        return isUnderground();
    }

    protected virtual bool isValidBuildPosition()
    {
        return GameController.Instance.park.isValidBuildPosition(transform.position);
    }

    public virtual float getBasePrice()
    {
        // Example: a price of 10 with a CustomSize value of 2 gives 20.
        var basePrice = price;
        if (customSize != null)
            basePrice *= customSize.getValue();

        return basePrice;
    }

    public virtual float getRealPrice()
    {
       // By default equal to the base price; canBuild and the refund in destruct both use this
       // value.
       return getBasePrice();
    }

    public virtual bool isAvailable()
    {
        return true;
    }

    public string getCategoryTag()
    {
        if (string.IsNullOrEmpty(categoryTag))
            return UndefinedCategoryTag;

        return categoryTag;
    }

    ///// HANDLE COLLISION WITH FOUNDATIONS
    private void notifyCollidingSupports()
    {
        // Each Buildvolume volume looks up overlapping Support-layer objects and notifies the
        // Support found on the hit or its parents, including inactive ones. This runs from Start
        // and from onKill for placed objects.
        List<GameObject> hits = new List<GameObject>();

        var bvs = GetComponents<BoundingVolume>();
        foreach (BoundingVolume bv in bvs)
        {
            if (!bv.hasMask(BoundingVolume.Layers.Buildvolume))
                continue;

            Collisions.Instance.getColliding(hits, bv, BoundingVolume.Layers.Support);

            for (int i = 0; i < hits.Count; i++)
            {
                var support = hits[i].GetComponentInParent<Support>(true);
                if (support != null)
                    support.onNewPossiblyCollidingObjectBuilt();
            }
        }
    }
    
    public void onBuild()
    {
    }

    protected override void onKill()
    {
        base.onKill();

        // Bounding volumes are unregistered even for previews. The support notice, despawn sound
        // and visibility removal apply only to placed objects.
        var bvs = GetComponents<BoundingVolume>();
        foreach (BoundingVolume bv in bvs)
        {
            bv.unregister();
        }

        if (!isPreview)
        {
            notifyCollidingSupports();
            EventManager.Instance.PostEvent(despawnSound.name);
            SceneryVisibility.Instance.onRemoveObject(this);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        customSize = GetComponent<CustomSize>();
    }

    public override void Start()
    {
        // Placed objects join the runtime batch queue, scenery visibility and mouse-selection
        // colliders, and they notify overlapping supports. base.Start runs afterwards in every
        // case.
        if (!isPreview)
        {
            RuntimeBatcher.Instance.addToBatchQueue(gameObject);
            SceneryVisibility.Instance.onNewObject(this);
            Utility.attachMouseSelectionCollidersRecursive(transform);

            notifyCollidingSupports();
        }

        base.Start();
    }

    public void setDisplayName(string displayName)
    {
        this.displayName = displayName;
    }
    
    public string getUnlocalizedName()
    {
        return displayName;
    }
    
    /// <summary>
    /// Returns the localized displayName; getUnlocalizedName returns it unchanged.
    /// </summary>
    public override string getName()
    {
        return I18N.GetString(getUnlocalizedName());
    }

    public virtual IEnumerable<string> extractString()
    {
        // Yields displayName, then each '/'-separated part of categoryTag; for example,
        // "Rides/Coasters" gives "Rides" and "Coasters". A null tag adds nothing.
        yield return displayName;
        if (categoryTag != null)
        {
            foreach (string categoryPathPart in categoryTag.Split('/'))
            {
                yield return categoryPathPart;
            }
        }
    }
}
