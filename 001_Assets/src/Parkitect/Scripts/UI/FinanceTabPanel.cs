/*
 * Fills two input fields with the park's formatted money and land tile price on wake. The setters
 * write values back: money goes through the park's setMoney, while the price is assigned directly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class FinanceTabPanel : MonoBehaviour {
		[SerializeField] private InputField moneyText;
		[SerializeField] private InputField landTilePriceText;

		private void Awake() {
			moneyText.text = TextUtility.formatMoney(GameController.Instance.park.parkInfo.money);
			landTilePriceText.text = TextUtility.formatMoney(GameController.Instance.park.parkInfo.landTilePrice);
		}

		public void setMoney(float value) {
			GameController.Instance.park.parkInfo.setMoney(value);
		}

		public void setLandTilePrice(float value) {
			GameController.Instance.park.parkInfo.landTilePrice = value;
		}
	} 
}
