/*
 * A mouse tool that reacts to a left click over an object whose parent chain carries a
 * CustomColorsAbstract that allows picking. It copies that object's colors into a four-slot
 * palette, raises OnColorsPicked with the palette, and then removes itself from the
 * GameController. Enabling the tool switches the cursor to the colour-picking cursor.
 */
using UnityEngine;

public class ColorPickerTool : AbstractMouseTool {

	public delegate void OnColorsPickedHandler( Color[] paletteColors );
	public event OnColorsPickedHandler OnColorsPicked;

	public void tick () {

		// Check if mouse pressed
		if (Input.GetMouseButtonDown(0)) {

			Utility.ObjectBelowMouseInfo objInfo = Utility.getObjectBelowMouse();

			if (objInfo.hitObject != null) {
				
				CustomColorsAbstract colorObjects = objInfo.hitObject.GetComponentInParent<CustomColorsAbstract>();
				
				if(colorObjects != null && colorObjects.canPickColor) {

					Color[] objectColors = colorObjects.getColors();

					// Convert into a list of length 4
					Color[] paletteColors = new Color[4];
					// Slots the object doesn't fill stay black, so two colors give [c0, c1, black,
					// black], and any colors past the fourth are dropped.
					for(int c = 0; c < paletteColors.Length; c++) {
						paletteColors[c] = Color.black;
					}
					
					for(int c = 0; c < objectColors.Length && c < paletteColors.Length; c++) {
						paletteColors[c] = objectColors[c];
					}

					if(OnColorsPicked != null) {
						OnColorsPicked(paletteColors);
					}

					// Close this tool
					GameController.Instance.removeMouseTool(this);
				}

			}
		}
	}

	public override void onMouseToolEnable () {
		base.onMouseToolEnable();

		ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
	}

	public override void onMouseToolDisable () {
		base.onMouseToolDisable();

		// Resets the cursor only when it is still in picking mode, so a cursor that another tool
		// set in the meantime is left alone.
		if(ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING) {
			ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
		}
	}


	public override bool canEscapeMouseTool() {
		return true;
	}

	public override GameController.GameFeature getDisallowedFeatures() {
		return GameController.GameFeature.Picking;
	}

}
