/*
 * Unlocks one research rule as a goal reward. Only the research reference name is stored. The
 * display name, the editor option index and the unlocked rule are each looked up from the current
 * scenario's research data when they are needed.
 */
using System.Collections.Generic;

public class UnlockResearchReward : SerializedRawObject, IScenarioGoalReward, IEditableOptions
{
	[Serialized]
	private string research;

	public string name
	{
		get
		{
			ResearchItem researchItem = GameController.Instance.park.scenario.research.getItem(research);

			// Shows "???" when the stored reference name matches no research item, for example
			// before any option has been chosen.
			return I18N.GetString("Unlocks {0}", researchItem == null ? "???" : researchItem.name);
		}
	}

	public string editorName { get { return I18N.GetString("Unlock research"); } }

	public int optionIndex
	{
		get
		{
			// IndexOf gives -1 for an unknown or unset reference, which is shown as option 0; the
			// stored name stays unchanged until the setter runs.
			int index = GameController.Instance.park.scenario.research.getItemReferenceNames().IndexOf(research);
			return index < 0 ? 0 : index;
		}
		set
		{
			// The index picked from the names in getOptions is used against the reference-name
			// list, so both lists must give the items in the same order.
			research = GameController.Instance.park.scenario.research.getItemReferenceNames()[value];
		}
	}
	

	public void setup()
	{
		
	}

	public UIListPanelEntry<IEditable> getEditorGO()
	{
		return UIAssetManager.Instance.optionsEditorPanelGO;
	}

	public UIListPanelEntry<IScenarioGoalReward> getDisplayGO()
	{
		return UIAssetManager.Instance.parkGoalRewardTextGO;
	}


	public void reward()
	{
		// A missing rule is skipped, so the reward then does nothing.
		ResearchRule researchRule = GameController.Instance.park.scenario.research.getRule(research);
		if (researchRule != null)
		{
			researchRule.isUnlocked = true;
		}
	}

	public IEnumerable<string> getOptions()
	{
		return GameController.Instance.park.scenario.research.getItemNames();
	}
}
