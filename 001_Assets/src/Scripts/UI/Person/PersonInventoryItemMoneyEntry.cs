using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	/// <summary>
	/// Inventory row showing a person's money, refreshed through the person's OnMoneyChanged event.
	/// </summary>
	public class PersonInventoryItemMoneyEntry : MonoBehaviour
	{
		[SerializeField] private Image image;
		[SerializeField] private Text nameText;

		public Sprite moneyLittle, moneyMedium, moneyLots;

		private Person person;

		public void setPerson(Person person)
		{
			this.person = person;

			this.person.OnMoneyChanged += onMoneyChanged;
			// Called once at setup so the row is filled before the first change event.
			onMoneyChanged(this.person);
		}

		private void OnDestroy()
		{
			// setPerson must have run before destruction, since this unsubscribes from the stored
			// person.
			this.person.OnMoneyChanged -= onMoneyChanged;
		}

		private void onMoneyChanged(Person person)
		{
			nameText.text = TextUtility.formatMoney(this.person.Money);

			this.image.sprite = moneyLittle;
			// Above 100 shows lots, above 50 medium, else little. Example: exactly 100 shows
			// medium.
			if (this.person.Money > 100f)
			{
				this.image.sprite = moneyLots;
			}
			else if (this.person.Money > 50f)
			{
				this.image.sprite = moneyMedium;
			}
		}
	}
}
