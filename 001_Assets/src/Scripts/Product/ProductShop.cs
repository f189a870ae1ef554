/*
 * A shop that sells one or more products, each with its own price, sales and resource settings.
 * The settings are created lazily from the product prefabs, using synchronized park prices where
 * available. Sales use up stock. checkOrderIngredients reorders any resource that would last fewer
 * than 10 sales, bills the park, and sets the out-of-resources state, info pip and shutters. A
 * missing shopkeeper is handled by spawning enough staff or posting a ManShopJob; setShopkeeper
 * cancels those jobs. Resource deliveries are counted as in transit while ordered, then added to
 * stock on arrival.
 */
using System.Linq;
using System;
using Parkitect.UI;
using UnityEngine;

public class ProductShop : Shop
{
    [NonSerialized]
    public Product[] products;

    public GameObject[] productGOs;

    /// <summary>
    /// This shop requires a shopkeeper employee.
    /// If false the shop can be used independently.
    /// Generating jobs and shopkeepers is still allowed.
    /// </summary>
    public bool requiresShopkeeper = true;

    private ProductShopSettings productShopSettings;

    public Shopkeeper shopkeeper { get; private set; }

    /// <summary>
    /// True if the shop currently has not enough resources to, and if resources are enabled in this park.
    /// </summary>
    public bool isOutOfResources { get; private set; }

    /// <summary>
    /// The inventory of this shop containing all resources that enable it to produce.
    /// Examples are food for a burger shop and ice for a ice cream parlour.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public Stock stock = new Stock();

    [NonSerialized]
    public Stock resourcesInTransit = new Stock();

    [Serialized]
    public Depot depot { get; private set; }

    private InfoPip outOfResourcesInfoPip;

    private ProductShopSettings ProductShopSettings
    {
        get { return (ProductShopSettings) getSettings(); }
    }

