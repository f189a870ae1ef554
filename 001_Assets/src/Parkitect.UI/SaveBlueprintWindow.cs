/*
 * Save dialog for a blueprint. It reuses the picker to show existing blueprints, takes a file name
 * and a manufacturer, and writes the objects in serializedObjects to blueprintsPath plus the name
 * plus ".png". Picking an existing entry copies its name into the field; double-clicking an entry
 * also saves straight away. Replacing an existing file needs confirmation. A successful save
 * refreshes the blueprint cache, notifies OnSaved subscribers, closes the window and posts a
 * notification.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
    using Path = System.IO.Path;
    public class SaveBlueprintWindow : BlueprintWindow
    {
        public delegate void OnSavedHandler();
        
        [SerializeField]
        private InputField filenameInput;
        [SerializeField]
        private Text fileExtensionText;
        [SerializeField]
        private InputField manufacturerInput;
        [SerializeField]
        private Button saveButton;
        [NonSerialized]
        public string defaultName;

        [NonSerialized]
        public List<SerializedMonoBehaviour> serializedObjects;

        private const string fileExtension = ".png";

        public event OnSavedHandler OnSaved;

        protected override void Start()
        {
            base.Start();

            fileExtensionText.text = fileExtension;
            blueprintPicker.OnSelectionChanged += onSelectedBlueprintEntry;

            if (defaultName != null)
                filenameInput.text = defaultName;

            if (Settings.Instance.blueprintManufacturerName != null)
                manufacturerInput.text = Settings.Instance.blueprintManufacturerName;

            // A double-click first copies the entry's name into the field, so the save that
            // follows targets that entry's file.
            blueprintPicker.OnDoubleClicked += blueprintEntry =>
            {
                onSelectedBlueprintEntry(blueprintEntry);
                onSave();
            };
        }

        private void onSelectedBlueprintEntry(BlueprintEntry blueprintEntry)
        {
            // Example: ".../Coaster.png" becomes "Coaster".
            filenameInput.text = Path.GetFileNameWithoutExtension(blueprintEntry.filePath);
        }

        public void onSave()
        {
            string filePath = getFilePath();
            if (filePath.Length <= 0)
                return;

            // When the file already exists, doSave runs only from the confirmation callback.
            if (File.Exists(filePath))
                ConfirmationWindow.launch(I18N.GetString("The file {0} already exists. Are you sure that you want to replace it?", filePath), () => doSave());
            else
                doSave();
        }

        public void onFileNameChanged()
        {
            saveButton.interactable = !string.IsNullOrEmpty(filenameInput.text);
        }

        private void doSave()
        {
            // The manufacturer name is stored in the settings before writing, so it is kept even
            // if the write fails.
            Settings.Instance.blueprintManufacturerName = manufacturerInput.text;
            
            var filePath = getFilePath();
            // The text typed as the file name is also used as the blueprint's name.
            var serializer = new BlueprintSerializer(serializedObjects, filenameInput.text);

            try
            {
                serializer.save(filePath);

                // The cache is refreshed after writing so that blueprint lists can include the new
                // file.
                BlueprintManager.Instance.updateCache();

                if (OnSaved != null)
                    OnSaved();
                
                windowFrame.close();

                NotificationBar.Instance.addNotification(new Notification(I18N.GetString("Blueprint saved"), I18N.GetString("Saved as {0}", Path.GetFileName(filePath)), Notification.Type.SAVE));
            }
            catch (UnauthorizedAccessException)
            {
                // A permission error names the path. Any other IOException shows its own message.
                // In both cases the window stays open.
                ErrorWindow.launch(I18N.GetString("You do not have sufficient permissions to write to \"{0}\".", filePath), I18N.GetString("Whoops!"));
            }
            catch (IOException ioException)
            {
                ErrorWindow.launch(ioException.Message, I18N.GetString("Whoops!"));
            }
        }

        private string getFilePath()
        {
            // blueprintsPath is joined to the name without adding a separator. Example: the name
            // "Coaster" gives blueprintsPath + "Coaster.png".
            return GameController.blueprintsPath + filenameInput.text + fileExtension;
        }
    }
}
