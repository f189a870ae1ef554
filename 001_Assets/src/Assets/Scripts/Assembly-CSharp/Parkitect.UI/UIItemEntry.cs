/*
 * Base list entry for a buildable item. setObject stores the item and fills in its tooltip, price
 * and name, then asks for a cached preview render that arrives through onItemRendered. Subclasses
 * can override the price, the render and the tooltip text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public abstract class UIItemEntry : UIListPanelEntry<SerializedMonoBehaviour> {
		public Text nameText;
		public Text priceText;
		protected RawImage rawImage;
		
		public Button button { get; private set; }
		public SerializedMonoBehaviour item { get; private set; }
		
		private UITooltip uiTooltip;

		/// <summary>
		/// Awake must run before setObject, which writes to the tooltip added here.
		/// </summary>
		protected virtual void Awake() {
			button = GetComponent<Button>();
			rawImage = GetComponentInChildren<RawImage>();
			uiTooltip = gameObject.AddComponent<UITooltip>();
		}

		public override void setObject(SerializedMonoBehaviour listObject) {
			base.setObject(listObject);

			item = listObject;
			uiTooltip.text = getTooltip(item);

			updatePrice();
			nameText.text = item.getName();

			renderItemEntry(true);
		}

		protected void onItemRendered(GameObject prefab, Texture texture) {
			// A rendered texture is applied only when its reference name matches the current item,
			// so a late result for an earlier item is ignored.
			if (rawImage != null && prefab.GetComponentInChildren<SerializedMonoBehaviour>(true).getReferenceName() == item.getReferenceName()) {
				rawImage.texture = texture;
			}
		}

		protected virtual void updatePrice() {
			BuildableObject buildableObject = item.GetComponent<BuildableObject>();
			if (buildableObject != null && priceText != null) {
				priceText.text = TextUtility.formatPrice(buildableObject.getBasePrice());
			}
		}

		protected virtual void renderItemEntry(bool cache) {
			if (rawImage == null)
				return;

			// The loading texture stays visible until the render callback replaces it.
			rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;

			PreviewRenderer.Instance.render(item.gameObject, onItemRendered, cache);
		}

		protected virtual string getTooltip(SerializedMonoBehaviour item) {
			return item.getDescription();
		}
	}
}
