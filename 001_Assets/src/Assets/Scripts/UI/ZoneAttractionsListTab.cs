/*
 * Lists a zone's attractions by checking every height level of each of the zone's land patches for
 * entrance blocks. It adds one list entry under the content transform for each entrance found.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Parkitect.UI {
	public class ZoneAttractionsListTab : ObjectInfoTab<Zone> {

		[SerializeField]
		private Transform attractionListContent;

		public override void setObject(Zone zone) {
			base.setObject(zone);

			List<Attraction>  attractions = new List<Attraction>();

			foreach (LandPatch block in zone.getLandPatches()) {
				// Each column is checked at all y levels, so entrances at any height are found.
				for (int y = 0; y < GameController.Instance.park.ySize; y++) {
					Entrance entrance = GameController.Instance.park.blockData.getBlock(block.x,y,block.z) as Entrance;
					if (entrance != null) {
						attractions.Add(entrance.attraction);
					}
				}
			}

			foreach (Attraction attraction in attractions) {
				AttractionListEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionListEntryGO);
				entry.setObject(attraction);
				entry.transform.SetParent(attractionListContent,false);
			}
		}
		

	}
}
