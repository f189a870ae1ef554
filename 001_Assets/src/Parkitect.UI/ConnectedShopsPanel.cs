/*
 * Keeps a list of shops linked to one world position, shows a row per shop and draws a line from
 * that position to each shop's center. setShops must run first; it copies the shops and creates a
 * row for each. A picker mouse tool, created lazily and ticked from Update while it is active,
 * reports clicked shops; new ones are appended, get a row and raise OnShopAdded. Rows call
 * removeShop, which raises OnShopRemoved. Disabling the panel removes the tool and destroys the
 * line drawing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    public class ConnectedShopsPanel : MonoBehaviour
    {
        public Transform shopList;

        private Vector3 connectedToPosition;
        
        /// <summary>
        /// This is the panel's own copy of the shops and is null until setShops runs, so
        /// onShopSelected and removeShop need setShops to have been called first.
        /// </summary>
        private List<ProductShop> shops;
        
        private ProductShopPickerTool shopPickerTool;
        private ConnectionsVisualization connectionsVisualization;

        public delegate void OnShopAddedHandler(ProductShop shop);
        public delegate void OnShopRemovedHandler(ProductShop shop);

        public event OnShopAddedHandler OnShopAdded; 
        public event OnShopRemovedHandler OnShopRemoved; 
        
        public void setShops(Vector3 connectedToPosition, IEnumerable<ProductShop> shops)
        {
            this.connectedToPosition = connectedToPosition;
            this.shops = new List<ProductShop>(shops);
            
            foreach (ProductShop shop in shops)
            {
                addShopEntry(shop);
            }
        }

        private void addShopEntry(ProductShop shop)
        {
            ConnectedShopEntry shopEntry = Instantiate(UIAssetManager.Instance.connectedShopEntryGO);
            shopEntry.setShop(shop, this);
            shopEntry.transform.SetParent(shopList, false);
            
            // Every new row redraws all lines, so setShops with n shops rebuilds the drawing n
            // times.
            updateConnectionsVisualization();
        }

        private void Update()
        {
            if (GameController.Instance.isActiveMouseTool(shopPickerTool))
            {
                shopPickerTool.tick();
            }
        }

        public void onStartSelectingShop()
        {
            // The tool is created once and reused, so the OnShopPicked handler is subscribed only
            // one time.
            if (shopPickerTool == null)
            {
                shopPickerTool = new ProductShopPickerTool();
                shopPickerTool.OnShopPicked += onShopSelected;
            }

            // The button works as a toggle: pressing it while the tool is active removes the tool
            // again.
            if (!GameController.Instance.isActiveMouseTool(shopPickerTool))
            {
                GameController.Instance.enableMouseTool(shopPickerTool);
            }
            else
            {
                GameController.Instance.removeMouseTool(shopPickerTool);
            }
        }

        private void onShopSelected(ProductShop shop)
        {
            // A shop already in the list is ignored, so picking it twice adds no duplicate row or
            // event.
            if (shops.Contains(shop))
                return;
            
            shops.Add(shop);
            addShopEntry(shop);
            
            if (OnShopAdded != null)
            {
                OnShopAdded(shop);
            }
        }

        public void removeShop(ProductShop shop)
        {
            // Remove returns false for a shop not in the list, so nothing happens then; the lines
            // are redrawn only when a handler is subscribed to OnShopRemoved.
            if (shops.Remove(shop))
            {
                if (OnShopRemoved != null)
                {
                    OnShopRemoved(shop);
                    updateConnectionsVisualization();
                }
            }
        }

        private void updateConnectionsVisualization()
        {
            if (connectionsVisualization == null)
            {
                connectionsVisualization = Instantiate(UIAssetManager.Instance.connectionsVisualizationGO);
            }
            else
            {
                // The existing drawing is reused: old lines are cleared before every current shop
                // is added again.
                connectionsVisualization.clear();
            }
            
            foreach (ProductShop shop in shops)
            {
                connectionsVisualization.addConnection(connectedToPosition, shop.centerPosition);
            }
        }

        private void OnDisable()
        {
            // The tool is removed when the panel is disabled, so it stops picking shops for a
            // hidden panel.
            GameController.Instance.removeMouseTool(shopPickerTool);

            if (connectionsVisualization != null)
            {
                Destroy(connectionsVisualization.gameObject);
                connectionsVisualization = null;
            }
        }
    }
}
