using UnityEngine;

// Guests low on money withdraw new cash here; it costs the park nothing and earns it nothing.
public class CashMachine : Shop
{
	private ShopSettings settings = new ShopSettings();

	public float debitMoney()
	{
		increaseCustomersCount();
		return Random.Range(Global.PERSON_SPAWN_MONEY_MIN, Global.PERSON_SPAWN_MONEY_MAX);
	}

	protected override float calculateInterest(Person person)
	{
		return person.calculateNeedForMoreMoney();
	}

	public override ShopSettings getSettings()
	{
		return settings;
	}
}
