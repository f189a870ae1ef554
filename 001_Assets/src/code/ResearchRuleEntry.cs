/*
 * One row of the research editor. An item counts as locked when the research controller holds a
 * rule for its reference name, and that rule's canUnlock flag backs the unlockable toggle. Turning
 * locked on adds a rule and turning it off removes it; turning unlockable off also ticks locked.
 */
namespace Parkitect.UI
{
	using UnityEngine;
	using UnityEngine.UI;

	public class ResearchRuleEntry : UIListPanelEntry<ResearchItem>
	{
		[SerializeField]
		private Toggle unlockableToggle;

		[SerializeField]
		private Toggle lockedToggle;

		[SerializeField]
		private Text nameLabel;

		private ResearchController researchController;
		
		private void Awake()
		{
			researchController = GameController.Instance.park.scenario.research;
		}

		/// <summary>
		/// With no rule, the locked toggle keeps whatever state it already had; only the unlockable
		/// toggle is set.
		/// </summary>
		public override void setObject(ResearchItem item)
		{
			this.nameLabel.text = item.name;

			ResearchRule rule = GameController.Instance.park.scenario.research.getRule(item.referenceName);
			if (rule != null)
			{
				this.unlockableToggle.isOn = rule.canUnlock;
				this.lockedToggle.isOn = true;
			}
			else
			{
				this.unlockableToggle.isOn = true;
			}

			base.setObject(item);
		}

		public void setUnlockable(bool value)
		{
			// setObject sets the toggles before base.setObject stores the item. This guard makes
			// any handler call made without a stored item do nothing.
			if (this.getObject() == null)
			{
				return;
			}

			ResearchRule rule = GameController.Instance.park.scenario.research.getRule(this.getObject().referenceName);

			if (rule != null)
			{
				rule.canUnlock = value;
			}

			if (!value)
			{
				this.lockedToggle.isOn = true;
			}
		}

		public void setLocked(bool value)
		{
			if (this.getObject() == null)
			{
				return;
			}

			ResearchRule rule = GameController.Instance.park.scenario.research.getRule(this.getObject().referenceName);

			if (!value)
			{
				this.unlockableToggle.isOn = true;
				
				if (rule != null)
				{
					researchController.removeRule(rule);
				}
			}
			else if (rule == null)
			{
				// A new rule is named after the item's reference name, starts not unlocked, and
				// copies canUnlock from the current unlockable toggle.
				researchController.addRule(new ResearchRule()
				{
					name = this.getObject().referenceName,
					isUnlocked = false,
					canUnlock = this.unlockableToggle.isOn
				});
			}
		}
	}
}
