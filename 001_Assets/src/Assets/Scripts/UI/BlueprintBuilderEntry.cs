/*
 * Shows one blueprint file as a list row with its name, an approximate cost prefixed with a tilde,
 * and its preview image, and unloads that preview when the row is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintBuilderEntry : UIListPanelEntry<BlueprintFile>
	{
		[SerializeField] private Text nameText;
		[SerializeField] private Text priceText;
		[SerializeField] private RawImage blueprintIcon;

		public Button button { get; private set; }

		protected virtual void Awake()
		{
			// Caches the Button on the same GameObject, and it stays null if none is attached.
			button = GetComponent<Button>();
		}

		public override void setObject(BlueprintFile listObject)
		{
			base.setObject(listObject);

			nameText.text = getObject().blueprintHeader.name;
			priceText.text = "~" + TextUtility.formatMoney(getObject().blueprintHeader.approximateCost);
			blueprintIcon.texture = getObject().getPreviewImage();
		}

		protected virtual void OnDestroy()
		{
			if (getObject() != null)
			{
				getObject().unloadPreviewImage();
			}
		}
	}
}
