/*
 * Lets the player click a placed object and hands it to listeners through OnObjectSelected,
 * showing the color-picking cursor while the tool is enabled. tick polls the mouse button and has
 * to be called every frame. It ignores clicks over UI, takes the BuildableObject under the cursor,
 * and raises the event only for the listed building kinds that report themselves available.
 * Disabling resets the cursor only if it is still the picking cursor.
 */
using UnityEngine;


public class ObjectPipetteTool : AbstractMouseTool {

    public override void onMouseToolEnable(){
        base.onMouseToolEnable();

        ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
    }

    public override void onMouseToolDisable(){
        base.onMouseToolDisable();

        // A cursor set by another tool since enabling is left as it is.
        if(ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING){
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
        }
    }


    public delegate void OnObjectSelectedHandler(BuildableObject buildableObject);
    public event OnObjectSelectedHandler OnObjectSelected;


    public void tick(){
        if(UIUtility.isMouseOverUIElement()){
            return;
        }

        if(Input.GetMouseButtonDown(0)){
            var hitInfo = Utility.getObjectBelowMouse<BuildableObject>();

            if(hitInfo.hitSomething){
                // Without a subscriber the click is dropped before any type checks.
                if(OnObjectSelected != null){
                    BuildableObject buildableObject = hitInfo.hitObject as BuildableObject;

                    if(buildableObject is Deco
                    || buildableObject is PathAttachment
                    || buildableObject is PathAttachment
                    || buildableObject is Shop
                    || buildableObject is UtilityBuilding
                    || buildableObject is FlatRide){
                        if(buildableObject.isAvailable()){
                            OnObjectSelected(buildableObject);
                        }
                    }
                }
            }
        }
    }


    public override bool canEscapeMouseTool(){
        return true;
    }


    public override GameController.GameFeature getDisallowedFeatures(){
        return GameController.GameFeature.Picking;
    }

}
