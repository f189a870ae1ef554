/*
 * Runs a guest's visit to a product shop. As a listener, onReachNewBlock fires when the person
 * steps onto a ProductShop block. It then runs a fixed chain of refusals: shop unusable, still
 * consuming, nauseous, overpriced, unaffordable or out of stock. Each refusal turns the person
 * around and puts a cooldown on the shop. If none apply, the product is bought when it is still of
 * interest, and the person switches into this behaviour, which stands still for half a second and
 * then turns around. calculateInterest scores shop blocks for walk-to decisions using the same
 * cooldown and usability gates.
 */
using System;
using UnityEngine;
using Fabric;
using Random = UnityEngine.Random;

public class BuyProductBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
    private ProductShop shop;

    /// <summary>
    /// Seconds left standing at the counter; Initialize sets 0.5 and tick subtracts deltaTime until
    /// it is no longer positive.
    /// </summary>
    private float shoppingCountdown;

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        shoppingCountdown = 0.5f;

        // Freezes movement and the walking animation for the duration of the pause.
        person.velocity = Vector3.zero;
	    person.setAnimationSpeedFromWalkingSpeed(0);
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        shoppingCountdown -= deltaTime;
	    if (shoppingCountdown > 0)
		    return;

        // Fires on the first tick where the summed deltaTime reaches 0.5, e.g. after four ticks of
        // 0.125.
        person.instantlyChangeBehaviour<TurnAroundBehaviour>();
    }

    /// <summary>
    /// Returns 0 for non-shop blocks, for shops this person has a cooldown on, and for shops that
    /// can't be used; otherwise the shop's own gauge decides.
    /// </summary>
    public float calculateInterest(Block block, Person person)
    {
        var shop = block as ProductShop;
        if (shop == null)
            return 0;

        if (person.hasCooldownOn(block))
            return 0;

        if (!shop.canBeUsed())
            return 0;

        return shop.gaugeInterest(person);
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        return person.currentBlock is ProductShop;
    }

    public void onReachNewBlock(Person person)
    {
        if (!enforceTriggerOnReachNewBlock(person))
            return;

        shop = (ProductShop) person.currentBlock;

        // A shop with no products leaves the person in their current behaviour, with no cooldown
        // set.
        if (shop.products.Length <= 0)
            return;

        if (!shop.canBeUsed())
        {
            // Products can be nonaccassible because there are too many people in the shop or the shop is not open.
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(shop, 60);
            return;
        }

        person.velocity = Vector3.zero;

        var product = shop.getMostInterestingProductFor(person);

        if (product is ConsumableProduct)
        {
            if (person.IsConsuming)
            {
                person.think(new Thought(I18N.GetString("I should finish my {0} first.", person.ConsumedItem.getName()), Thought.Emotion.NEUTRAL));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(shop, 60);
                return;     // The person is still eating
            }
            
            // Nausea above 0.66 refuses consumables only; other products skip this check.
            if (person.Nausea > 0.66f)
            {
                person.think(new Thought(I18N.GetString("I'm feeling sick...", Thought.Emotion.SICK), Thought.Emotion.NEUTRAL));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(shop, 60);
                return;     // The person is going to vomit
            }
        }

        // Compares the product's value for this person with the configured price; e.g. a value of
        // 2.5 against a price of 3 refuses with the longest cooldown, 180.
        var productSetting = (shop.getSettings() as ProductShopSettings).getProductSettings(product);
        if (product.calculateValueFor(person) < productSetting.price)
        {
            person.think(new Thought(I18N.GetString("I'm not paying that much for a {0} from {1}!", product.getName(), shop.getCustomizedName()), Thought.Emotion.ANGRY, shop));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(shop, 180);
            // Only the price, money and stock refusals report a rejection to the shop; the
            // unusable, consuming and nausea cases do not.
            shop.onGuestReject();

            return;
        }

        if (!shop.canSellTo(person, product))
        {
            // Products can be nonaccassible because the person can't afford the item or too many people in the shop
            person.think(new Thought(I18N.GetString("I can't afford this {0} from {1}!", product.getName(), shop.getCustomizedName()), Thought.Emotion.NEUTRAL, shop));
            person.neededMoreMoneyTimes++;
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(shop, 60);
            shop.onGuestReject();
            
            return;
        }

        if (!shop.canProduce(product))
        {
            person.think(new Thought(I18N.GetString("I'd love to get a {0}, but {1} is out of stock.", product.getName(), shop.getCustomizedName()), Thought.Emotion.SAD, shop));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(shop, 120);
            shop.onGuestReject();

            return;
        }

        // With zero or negative interest nothing is bought, yet the person still switches below
        // and pauses as if served.
        if (product.calculateInterestFor(person) > 0)
        {
            var boughtProduct = shop.buyProduct(person, product);
            person.addToInventory(boughtProduct);
            person.experienceLog.addExperience(new BoughtProductExperience(person.transform.position, product));
        }

        person.instantlyChangeBehaviour<BuyProductBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Buying something from {0}", shop.getCustomizedName());
    }
}
