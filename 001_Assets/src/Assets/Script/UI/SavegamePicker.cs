/*
 * Lists the files of a chosen SavegameManager as toggle entries in one ToggleGroup, with details
 * of the selected file in an info panel. setSavegameManager and changeSortOrder both rebuild the
 * list. A rebuild refreshes the manager's cache, sorts by date (newest first) or by path according
 * to Settings, and switches on the first entry. Selecting an entry fills the info panel and raises
 * OnSelectionChanged, and double-clicking raises OnDoubleClicked with that entry. The sort choice
 * is written to Settings, so every picker reading Settings shares it.
 */
using System;
using Parkitect.UI;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SavegamePicker : MonoBehaviour
    {
        private SavegameManager savegameManager;
        private List<SavegameEntry> savegameEntries = new List<SavegameEntry>();

        [SerializeField] private RectTransform contentPanel;

        [SerializeField] private RectTransform infoPanel;

        [SerializeField] private ToggleGroup toggleGroup;

        [SerializeField] private Text selectedSavegameParkNameText;
        [SerializeField] private Text selectedSavegameInfoText;
        [SerializeField] private RawImage selectedSavegameIcon;
        [SerializeField] private Text selectedSavegameFileDateText;
        [SerializeField] private Text selectedSavegameFilePathText;
        [SerializeField] private RectTransform selectedSavegameUsedModsPanel;
        [SerializeField] private Text selectedSavegameModListText;

        [SerializeField] private Dropdown sortOrderDropdown;

        public delegate void OnDoubleClickedHandler(SavegameEntry savegameEntry);

        public delegate void OnSelectionChangedHandler(SavegameEntry selectedSavegameEntry);

        public event OnSelectionChangedHandler OnSelectionChanged;

        public event OnDoubleClickedHandler OnDoubleClicked;

        private void Awake()
        {
            // Option order must match changeSortOrder: index 0 is date, 1 is file name.
            sortOrderDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Date")));
            sortOrderDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("File Name")));
            sortOrderDropdown.RefreshShownValue();

            if (Settings.Instance.savegameSortOrder == Settings.SavegameSortOrder.FILE_NAME)
            {
                // Date is the default index 0, so only the file-name setting needs to move the
                // dropdown.
                sortOrderDropdown.value = 1;
            }
        }

        public void setSavegameManager(SavegameManager manager)
        {
            savegameManager = manager;
            loadSavegameList();
        }

        private void loadSavegameList()
        {
            // There is nothing to list until setSavegameManager has been called.
            if (savegameManager == null)
            {
                return;
            }

            savegameManager.updateCache();

            // The selected path is captured before the entries are destroyed, so the matching new
            // entry can be switched on below.
            var selectedSavegameEntry = getSelectedSavegameEntry();
            string selectedSavegameEntryPath = null;
            if (selectedSavegameEntry != null)
            {
                selectedSavegameEntryPath = selectedSavegameEntry.savegameFile.path;
            }

            savegameEntries.Clear();
            foreach (Transform child in contentPanel)
            {
                Destroy(child.gameObject);
            }

            var savefiles = savegameManager.getFiles();

            if (Settings.Instance.savegameSortOrder == Settings.SavegameSortOrder.DATE)
            {
                // Sorted by newest write time first. File-name order compares full paths, so the
                // directory part counts too.
                savefiles = savefiles.OrderByDescending(file => file.writeTime).ToArray();
            }
            else if (Settings.Instance.savegameSortOrder == Settings.SavegameSortOrder.FILE_NAME)
            {
                savefiles = savefiles.OrderBy(file => file.path).ToArray();
            }

            var i = 0;
            foreach (var savefile in savefiles)
            {
                var savegameEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.savegameEntryGO);
                savegameEntry.Initialize(savefile);
                savegameEntries.Add(savegameEntry);

                savegameEntry.transform.SetParent(contentPanel, false);

                savegameEntry.toggle.group = toggleGroup;

                //set as default selected
                if (selectedSavegameEntryPath == savefile.path)
                {
                    // Joining the ToggleGroup first lets this toggle switch the others off.
                    savegameEntry.toggle.isOn = true;
                }

                savegameEntry.toggle.onValueChanged.AddListener(delegate(bool selected)
                {
                    // Toggles reporting false on deselection are ignored, so one change raises one
                    // selection event.
                    if (!selected)
                    {
                        return;
                    }

                    onSelectedSavegameEntry();
                });

                // Captures this iteration's entry, so the event reports the entry that was
                // clicked.
                savegameEntry.OnDoubleClicked += () =>
                {
                    if (OnDoubleClicked != null)
                    {
                        OnDoubleClicked(savegameEntry);
                    }
                };

                ++i;
            }


            // The first entry in sort order is switched on and the info panel filled. With no
            // files the panel is hidden instead.
            Toggle firstToggle = savegameEntries.Count > 0 ? savegameEntries[0].toggle : null;
            if (firstToggle != null)
            {
                firstToggle.isOn = true;
                onSelectedSavegameEntry();
            }
            else
            {
                infoPanel.gameObject.SetActive(false);
            }
        }

        private void onSelectedSavegameEntry()
        {
            // Expects a toggle to be on; both callers reach here only after turning one on.
            var entry = getSelectedSavegameEntry();

            if (OnSelectionChanged != null)
            {
                OnSelectionChanged(entry);
            }

            selectedSavegameParkNameText.text = entry.savegameFile.savegameHeader.name;
            selectedSavegameFilePathText.text = entry.savegameFile.path;
            // The header date is read as DateTime ticks and shown in the current culture's default
            // format.
            selectedSavegameFileDateText.text = new DateTime(entry.savegameFile.savegameHeader.date).ToString();

            var previewImage = entry.savegameFile.getPreviewImage();
            if (previewImage != null)
            {
                selectedSavegameIcon.texture = previewImage;
            }
            else
            {
                // Falls back to a shared placeholder texture when the file has no preview.
                selectedSavegameIcon.texture = ScriptableSingleton<UIAssetManager>.Instance.noImageTexture;
            }

            if (!entry.savegameFile.savegameHeader.containsMods())
            {
                selectedSavegameUsedModsPanel.gameObject.SetActive(false);
            }
            else
            {
                selectedSavegameUsedModsPanel.gameObject.SetActive(true);
                var stringBuilder = new StringBuilder();
                foreach (var entry2 in entry.savegameFile.savegameHeader.getContainedMods())
                {
                    stringBuilder.AppendLine(entry2.name);
                }

                selectedSavegameModListText.text = stringBuilder.ToString();
            }

            // Builds four lines: park date, money, guest count and rating. The rating is scaled by
            // 100 with two decimals requested, so 0.845 is passed as 84.5.
            selectedSavegameInfoText.text = TextUtility.formatDate(entry.savegameFile.savegameHeader.parkDate) +
                                            '\n' +
                                            TextUtility.formatMoney(entry.savegameFile.savegameHeader.money) +
                                            '\n' +
                                            TextUtility.formatNumber(entry.savegameFile.savegameHeader.guestCount) +
                                            " guests" +
                                            '\n' +
                                            I18N.GetString("Park rating: {0}%",
                                                TextUtility.formatNumber(entry.savegameFile.savegameHeader.parkRating *
                                                                         100, 2));
        }

        public void setSelectedSavegameEntry(string filePath)
        {
            if (filePath == null)
            {
                return;
            }

            foreach (var entry in savegameEntries)
            {
                // Both paths are made absolute and compared ignoring case, so relative paths and
                // different casing still match. Only the first match is switched on.
                if (string.Equals(System.IO.Path.GetFullPath(entry.savegameFile.path),
                    System.IO.Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase))
                {
                    entry.toggle.isOn = true;
                    break;
                }
            }
        }

        public SavegameEntry getSelectedSavegameEntry()
        {
            // GetActive gives no toggle when none is on, so the empty case is answered first.
            if (!toggleGroup.AnyTogglesOn())
            {
                return null;
            }

            var activeToggle = toggleGroup.GetActive();
            return activeToggle.GetComponent<SavegameEntry>();
        }

        public void changeSortOrder(int index)
        {
            // Indices other than 0 and 1 keep the stored order but still rebuild the list.
            if (index == 0)
            {
                Settings.Instance.savegameSortOrder = Settings.SavegameSortOrder.DATE;
            }
            else if (index == 1)
            {
                Settings.Instance.savegameSortOrder = Settings.SavegameSortOrder.FILE_NAME;
            }

            loadSavegameList();
        }
    }
}
