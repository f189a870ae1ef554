/*
 * Gives a fixed amount of park money as a goal reward. The amount starts at 500, and the editor
 * can set it between 100 and 1,000,000 in steps of 100. Only value is serialized; the bounds are
 * fixed getters.
 */
using UnityEngine;

public class MoneyGoalReward : SerializedRawObject, IScenarioGoalReward, IEditableMoney
{
	public MoneyGoalReward()
	{
		value = 500;
	}

	[Serialized]
	public float value { get; set; }

	public string name { get { return TextUtility.formatMoney(value); } }
	public string editorName { get { return I18N.GetString("Money"); } }
    public float minValue { get { return 100f; } }
    public float maxValue { get { return 1000000f; } }

    public float changeAmount { get { return 100f; } }

    public void setup()
	{
		
	}

	public void reward()
	{
		// Books the amount as a REWARD money transaction rather than setting the balance directly.
		GameController.Instance.park.parkInfo.moneyTransaction(value, MonthlyTransactions.Transaction.REWARD);
	}

	public UIListPanelEntry<IEditable> getEditorGO()
	{
		return UIAssetManager.Instance.moneyEditorPanelGO;
	}

	public UIListPanelEntry<IScenarioGoalReward> getDisplayGO()
	{
		return UIAssetManager.Instance.parkGoalRewardTextGO;
	}
}
