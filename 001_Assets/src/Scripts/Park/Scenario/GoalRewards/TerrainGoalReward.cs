/*
 * Gives the player ownership of a set of land patches as a goal reward. The serialized collection
 * holds the patches, and name shows their tile count as an area.
 */
using UnityEngine;

public class TerrainGoalReward : SerializedRawObject, IScenarioGoalReward, IEditableTerrain
{
	[Serialized]
	private readonly TerrainCollection terrainCollection = new TerrainCollection();

	public TerrainCollection terrain { get { return terrainCollection; } }

	[Serialized]
	public Color color { get; set; }

	public string name { get { return I18N.GetString("Unlocks {0} of terrain", TextUtility.formatArea(terrainCollection.tileCount)); } }

	public string editorName { get { return I18N.GetString("Unlock terrain"); } }
	
	public UIListPanelEntry<IEditable> getEditorGO()
	{
		return UIAssetManager.Instance.terrainEditorPanelGO;
	}

	public UIListPanelEntry<IScenarioGoalReward> getDisplayGO()
	{
		return UIAssetManager.Instance.parkGoalRewardTerrainGO;
	}

	public void reward()
	{
		// Sets every patch in the collection to OWNED, whatever its earlier state; an empty
		// collection changes nothing.
		foreach (LandPatch landPatch in terrainCollection.getLandPatches())
		{
			landPatch.Ownership = LandPatch.OwnershipState.OWNED;
		}
	}

	public void setup()
	{
		// Picks a new random saturated color each time setup is called; the color is serialized
		// with the reward.
		color = Utility.RandomSaturatedColor();
	}
}
