/*
 * Rebuilds the products tab. Old entries are destroyed first. Then one ShopProductInfoEntry is
 * created for each product of a ProductShop and given that product's settings from the shop's
 * ProductShopSettings. Other shop types leave the list empty.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ShopProductsInfo : ObjectInfoTab<Shop>
    {
        [SerializeField]
        private Transform productsParent;
        
        public override void setObject(Shop shop)
        {
            base.setObject(shop);

            foreach (Transform child in productsParent)
            {
                // Unity defers Destroy to the end of the frame, so the old children still exist
                // while the new entries are added after them.
                Destroy(child.gameObject);
            }

            ProductShop productShop = shop as ProductShop;
            if (productShop != null)
            {
                foreach (Product product in productShop.products)
                {
                    var productEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductInfoEntryGO);
                    ProductShopSettings settings = (ProductShopSettings) shop.getSettings();
                    ProductSettings productSettings = settings.getProductSettings(product);
                    productEntry.setProductSettings(productSettings, product, productShop);
                    productEntry.transform.SetParent(productsParent, false);
                }   
            }
        }
    }
}
