/*
 * Awake refreshes the savegame and scenario caches, gathers savegames, scenarios and blueprints
 * into one list, and adds an entry for each one the player created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    // Lists the player's own savegames, scenarios and blueprints, to share or delete them.
    public class ContentManagerWindow : UIWindow
    {
        [SerializeField] private RectTransform entriesContainer;

        protected override void Awake()
        {
            base.Awake();

            SavegameManager.Savegames.updateCache();
            SavegameManager.Scenarios.updateCache();

            var contents = new List<AbstractGameContent>();
            contents.AddRange(SavegameManager.Savegames.getFiles());
            // A scenario that is already among the savegames is added only once, so it doesn't get
            // two entries.
            foreach (SavegameFile scenario in SavegameManager.Scenarios.getFiles())
            {
                if (!contents.Contains(scenario))
                    contents.Add(scenario);
            }
            contents.AddRange(BlueprintManager.Instance.getAllBlueprints());

            foreach (AbstractGameContent gameContent in contents)
            {
                // Content from any other source is left out.
                if (gameContent.contentSource != AbstractGameContent.ContentSource.USER_CREATED)
                    continue;

                ContentManagerItemEntry entry = Instantiate(UIAssetManager.Instance.contentManagerItemEntryGO);
                // Passing false keeps the prefab's local layout instead of its world position.
                entry.transform.SetParent(entriesContainer, false);
                entry.setGameContent(gameContent);
            }
        }
    }
}
