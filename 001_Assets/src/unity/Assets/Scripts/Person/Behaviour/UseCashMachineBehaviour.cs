/*
 * Lets a guest withdraw money at a cash machine in one step. onReachNewBlock switches into this
 * behaviour only if the guest needs money. Initialize then adds the debited amount, clears the
 * needed-more-money count, logs the experience and returns the guest to roaming.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class UseCashMachineBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
    private CashMachine cashMachine;

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        cashMachine = person.currentBlock as CashMachine;

        if (cashMachine == null)
        {
            // When not standing on a machine, the guest goes straight back to roaming without
            // withdrawing.
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

		person.Money += cashMachine.debitMoney();
        person.neededMoreMoneyTimes = 0;

		person.experienceLog.addExperience(new UsedCashMachineExperience(person.transform.position, cashMachine));

		person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    public float calculateInterest(Block block, Person person)
    {
        var cashMachine = block as CashMachine;
        return (cashMachine != null) ? cashMachine.gaugeInterest(person) : 0f;
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        return person.currentBlock is CashMachine;
    }

    public void onReachNewBlock(Person person)
    {
        if (!enforceTriggerOnReachNewBlock(person))
            return;

        // Guests with no need for money turn around instead of using the machine.
        if (person.calculateNeedForMoreMoney() <= 0)
        {
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            return;
        }

        person.instantlyChangeBehaviour<UseCashMachineBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Using {0}", cashMachine.getCustomizedName());
    }
}
