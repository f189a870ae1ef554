/*
 * One UI row linking a station of an attraction to a station elsewhere so they are synchronized.
 * setAttractionAndStations fills the dropdown of the attraction's own stations and labels the
 * button for the other station. Changing either side moves the link by removing it from the
 * current attraction station before adding it to the new pairing. The other station is picked with
 * a StationPickerTool, which this row creates on demand, ticks in Update while active, and removes
 * when the row is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SynchronizedStationEntry : MonoBehaviour
    {
        [SerializeField]
        private Dropdown attractionStationSelectDropdown;

        [SerializeField]
        private Button otherStationSelectButton;

        private Attraction attraction;

        private StationController attractionStation;
        private StationController otherStation;

        private StationPickerTool stationPickerTool;

        public void setAttractionAndStations(Attraction attraction, StationController attractionStation = null, StationController otherStation = null)
        {
            if (attractionStation == null)
            {
                // Without an explicit station, the attraction's first station is used.
                attractionStation = attraction.getStationControllers()[0];
            }

            this.attraction = attraction;
            this.attractionStation = attractionStation;
            this.otherStation = otherStation;

            updateOtherStationSelectButtonLabel();

            // build list of attraction station.
            attractionStationSelectDropdown.ClearOptions();
            // Options are added in getStationControllers order, so a dropdown index is also the
            // list index used by onChangeAttractionStation; the selection stays 0 if the station
            // isn't found.
            int selectedOptionIndex = 0;
            int i = 0;
            foreach (StationController otherAttractionStation in attraction.getStationControllers())
            {
                attractionStationSelectDropdown.options.Add(new Dropdown.OptionData(otherAttractionStation.getName()));

                if (otherAttractionStation == attractionStation)
                {
                    selectedOptionIndex = i;
                }

                ++i;
            }
            attractionStationSelectDropdown.RefreshShownValue();
            // Set after the options are refreshed; an index that matches the current station makes
            // onChangeAttractionStation return early.
            attractionStationSelectDropdown.value = selectedOptionIndex;
        }

        private void Update()
        {
            // The picker only advances while it is the game's active mouse tool.
            if (GameController.Instance.isActiveMouseTool(stationPickerTool))
            {
                stationPickerTool.tick();
            }
        }

        public void onChangeAttractionStation(int stationIndex)
        {
            StationController newStation = attraction.getStationControllers()[stationIndex];

            if (newStation == attractionStation)
            {
                return;
            }

            // Removing before adding leaves the link on only one of this attraction's stations.
            attractionStation.removeSynchronizedStation(otherStation);
            attractionStation = newStation;
            attractionStation.addSynchronizedStation(otherStation);
        }

        /// <summary>
        /// Subscribed to the picker's OnStationPicked event in onStartSelectingOtherStation.
        /// </summary>
        public void onOtherStationSelected(StationController newOtherStation)
        {
            if (newOtherStation == otherStation)
            { 
                return;
            }

            attractionStation.removeSynchronizedStation(otherStation);
            otherStation = newOtherStation;
            attractionStation.addSynchronizedStation(newOtherStation);

            updateOtherStationSelectButtonLabel();
        }

        private void updateOtherStationSelectButtonLabel()
        {
            if (otherStation != null)
            {
                string label = otherStation.getAttraction().getCustomizedName();
                
                // The station name is appended after a comma only when the other attraction has
                // more than one station; otherwise the attraction's name alone identifies it.
                if (otherStation.getAttraction().getStationControllersCount() > 1)
                {
                    label += ", " + otherStation.getName();
                }

                otherStationSelectButton.GetComponentInChildren<Text>().text = label;
            }
            else
            {
                // Localized placeholder shown until another station is chosen.
                otherStationSelectButton.GetComponentInChildren<Text>().text = I18N.GetString("Select station");
            }
        }

        public void onDelete()
        {
            // The link is undone before the row goes away, so deleting the row also ends the
            // synchronization.
            attractionStation.removeSynchronizedStation(otherStation);

            Destroy(gameObject);
        }

        public void onStartSelectingOtherStation()
        {
            // The tool is created and subscribed once, then reused on later clicks.
            if (stationPickerTool == null)
            {
                stationPickerTool = new StationPickerTool();
                stationPickerTool.OnStationPicked += onOtherStationSelected;
            }

            // Each button press toggles the picker: it turns on if inactive and off if already
            // active.
            if (!GameController.Instance.isActiveMouseTool(stationPickerTool))
            {
                GameController.Instance.enableMouseTool(stationPickerTool);
            }
            else
            {
                GameController.Instance.removeMouseTool(stationPickerTool);
            }
        }

        private void OnDestroy()
        {
            // Keeps the picker from staying active with its callback pointing at a destroyed row.
            GameController.Instance.removeMouseTool(stationPickerTool);
        }
    }
}
