/*
 * Fills a list with one BlueprintEntry per blueprint file, optionally filtered by a reference name
 * and sorted by path. All entries share one ToggleGroup, so only one can be selected at a time.
 * Selecting an entry raises OnSelectionChanged and shows the blueprint file's image in the
 * preview; double-clicking an entry forwards it through OnDoubleClicked. The load and save windows
 * subscribe to these events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class BlueprintPicker : UnityEngine.MonoBehaviour
    {
        public delegate void OnSelectionChangedHandler(BlueprintEntry selectedBlueprintEntry);
        public event OnSelectionChangedHandler OnSelectionChanged;
        public delegate void OnDoubleClickedHandler(BlueprintEntry blueprintEntry);
        public event OnDoubleClickedHandler OnDoubleClicked;
        
        [SerializeField]
        private RectTransform contentPanel;
        [SerializeField]
        private ToggleGroup toggleGroup;
        [SerializeField]
        private RawImage blueprintIcon;

        /// <summary>
        /// Holds every entry made by loadFilteredBy; setSelectedSavegameEntry searches it by path.
        /// </summary>
        private List<BlueprintEntry> blueprintEntries = new List<BlueprintEntry>();

        public void loadFilteredBy(string referenceName)
        {
            int count = 0;
            IList<BlueprintFile> blueprints;
            // A null or empty name lists every blueprint; any other name narrows the set through
            // getBlueprintsFor.
            if (string.IsNullOrEmpty(referenceName))
                blueprints = BlueprintManager.Instance.getAllBlueprints();
            else
                blueprints = BlueprintManager.Instance.getBlueprintsFor(referenceName);

            // Sorting uses the default string comparison on paths, so the same set of files always
            // comes out in the same order.
            var sortedBlueprints = blueprints.OrderBy(file => file.path);

            foreach (var f in sortedBlueprints)
            {
                var obj = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.blueprintEntryGO);
                obj.Initialize(f.path, f.blueprintHeader);
                blueprintEntries.Add(obj);
                obj.transform.SetParent(contentPanel, false);
                // Because all entries share the group, turning one toggle on turns the others off.
                obj.toggle.group = toggleGroup;

                // The first entry is switched on before its listener is attached, so this raises
                // no selection event; the selection is announced once after the loop.
                if (count == 0)
                    obj.toggle.isOn = true;
                // Only the switch to on counts as a selection; a toggle being turned off by the
                // group is ignored.
                obj.toggle.onValueChanged.AddListener(selected =>
                {
                    if (selected)
                        onSelectedBlueprintEntry();
                });
                // obj is declared inside the loop, so each handler forwards its own entry.
                obj.OnDoubleClicked += () =>
                {
                    if (OnDoubleClicked != null)
                        OnDoubleClicked(obj);
                };
                count++;
            }

            //There was a bug where no toggle was selected after opening the window a second time.
            var toggle = contentPanel.GetComponentInChildren<Toggle>();
            // With no blueprints there is no toggle, so the preview stays as it was and no
            // selection event is raised.
            if (toggle != null)
            {
                toggle.isOn = true;
                onSelectedBlueprintEntry();
            }
        }

        private void onSelectedBlueprintEntry()
        {
            var blueprintEntry = getSelectedBlueprintEntry();

            if (OnSelectionChanged != null)
                OnSelectionChanged(blueprintEntry);

            // The blueprint file itself is decoded as PNG data for the preview. A missing file
            // falls back to noImageTexture.
            var blueprintImage = loadPNG(blueprintEntry.filePath);
            if (blueprintImage != null)
                blueprintIcon.texture = blueprintImage;
            else
                blueprintIcon.texture = ScriptableSingleton<UIAssetManager>.Instance.noImageTexture;
        }

        /// <summary>
        /// Paths are compared after GetFullPath and without case, so relative and absolute forms of
        /// the same file match. Turning the toggle on fires its listener, which updates the
        /// selection and the preview. A null path, or no match, leaves the selection unchanged.
        /// </summary>
        public void setSelectedSavegameEntry(string filePath)
        {
            if (filePath == null)
                return;

            foreach (var entry in blueprintEntries)
            {
                if (string.Equals(System.IO.Path.GetFullPath(entry.filePath), System.IO.Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase))
                {
                    entry.toggle.isOn = true;
                    break;
                }
            }
        }

        public BlueprintEntry getSelectedBlueprintEntry()
        {
            // Returns null when no toggle is on, for example when the list is empty.
            if (!toggleGroup.AnyTogglesOn())
                return null;

            var blueprintEntry = toggleGroup.GetActive().GetComponent<BlueprintEntry>();
            return blueprintEntry;
        }

        private Texture2D loadPNG(string filePath)
        {
            Texture2D tex = null;
            if (File.Exists(filePath))
            {
                var fileData = File.ReadAllBytes(filePath);
                tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                // LoadImage resizes the texture to the decoded image, so the 2x2 size given here
                // does not limit the result.
                tex.LoadImage(fileData);
            }

            return tex;
        }
    }
}
