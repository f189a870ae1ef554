/*
 * Edits the terrain area of an editable object from a list entry. Turning editing on spawns a
 * selection tool and an area visualization. Each rectangle the tool then selects is added with the
 * left button (0) or removed with the right button (1). Turning editing off destroys both spawned
 * objects, whether it comes from the toggle, from the panel being disabled or from the tool
 * disabling itself.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class GoalTerrainEditorPanel : UIListPanelEntry<IEditable> {
	public Toggle toggle;
	public TerrainSelectionTool terrainSelectionToolGO;
	public TerrainCollectionVisualization terrainCollectionVisualizationGO;
	
	private bool __editing;

	private TerrainSelectionTool terrainSelectionTool;
	private TerrainCollectionVisualization terrainCollectionVisualization;

	private IEditableTerrain terrain {
		get {
			return getObject() as IEditableTerrain;
		}
	}
	
	void OnDisable() {
		setEditing(false);
	}

	public void setEditing(bool editing) {
		// An unchanged state returns early, so OnDisable on a panel that never started editing
		// does not try to destroy a tool that was never created.
		if(__editing == editing)
			return;
		
		__editing = editing;

		if(toggle.isOn != editing) {
			toggle.isOn = editing;
		}
		
		if(editing) {
			terrainSelectionTool = Instantiate(terrainSelectionToolGO);
			terrainSelectionTool.interactable = true;
			terrainSelectionTool.OnSelected += onTerrainSelected;
			terrainSelectionTool.OnDisabled += onSelectorDisabled;

			terrainCollectionVisualization = Instantiate(terrainCollectionVisualizationGO);
			terrainCollectionVisualization.setCollection(terrain.terrain, terrain.color);
		} else {
			terrainSelectionTool.OnSelected -= onTerrainSelected;
			
			Destroy(terrainSelectionTool.gameObject);
			terrainSelectionTool = null;

			Destroy(terrainCollectionVisualization.gameObject);
			terrainCollectionVisualization = null;
		}
	}

	private void onSelectorDisabled() {
		setEditing(false);
	}
	
	private void onTerrainSelected(int mouseButton, int fromX, int toX, int fromZ, int toZ) {
		if(mouseButton == 0) {
			terrain.terrain.add(fromX, toX, fromZ, toZ);
		} else if(mouseButton == 1) {
			terrain.terrain.remove(fromX, toX, fromZ, toZ);
		}
	}
}
