/*
 * Inventory tab that rebuilds its list from scratch on each enable and then tracks changes through
 * the person's inventory events. Guests get a money row first, then one row per Item. The events
 * are subscribed in OnEnable and removed in OnDisable, so re-enabling never adds duplicate
 * handlers.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class PersonInventoryTab : ObjectInfoTab<Person>
	{
		public PersonInventoryItemEntry personInventoryItemEntryGO;
		public RectTransform inventoryContentPanel;

		protected override void OnEnable()
		{
			base.OnEnable();
			// Old rows are cleared first so that re-enabling does not duplicate them.
			foreach (Transform trans in inventoryContentPanel)
				GameObject.Destroy(trans.gameObject);
			
			var guest = this.getObject() as Guest;
			if (guest != null)
			{
				addInventoryItemMoneyEntry();
			}

			var items = this.getObject().getFromInventory<Item>();
			foreach (var item in items)
				addInventoryItemEntry(item);
			
			this.getObject().OnAddToInventory += onAddToInventory;
			this.getObject().OnRemoveFromInventory += onRemoveFromInventory;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			this.getObject().OnAddToInventory -= onAddToInventory;
			this.getObject().OnRemoveFromInventory -= onRemoveFromInventory;
		}

		private void onAddToInventory(Person person, Item item)
		{
			addInventoryItemEntry(item);
		}

		private void onRemoveFromInventory(Person person, Item item)
		{
			// Only the first row whose item matches is removed, so a removed item that is shown
			// twice loses just one row.
			foreach (Transform child in inventoryContentPanel)
			{
				var itemEntry = child.GetComponent<UIItemEntry>();
				if (itemEntry != null && itemEntry.item == item)
				{
					GameObject.Destroy(child.gameObject);
					break;
				}
			}
		}

		private void addInventoryItemEntry(Item item)
		{
			UIItemEntry itemEntry = GameObject.Instantiate<UIItemEntry>(this.personInventoryItemEntryGO);

			itemEntry.setObject(item);

			var rt = itemEntry.GetComponent<RectTransform>();
			// Passing false keeps the prefab's local layout instead of its world position.
			rt.SetParent(this.inventoryContentPanel, false);
		}

		private void addInventoryItemMoneyEntry()
		{
			// The money row prefab comes from UIAssetManager, not from a field on this tab.
			var moneyEntry = GameObject.Instantiate<PersonInventoryItemMoneyEntry>(ScriptableSingleton<UIAssetManager>.Instance.personInventoryItemMoneyEntryGO);
			moneyEntry.setPerson(this.getObject());

			var rt = moneyEntry.GetComponent<RectTransform>();
			rt.SetParent(this.inventoryContentPanel, false);
		}
	}
}
