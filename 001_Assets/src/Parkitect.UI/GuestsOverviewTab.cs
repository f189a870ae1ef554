/*
 * Keeps a searchable, sorted guest list in step with the park. Awake configures the list panel
 * once with the guest row prefab, a people sort and a filter-word extractor, and this must happen
 * before OnEnable uses the panel. Each enable clears the list, adds every current guest and then
 * follows guest entered and left events until the tab is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class GuestsOverviewTab : MonoBehaviour
    {
        [SerializeField]
        private Transform contentPanel;
        private UIListPanel guestListPanel;
        private void Awake()
        {
            // contentPanel must carry a UIListPanel; every other method uses the panel found here.
            this.guestListPanel = this.contentPanel.GetComponent<UIListPanel>();
            this.guestListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.guestEntryGO);
            this.guestListPanel.setSortMethod(UIListPanelDelegates.SortPeople);
            this.guestListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);
        }

        private void OnEnable()
        {
            // A full rebuild on enable picks up guests who arrived or left while the tab was
            // hidden and no handlers were attached.
            this.updateGuestList();
            EventManager.Instance.OnGuestEnteredPark += new EventManager.OnGuestEnteredParkHandler(this.addGuestEntry);
            EventManager.Instance.OnGuestLeftPark += new EventManager.OnGuestLeftParkHandler(this.onGuestRemoved);
        }

        private void OnDisable()
        {
            // While the game is quitting, the method returns before the handlers are detached.
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }
            // Detaching on disable stops a later OnEnable from attaching a second copy of each
            // handler.
            EventManager.Instance.OnGuestEnteredPark -= new EventManager.OnGuestEnteredParkHandler(this.addGuestEntry);
            EventManager.Instance.OnGuestLeftPark -= new EventManager.OnGuestLeftParkHandler(this.onGuestRemoved);
        }

        private void updateGuestList()
        {
            this.guestListPanel.clear();
            foreach (Guest current in GameController.Instance.park.getGuests())
            {
                this.addGuestEntry(current);
            }
        }

        private void addGuestEntry(Guest guest)
        {
            this.guestListPanel.addEntry(guest);
        }

        private void onGuestRemoved(Guest guest)
        {
            this.guestListPanel.removeEntry(guest);
        }
    }
}
