/*
 * An Experience naming the cash machine used. The name is copied as a string when created, so
 * later renames don't change the description.
 */
using UnityEngine;

public class UsedCashMachineExperience : Experience
{
    [Serialized] public string cashMachineName;

    public UsedCashMachineExperience() : base()
    {
    }

    public UsedCashMachineExperience(Vector3 position, CashMachine cashMachine) : base(position)
    {
        cashMachineName = cashMachine.getCustomizedName();
    }

    public override string getDescription()
    {
        return I18N.GetString("Withdrew money from {0}", cashMachineName);
    }
}
