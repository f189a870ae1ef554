/*
 * Info tab for a depot that wires a ConnectedShopsPanel to it: the panel lists the depot's
 * connected shops from its entrance position, and adding or removing a shop in the panel sets or
 * clears that shop's depot.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class DepotInfoTab : ObjectInfoTab<Depot>
    {
        [SerializeField] private ConnectedShopsPanel connectedShopsPanel;
        
        public override void setObject(Depot depot)
        {
            base.setObject(depot);
            
            connectedShopsPanel.OnShopAdded += onConnectedShopAdded;
            connectedShopsPanel.OnShopRemoved += onConnectedShopRemoved;
            
            connectedShopsPanel.setShops(depot.entrance.centerPosition, depot.getConnectedShops());
        }

        private void onConnectedShopAdded(ProductShop shop)
        {
            shop.setDepot(getObject());
        }

        private void onConnectedShopRemoved(ProductShop shop)
        {
            shop.setDepot(null);
        }
    }
}