    protected override void Awake()
    {
        base.Awake();

        // products[i] is the Product component of productGOs[i], so both arrays share indices.
        this.products = new Product[this.productGOs.Length];
        int i = 0;
        foreach (GameObject productGo in this.productGOs)
        {
            this.products[i] = productGo.GetComponent<Product>();
            i++;
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        // With resources disabled nothing ever runs out, so the shutters open straight away.
        if (!GameController.Instance.park.settings.resourcesEnabled)
        {
            this.openShutters();
        }

        // A depot restored with the shop registers this connection again.
        if (this.depot != null)
        {
            this.depot.onShopConnectionAdded(this);
        }
    }

    public override void Start()
    {
        base.Start();

        checkAddManShopJob();

        if (this.products.Length > 0)
        {
            // Stock is checked first here, after the base Start, so a new or loaded shop orders
            // supplies at once.
            checkOrderIngredients();
        }
        else
        {
            Debug.LogWarning("No sold product has been assigned to shop of type: " + getReferenceName());
        }
    }

    public override void open()
    {
        base.open();

        checkOrderIngredients();
    }

    public override ShopSettings getSettings()
    {
        // Settings are built the first time they are requested; every ProductShopSettings access
        // goes through here.
        if (productShopSettings == null)
        {
            createInitialProductShopSettings();
        }

        return productShopSettings;
    }

    private void createInitialProductShopSettings()
    {
        productShopSettings = new ProductShopSettings();

        // create synchronized product price with other shops with the same products
        // and add resources
        foreach (var p in products)
        {
            ProductSettings s = new ProductSettings();
            s.product = p;

            // -1 means no synchronized price. The park's price is used only when it is 0 or more,
            // otherwise the product's default price.
            float synchedPrice = -1;
            if (s.synchronizedPrice)
            {
                synchedPrice = gameController.park.getSynchronizedProductPrice(p, this);
            }

            if (synchedPrice >= 0)
            {
                s.setPrice(synchedPrice);
            }
            else
            {
                s.setPrice(p.defaultPrice);
            }

            foreach (Ingredient part in p.ingredients)
            {
                // Each ingredient gets its resource's settings, keyed by reference name.
                // getResourceSetting later relies on this key for every ingredient.
                s.resourceNameSettingsAssoc[part.resource.getReferenceName()] = part.resource.getResourceSettings();
            }

            productShopSettings.productNameSettingsAssoc[p.getReferenceName()] = s;
        }
    }

    public bool canSellTo(Person person, Product product)
    {
        // A product is affordable when the person's money is at least the configured price,
        // including when it is exactly equal.
        return product != null &&
               person.Money >= ProductShopSettings.getProductSettings(product).price;
    }


    public override bool canBeUsed()
    {
        // Asking whether the shop can be used also makes sure a shopkeeper is spawned or
        // requested.
        if (requiresShopkeeper && shopkeeper == null)
        {
            checkAddManShopJob();
            return false;
        }
        return base.canBeUsed();
    }

    /// <summary>
    /// Returns true if this shop contains the necessary resources to produce a certain product and 
    /// if resources are activated in the park.
    /// </summary>
    public bool canProduce(Product product)
    {
        if (product == null)
        {
            return false;
        }

        if (!GameController.Instance.park.settings.resourcesEnabled)
        {
            return true;
        }

        // Each ingredient needs percentage times defaultAmount in stock; a single short ingredient
        // stops production.
        foreach (Ingredient part in product.ingredients)
        {
            ResourceSettings resourceSettings
                    = ProductShopSettings.getProductSettings(product).getResourceSetting(part.resource);

            if (!stock.containsEnough(part.resource,
                    resourceSettings.percentage * part.defaultAmount))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// * Returns the most interesting product for a person
    /// * Calculates the interes for every product of this shop
    /// * chooses a random product out of all products of this shop,
    /// * products with higher interest (and price) are more likely to be choosen
    /// </summary>
    public virtual Product getMostInterestingProductFor(Person person)
    {
        // Picks a product at random, weighted by interest. With interests 1 and 3 (sum 4) and a
        // roll of 2.5, the running sum is 1 and then 4, so the second product is chosen. If every
        // interest is 0, the roll is 0 and the first product wins.
        float[] interests = new float[products.Length];

        float interestSum = 0;
        int index = 0;
        foreach (var product in products)
        {
            float p = product.calculateInterestFor(person);
            interests[index] = p;
            interestSum += p;

            index++;
        }

        float randomValue = UnityEngine.Random.Range(0f, interestSum);

        Product interestingProduct = products[0];
        float currentSum = 0;
        for (int i = 0, n = products.Length; i < n; i++)
        {
            currentSum += interests[i];

            if (currentSum >= randomValue)
            {
                interestingProduct = products[i];
                break;
            }
        }

        return interestingProduct;
    }

    /*
     * Buys a product and attaches it to the person
     */
    public Product buyProduct(Person person, Product product)
    {
        ProductSettings productSettings = ProductShopSettings.getProductSettings(product);

        // Remove resources from stock
        if (GameController.Instance.park.settings.resourcesEnabled)
        {
            foreach (Ingredient part in product.ingredients)
            {
                ResourceSettings resourceSettings = productSettings.getResourceSetting(part.resource);

                stock.modify(part.resource, -resourceSettings.percentage * part.defaultAmount);
            }
        }

        increaseCustomersCount();

        // Also adds this sale's profit to the product's settings, using the current price and
        // ingredient costs.
        productSettings.increaseSalesCount();

        // Checks if there are enough resources in stock. Order some if there is not enough.
        this.checkOrderIngredients();

        // Take money from the person and remove the product  
        float price = productSettings.price;
        person.makePurchase(this.getTransactionType(), price);

        transactionHistories.addTransaction(productSettings.product.getReferenceName(), price);

        //Create the real product instance for the user
        Product instanceProduct = this.instantiateProduct(productSettings, product.gameObject);
        // The new instance remembers its shop before it is rated.
        instanceProduct.boughtFrom = this;
        instanceProduct.rate(person);

        return instanceProduct;
    }

    protected virtual Product instantiateProduct(ProductSettings productSettings, GameObject productGO)
    {
        Product product = ((GameObject) GameObject.Instantiate(productGO, Vector3.zero, Quaternion.identity))
                .GetComponent<Product>();

        product.Initialize();

        // With no stored colors, the instance keeps the color setup it gets from its own
        // initialization.
        if (productSettings.colors != null)
        {
            CustomColors customColors = product.GetComponent<CustomColors>();
            if (customColors != null)
            {
                // don't run intial init since it will be overwritten anyway by setColors()
                customColors.slot0Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot1Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot2Initialization = CustomColors.InitializationOption.IGNORE;
                customColors.slot3Initialization = CustomColors.InitializationOption.IGNORE;
                // Clone gives the instance its own array, so later changes to the instance colors
                // leave the shop settings untouched.
                customColors.setColors((Color[]) productSettings.colors.Clone());
            }
        }

        return product;
    }

    public delegate void OnOutOfResourcesChangedHandler();
    public event OnOutOfResourcesChangedHandler OnOutOfResourcesChanged;

    public delegate void OnResourcesOrderedHandler();
    public event OnResourcesOrderedHandler OnResourcesOrdered;

    public delegate void OnShopkeeperChangedHandler();
    public event OnShopkeeperChangedHandler OnShopkeeperChanged;

    protected void checkOrderIngredients()
    {
        // Ordering happens only when resources are enabled, for real shops (dontSerialize unset)
        // that are open.
        if (!GameController.Instance.park.settings.resourcesEnabled)
        {
            return;
        }

        if (dontSerialize)
        {
            return;
        }

        if (!opened)
        {
            return;
        }

        // outOfResources becomes true if any ingredient of any product is short.
        // allProductsAvailable becomes true if at least one product has all its ingredients.
        bool outOfResources = false;
        bool allProductsAvailable = false;

        // Check every product for missing ingredients
        foreach (var p in products)
        {
            ProductSettings productS = ProductShopSettings.getProductSettings(p);

            bool productAvailable = true;

            foreach (var part in p.ingredients)
            {
                ResourceSettings resourceSettings = productS.getResourceSetting(part.resource);

                float amount = stock.getAmount(part.resource);
                float requiredAmount = part.defaultAmount * resourceSettings.percentage;

                //If less than 10 products can be produced with the resources the resource
                //needs to be reordered. 
                if (requiredAmount * 10 > (amount + this.resourcesInTransit.getAmount(part.resource)))
                {
                    int deliveryPortions = Mathf.RoundToInt(requiredAmount * 100);
                    gameController.park.orderResources(this, part.resource, deliveryPortions);

                    // Reads the stock again after ordering, so a delivery that lands at once
                    // counts in the shortage check below.
                    amount = stock.getAmount(part.resource);

                    // Substract order from balance
                    gameController.park.parkInfo
                            .moneyTransaction(-part.resource.costs * deliveryPortions,
                                    MonthlyTransactions.Transaction.SUPPLIES);
                    transactionHistories.addTransaction("Supplies", -part.resource.costs * deliveryPortions);

                    if (OnResourcesOrdered != null)
                    {
                        OnResourcesOrdered();
                    }
                }

                if (requiredAmount > amount)
                {
                    // not enough resources in stock
                    outOfResources = true;
                    productAvailable = false;
                }
            }
            if (productAvailable)
            {
                // at least 1 product available - shutter should be up
                allProductsAvailable = true;
            }
        }

        // The pip and the event are updated only when the state actually changes.
        if (outOfResources != isOutOfResources)
        {
            if (outOfResources && outOfResourcesInfoPip == null)
            {
                outOfResourcesInfoPip = UnityEngine.Object.Instantiate(
                    ScriptableSingleton<AssetManager>.Instance.infoPipNoResources
                );

                outOfResourcesInfoPip.target = this.transform;
            }
            else if (!outOfResources && outOfResourcesInfoPip != null)
            {
                outOfResourcesInfoPip.Kill();
                outOfResourcesInfoPip = null;
            }

            isOutOfResources = outOfResources;
            if (OnOutOfResourcesChanged != null)
            {
                OnOutOfResourcesChanged();
            }
        }

        // One product that can be made keeps the shutters open; they close only when none can be
        // made.
        if (allProductsAvailable)
        {
            openShutters();
        }
        else
        {
            closeShutters();
        }
    }

    private void checkAddManShopJob()
    {
        // Nothing is needed for shops without a shopkeeper requirement, shops that already have
        // one, previews, or shops that already have a ManShopJob.
        if (!requiresShopkeeper ||
                this.shopkeeper != null ||
                this.isPreview)
        {
            return;
        }

        if (gameController.park.jobAgency.findJob<ManShopJob>(
                    job => job.shop == this) != null)
        {
            return; // job already exists
        }

        int nShopkeepers = 0;
        var employees = gameController.park.getEmployees();
        for (int i = 0; i < employees.Count; ++i)
        {
            if (employees[i] is Shopkeeper)
            {
                nShopkeepers++;
            }
        }

        int nShops = 0;
        var shops = gameController.park.getShops();
        for (int i = 0; i < shops.Count; ++i)
        {
            ProductShop shop = (shops[i] as ProductShop);
            if (shop != null && shop.requiresShopkeeper)
            {
                nShops++;
            }
        }

        // always spawn shopkeepers if there are less employees than shops
        Shopkeeper spawnedShopkeeper = null;
        // Spawns one shopkeeper for each shop that requires one beyond the existing shopkeeper
        // count. With 2 shopkeepers and 4 such shops this spawns 2, and only the last one is kept
        // in spawnedShopkeeper.
        for (int shopKeepersMissing = nShopkeepers; shopKeepersMissing < nShops; ++shopKeepersMissing)
        {
            spawnedShopkeeper = (Shopkeeper) (gameController.park.spawnPerson(Prefabs.Shopkeeper));
        }

        // If the park has no spawn points, the new shopkeeper is placed in this shop and starts
        // selling at once without a job.
        if (spawnedShopkeeper != null && gameController.park.spawns.Count == 0)
        {
            spawnedShopkeeper.setPosition(centerPosition);
            spawnedShopkeeper.setRotation(transform.rotation);

            // instantly start working
            spawnedShopkeeper.currentBehaviour = spawnedShopkeeper.getBehaviour<SellProductsBehaviour>();
        }
        else
        {
            // only add a manshopjob if we're not spawning an employee for it.
            ManShopJob manShopJob = new ManShopJob(this);
            gameController.park.jobAgency.addJob(manShopJob);

            // Otherwise the job is posted and given to the spawned shopkeeper if that shopkeeper
            // qualifies; if not, it waits in the job agency.
            if (spawnedShopkeeper != null && manShopJob.canBeAssignedTo(spawnedShopkeeper))
            {
                manShopJob.assignTo(spawnedShopkeeper);
            }
        }
    }

    public void setShopkeeper(Shopkeeper shopkeeper)
    {
        if (this.shopkeeper == shopkeeper) return;

        this.shopkeeper = shopkeeper;

        // Any ManShopJob for this shop is cancelled after a change, including when the shopkeeper
        // is set to null.
        gameController.park.jobAgency.cancelJobs<Job>(
                job => job is ManShopJob && ((ManShopJob) job).shop == this
        );

        if (OnShopkeeperChanged != null)
            OnShopkeeperChanged();
    }

    public void setDepot(Depot depot)
    {
        if (this.depot == depot) return;

        // The old depot is told first, then the new one, and deliveries are reset for the new
        // link.
        if (this.depot != null)
        {
            this.depot.onShopConnectionRemoved(this);
        }

        this.depot = depot;

        if (this.depot != null)
        {
            this.depot.onShopConnectionAdded(this);
        }

        gameController.park.resetDeliveriesFor(this);
    }

    // Give the shopkeeper a better behaviour when the shop is demolished (make him wander around)
    protected override void onKill()
    {
        base.onKill();

        if (shopkeeper != null)
        {
            BlockNeighbour[] connected = getConnected();
            if (connected.Length > 0)
            {
                // Moves the shopkeeper 0.75 units from the shop center toward the first connected
                // block before switching to roaming.
                shopkeeper.transform.position = this.centerPosition +
                                                (connected[0].block.centerPosition - this.centerPosition).normalized *
                                                0.75f;
            }
            shopkeeper.instantlyChangeBehaviour<RoamingBehaviour>();
        }

        if (this.depot != null)
        {
            this.depot.onShopConnectionRemoved(this);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (outOfResourcesInfoPip != null)
        {
            UnityEngine.Object.Destroy(outOfResourcesInfoPip.gameObject);
        }
    }

    protected override float calculateInterest(Person person)
    {
        // Interest is the highest among the products and never below 0, since the maximum starts
        // at 0.
        float maxInterest = 0;

        if (this.products.Length == 0)
            return 0;

        foreach (Product product in this.products)
        {
            float thisInterest = product.calculateInterestFor(person);
            if (thisInterest > maxInterest)
            {
                maxInterest = thisInterest;
            }
        }

        return maxInterest;
    }

    public void addOrderedResourceDelivery(ResourceDelivery resourceDelivery)
    {
        // In-transit amounts are added here when ordered and subtracted on removal, so
        // checkOrderIngredients does not order the same resource twice.
        resourcesInTransit.modify(resourceDelivery.resource, resourceDelivery.amount);
    }

    public void removeOrderedResourceDelivery(ResourceDelivery resourceDelivery)
    {
        resourcesInTransit.modify(resourceDelivery.resource, -resourceDelivery.amount);
    }

    public virtual void onReceiveResourceDelivery(ResourceDelivery resourceDelivery)
    {
        stock.modify(resourceDelivery.resource, resourceDelivery.amount);

        // The delivery object is killed once its amount is in stock, and the stock is rechecked
        // for reorders and shutters.
        resourceDelivery.Kill();
        this.checkOrderIngredients();
    }
}
