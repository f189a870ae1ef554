/*
 * Shows the park's employees in a UIListPanel, sorted with the shared people comparer and filtered
 * with the shared SerializedMonoBehaviour word extractor. Each enable rebuilds the list from the
 * park. It then follows the EventManager's employee added and removed events until disabled.
 */
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.UI
{
    public class EmployeeOverviewTab : MonoBehaviour
    {
        [SerializeField] private Transform contentPanel;

        private UIListPanel employeeListPanel;

        void Awake()
        {
            employeeListPanel = contentPanel.GetComponent<UIListPanel>();
            employeeListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.employeeEntryGO);
            employeeListPanel.setSortMethod(UIListPanelDelegates.SortPeople);
            employeeListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);
        }

        void OnEnable()
        {
            // The list is rebuilt before subscribing, since changes made while disabled were not
            // received.
            updateEmployeeList();
            EventManager.Instance.OnEmployeeAdded += addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved += onEmployeeRemoved;
        }

        void OnDisable()
        {
            // While the game quits, the handlers are left attached rather than unsubscribed.
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }

            EventManager.Instance.OnEmployeeAdded -= addEmployeeEntry;
            EventManager.Instance.OnEmployeeRemoved -= onEmployeeRemoved;
        }

        private void updateEmployeeList()
        {
            employeeListPanel.clear();
            foreach (var employee in GameController.Instance.park.getEmployees())
            {
                addEmployeeEntry(employee);
            }
        }

        private void addEmployeeEntry(Employee employee)
        {
            employeeListPanel.addEntry(employee);
        }

        private void onEmployeeRemoved(Employee employee)
        {
            employeeListPanel.removeEntry(employee);
        }
    }
}
