/*
 * Mouse tool for picking a shop. On a left click that is not over UI, it looks up the ProductShop
 * on the clicked object or one of its parents and reports it through OnShopPicked. Its owner must
 * call tick each frame. While enabled, the tool swaps the cursor, can be left with escape and
 * disables the Picking feature.
 */
using UnityEngine;

namespace Parkitect.UI
{
    internal class ProductShopPickerTool : AbstractMouseTool 
    {
        public delegate void OnShopPickedHandler(ProductShop pickedShop);

        public event OnShopPickedHandler OnShopPicked; 

        public void tick()
        {
            // Calls made while another tool is active, or while the mouse is over UI, have no
            // effect.
            if (!GameController.Instance.isActiveMouseTool(this) || UIUtility.isMouseOverUIElement())
                return;

            if (Input.GetMouseButtonDown(0))
            {
                var hitObjectInfo = Utility.getObjectBelowMouse();
                if (hitObjectInfo.hitObject != null)
                {
                    // Searching parents lets a click on any child part of a shop find the shop
                    // itself.
                    var shop = hitObjectInfo.hitObject.GetComponentInParent<ProductShop>();

                    if (shop != null && OnShopPicked != null)
                    {
                        OnShopPicked(shop);
                    }
                }
            }
        }
        
        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();
            CursorManager.Instance.setCursorType(CursorType.COLOR_PICKING);
        }
        
        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();
            // Only the cursor this tool set is reset, so a cursor set by another tool is left
            // untouched.
            if (CursorManager.Instance.cursorType == CursorType.COLOR_PICKING)
            {
                CursorManager.Instance.setCursorType(CursorType.DEFAULT);
            }
        }
        
        public override bool canEscapeMouseTool()
        {
            return true;
        }
        
        public override GameController.GameFeature getDisallowedFeatures()
        {
            return GameController.GameFeature.Picking;
        }
    }
}
