/*
 * Lets the player pick buildable objects in the park and turn them into a blueprint. One
 * ObjectSelectionTool reports added and removed selections, and two toggles switch it between
 * individual and rectangle mode. Each added object and the objects belonging to it get a pulsing
 * highlight material, and a removal strips that highlight again. The create button is enabled only
 * while something is selected. Creating a blueprint gathers the selection and serializes it to
 * check it fits the available bit budget, then opens a save window that clears the selection once
 * the blueprint is saved.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.UI
{
    public class BlueprintCreationPanel : UnityEngine.EventSystems.UIBehaviour
    {
        public UnityEngine.UI.Button createButton;
        public UnityEngine.UI.Slider remainingSpaceSlider;
        public UnityEngine.Material currentlySelectedSegmentMaterial;
        public UnityEngine.UI.Toggle individualSelectionToggle;
        public UnityEngine.UI.Toggle rectangleSelectionToggle;

        /// <summary>
        /// This is the panel's own copy of the highlight material, so Update can animate its color
        /// without altering the shared asset.
        /// </summary>
        private Material currentlySelectedSegmentMaterialInstance;
        /// <summary>
        /// Phase of the highlight pulse, in radians. It advances with unscaled time, so the pulse
        /// keeps running even when the game's time scale is zero.
        /// </summary>
        private float ghostPulse;

        /// <summary>
        /// The tool lives as long as the panel, so its selection can outlast the panel being
        /// hidden; OnEnable highlights that selection again.
        /// </summary>
        private ObjectSelectionTool objectSelectionTool = new ObjectSelectionTool();

        protected override void Awake()
        {
            base.Awake();
            ObjectPoolExtensions.CreatePool<BlueprintBuilderEntry>(ScriptableSingleton<UIAssetManager>.Instance.blueprintBuilderEntryGO);

            currentlySelectedSegmentMaterialInstance = Instantiate(currentlySelectedSegmentMaterial);

            // The button starts disabled because nothing is selected yet; onSelectionChanged keeps
            // it in step with the selection afterwards.
            createButton.interactable = false;

            // isValidBlueprintObject is handed to the tool as its filter. It is also checked again
            // in onAddedSelectedObject and in collectBlueprintedObjects.
            objectSelectionTool.objectFilter = isValidBlueprintObject;
            objectSelectionTool.OnAddedSelectedObject += onAddedSelectedObject;
            objectSelectionTool.OnRemovedSelectedObject += onRemovedSelectedObject;
            // When the tool raises OnRemoved, both mode toggles are switched off.
            objectSelectionTool.OnRemoved += onObjectSelectionToolDisabled;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Runs the add handler again for objects the tool still holds, so their highlight and
            // the create button's state match the current selection.
            foreach (var selectedObject in objectSelectionTool.getSelectedObjects())
                onAddedSelectedObject(selectedObject);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Nothing is removed while the game is quitting. At any other time, hiding the panel
            // removes its tool from the game controller.
            if (GameController.Instance.isQuittingGame)
                return;

            GameController.Instance.removeMouseTool(objectSelectionTool);
        }

        protected void Update()
        {
            //update ghost material
            ghostPulse += Time.unscaledDeltaTime * 5f;
            // Worked example: sin ranges from -1 to 1, so (1 + sin) * 0.125 spans 0 to 0.25 and
            // the brightness factor swings between 0.5 and 0.75. At 5 radians per second, one full
            // cycle takes about 1.26 seconds.
            currentlySelectedSegmentMaterialInstance.color = Color.white * (0.5f + (1 + Mathf.Sin(ghostPulse)) * 0.125f);

            // The tool is ticked only while it is the active mouse tool, so it does no work once
            // another tool has taken over.
            if (GameController.Instance.isActiveMouseTool(objectSelectionTool))
                objectSelectionTool.tick();
        }

        public void onChangeIndividualSelection(bool enabled)
        {
            changeSelectionTool();
        }

        public void onChangeRectangleSelection(bool enabled)
        {
            changeSelectionTool();
        }

        /// <summary>
        /// Both toggle callbacks ignore their argument and come here to read both toggles.
        /// Individual mode wins if both toggles are on, and with neither on the tool is removed.
        /// </summary>
        private void changeSelectionTool()
        {
            if (individualSelectionToggle.isOn)
            {
                objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_INDIVIDUAL);
                GameController.Instance.enableMouseTool(objectSelectionTool);
            }
            else if (rectangleSelectionToggle.isOn)
            {
                objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_RECTANGLE);
                GameController.Instance.enableMouseTool(objectSelectionTool);
            }
            else
                GameController.Instance.removeMouseTool(objectSelectionTool);
        }

        /// <summary>
        /// Turns both toggles off so that no selection mode looks active once the tool has been
        /// removed.
        /// </summary>
        private void onObjectSelectionToolDisabled()
        {
            individualSelectionToggle.isOn = false;
            rectangleSelectionToggle.isOn = false;
        }

        public void deselectAll()
        {
            objectSelectionTool.deselectAll();
            // onSelectionChanged is called directly so the create button updates right after the
            // selection is cleared.
            onSelectionChanged();
        }
        
        private bool isValidBlueprintObject(SerializedMonoBehaviour selectedObject)
        {
            return selectedObject != null
                   && selectedObject is BuildableObject
                   && (selectedObject as BuildableObject).canBeBlueprinted;
        }

        /// <summary>
        /// The highlight covers every object that retrieveObjectsBelongingToThis pulls in, not only
        /// the selected object. The same key is used later to remove it.
        /// </summary>
        private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
        {
            if (!isValidBlueprintObject(selectedObject))
                return;

            var objects = new List<SerializedMonoBehaviour>();
            selectedObject.retrieveObjectsBelongingToThis(objects);

            foreach (var o in objects)
                Utility.attachMaterialManagerByObject(o, "BlueprintCreatorSelectedObject", currentlySelectedSegmentMaterialInstance);

            onSelectionChanged();
        }

        private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
        {
            // A null object is ignored. Otherwise the highlight is removed from the object and its
            // related objects under the same key it was attached with.
            if (selectedObject == null)
                return;
            
            var objects = new List<SerializedMonoBehaviour>();
            selectedObject.retrieveObjectsBelongingToThis(objects);

            foreach (var o in objects)
                Utility.destroyMaterialManagerByObject(o, "BlueprintCreatorSelectedObject");

            onSelectionChanged();
        }
        
        private void onSelectionChanged()
        {
            // The button is enabled whenever the tool holds at least one object; whether the
            // selection fits in a blueprint is checked only when creating.
            createButton.interactable = objectSelectionTool.getSelectedObjects().Count > 0;
        }

        private void updateRemainingSpace()
        {
            var serializer = new BlueprintSerializer(collectBlueprintedObjects(), "A rather long name to take up some space in the serialized data, just to make sure there's enough space");
            byte[] bytes = serializer.getSerialized();

            long requiredBits = bytes.Length * 8; //* by 8 to get from bytes to bits
            long availableBits = BlueprintSerializer.getAvailableBitsCount();
            remainingSpaceSlider.maxValue = availableBits;
            remainingSpaceSlider.value = availableBits - requiredBits;

            createButton.interactable = requiredBits < availableBits;
        }

        /// <summary>
        /// Expands each valid selected object into the objects belonging to it and merges them
        /// without duplicates, keeping the selection order. Example: if A owns [A, B] and B owns
        /// [B], selecting A then B yields [A, B], with B only once.
        /// </summary>
        private List<SerializedMonoBehaviour> collectBlueprintedObjects()
        {
            var directlySelectedObjects = objectSelectionTool.getSelectedObjects();
            var foundObjects = new List<SerializedMonoBehaviour>();
            // This list is reused for every selected object and cleared before each fill.
            var tmpObjectList = new List<SerializedMonoBehaviour>(); //just a temporary variable

            for (var i = 0; i < directlySelectedObjects.Count; i++)
            {
                if (!isValidBlueprintObject(directlySelectedObjects[i]))
                    continue;

                tmpObjectList.Clear();
                directlySelectedObjects[i].retrieveObjectsBelongingToThis(tmpObjectList);

                for (var k = 0; k < tmpObjectList.Count; k++)
                {
                    if (!foundObjects.Contains(tmpObjectList[k]))
                        foundObjects.Add(tmpObjectList[k]);
                }
            }

            return foundObjects;
        }

        public void createBlueprint()
        {
            var foundObjects = collectBlueprintedObjects();

            var serializer = new BlueprintSerializer(foundObjects, "A rather long name to take up some space in the serialized data, just to make sure there's enough space");
            byte[] bytes = serializer.getSerialized();

            // Example: a serialized blob of 1,000 bytes needs 8,000 bits.
            long requiredBits = bytes.Length * 8; //* by 8 to get from bytes to bits
            long availableBits = BlueprintSerializer.getAvailableBitsCount();

            // Filling the budget exactly is accepted. Going over it shows an error window and
            // leaves the selection as it was.
            if (requiredBits > availableBits)
            {
                Debug.LogError("Not enough space available in blueprint! Required: " + requiredBits + ", available: " + availableBits);
                // The counts shown to the player are in bits, presented as data blocks.
                ErrorWindow.launch(I18N.GetString("There's not enough space available in a blueprint for all the objects you selected. Please deselect some objects.\n(There are {0} data blocks available, but you're trying to use {1}.)", TextUtility.formatNumber(availableBits), TextUtility.formatNumber(requiredBits)));
                return;
            }

            var saveBlueprintWindow = UIWindowsController
                .Instance
                .spawnWindowFromPrefab<SaveBlueprintWindow>(ScriptableSingleton<UIAssetManager>.Instance.saveBlueprintWindowGO);
            // The save window receives the list that was just collected, so it serializes the same
            // objects that were size-checked here.
            saveBlueprintWindow.serializedObjects = foundObjects;
            // After the window reports a save, the selection is cleared and the create button is
            // disabled again.
            saveBlueprintWindow.OnSaved += deselectAll;
        }
    }
}
