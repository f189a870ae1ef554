/*
 * One row in the connected-shops list: it shows a shop's customized name, and its two button
 * handlers either ask the owning panel to drop the shop and destroy the row, or move the camera to
 * the shop.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ConnectedShopEntry : MonoBehaviour
    {
        [SerializeField] private Text shopNameText;

        private ProductShop shop;
        private ConnectedShopsPanel connectedShopsPanel;
        
        public void setShop(ProductShop shop, ConnectedShopsPanel connectedShopsPanel)
        {
            this.shop = shop;
            this.connectedShopsPanel = connectedShopsPanel;
            shopNameText.text = shop.getCustomizedName();
        }

        public void onDelete()
        {
            // The panel is told first, so its list and events update before this row goes away.
            connectedShopsPanel.removeShop(shop);
            Destroy(gameObject);
        }

        public void onFocus()
        {
            GameController.Instance.cameraController.focusOn(shop.transform.position);
        }
    }
}
