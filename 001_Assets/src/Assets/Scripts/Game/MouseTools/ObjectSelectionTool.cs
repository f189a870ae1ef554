/*
 * Selects scene objects with the mouse and keeps them in a duplicate-free list, reporting each
 * real addition or removal through events. tick has to be called every frame and routes to one of
 * two modes. Individual mode paints the selection while a button is held. Rectangle mode drags a
 * grid-snapped box whose floor height can be raised or lowered with a key, then box-casts it on
 * release. Left button adds and right button removes in both modes. The box visuals are built
 * lazily when entering rectangle mode, hidden on disable and destroyed on mode change or removal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ObjectSelectionTool : AbstractMouseTool {

    public enum Mode{
        SELECTION_INDIVIDUAL,
        SELECTION_RECTANGLE
    }

    /// <summary>
    /// Returning false excludes an object; a null filter accepts everything.
    /// </summary>
    public delegate bool ObjectFilter(SerializedMonoBehaviour selectedObject);
    public delegate void OnAddedSelectedObjectHandler(SerializedMonoBehaviour selectedObject);
    public delegate void OnRemovedSelectedObjectHandler(SerializedMonoBehaviour selectedObject);


    public ObjectFilter objectFilter;

    /// <summary>
    /// Defaults to SELECTION_INDIVIDUAL, the first enum value, until setMode is called.
    /// </summary>
    private Mode mode;

    private GameObject selectionMarker;
    private GameObject selectionCube;
    private WireCube selectionOutline;
    private BuilderHeightMarker heightMarkerStart;
    private BuilderHeightMarker heightMarkerEnd;

    private List<SerializedMonoBehaviour> selectedObjects = new List<SerializedMonoBehaviour>();

    private Vector3 mouseDownWorldPosition;
    private Vector3 currentMouseWorldPosition;
    private bool mouseDown;

    private bool changeHeight;
    private Vector3 changeHeightStartWorldPosition;
    /// <summary>
    /// Height added to the box start before and during a drag; it survives a release so the next
    /// box starts at the same level.
    /// </summary>
    private Vector3 startPositionOffset;
    /// <summary>
    /// Height added while dragging; zeroed when the drag ends.
    /// </summary>
    private Vector3 endPositionOffset;

    private bool didChangeHeight;
    /// <summary>
    /// Lets a quick tap of the height key, under one second with no height change, reset the start
    /// height to the ground.
    /// </summary>
    private float changeHeightStartTime;


    public event OnAddedSelectedObjectHandler OnAddedSelectedObject;
    public event OnRemovedSelectedObjectHandler OnRemovedSelectedObject;


    public void tick(){
        if(mode == Mode.SELECTION_INDIVIDUAL){
            handleIndividualObjectSelection();
        }else if(mode == Mode.SELECTION_RECTANGLE){
            handleRectangleObjectSelection();
        }
    }

    /// <summary>
    /// While a button is held, every frame adds or removes the object under the cursor, so sweeping
    /// over objects selects them all. Left wins when both buttons are held.
    /// </summary>
    public void handleIndividualObjectSelection(){
        // Release is checked before the UI test so letting go over UI still ends the sweep.
        if(Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)){
            mouseDown = false;
        }

        // A press only counts if the mouse is usable, so a press that starts on UI never selects.
        if(UIUtility.isMouseUsable()){
            if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)){
                mouseDown = true;
            }
        }

        if(!mouseDown){
            return;
        }

        bool leftClick = Input.GetMouseButton(0);
        bool rightClick = Input.GetMouseButton(1);

        if(leftClick || rightClick){
            Utility.ObjectBelowMouseInfo hitInfo = Utility.getObjectBelowMouse();

            if(hitInfo.hitObject != null){
                if(objectFilter == null || objectFilter(hitInfo.hitObject)){
                    if(leftClick){
                        // Root objects are stored so that clicking any part of an object selects
                        // the whole.
                        addSelectedObject(hitInfo.hitObject.getRootObject());
                    }else{
                        removeSelectedObject(hitInfo.hitObject.getRootObject());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each frame updates the box preview, and on button release applies it to the objects inside.
    /// </summary>
    public void handleRectangleObjectSelection(){
        if(UIUtility.isMouseUsable()){
            if(InputManager.getKeyDown("BuildingChangeHeight")){
                changeHeight = true;
                if(!mouseDown){
                    var hitInfo = getHitInfo(Input.mousePosition);

                    if(hitInfo.hitSomething){
                        // Subtracting the current offset measures the new offset from the ground
                        // point, so an existing offset is not added twice.
                        changeHeightStartWorldPosition = hitInfo.hitPosition - startPositionOffset;
                    }

                    didChangeHeight = false;
                    changeHeightStartTime = Time.time;
                }else{
                    // During a drag the height reference is taken on the horizontal plane the box
                    // is currently drawn at.
                    Plane plane = new Plane(Vector3.up, mouseDownWorldPosition + startPositionOffset + endPositionOffset);

                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    float distance;

                    if(plane.Raycast(ray, out distance)){
                        changeHeightStartWorldPosition = ray.GetPoint(distance) - endPositionOffset;
                    }
                }
            }else if(InputManager.getKeyUp("BuildingChangeHeight")){
                changeHeight = false;

                if (!mouseDown && !didChangeHeight && Time.time - changeHeightStartTime < 1.0f) {
                    startPositionOffset.y = 0;
                }
            }

            if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)){
                var hitInfo = getHitInfo(Input.mousePosition);

                // A drag only begins if the press hits something on the raycast layer.
                if(hitInfo.hitSomething){
                    mouseDown = true;
                    mouseDownWorldPosition = hitInfo.hitPosition;
                }
            }
        }

        if(changeHeight){
            // The mouse's vertical screen distance from the reference is divided by how many
            // pixels one world unit up spans there. If one unit spans 40 pixels and the mouse is
            // 90 pixels above, 90 / 40 = 2.25 rounds to an offset of 2.
            float deltaHeight = 1f;
            Vector3 referenceScreenPosition = Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition);

            float screenDeltaHeight = Vector3.Distance(Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition + Vector3.up * deltaHeight), referenceScreenPosition);

            float newHeightOffset = Mathf.RoundToInt((Input.mousePosition.y - referenceScreenPosition.y) / screenDeltaHeight) * deltaHeight;

            if(!mouseDown){
                // Records a real change so releasing the key does not count as a reset tap.
                if(!startPositionOffset.y.Equals(newHeightOffset)){
                    didChangeHeight = true;
                }
                startPositionOffset.y = newHeightOffset;
            }else{
                if(!endPositionOffset.y.Equals(newHeightOffset)){
                    didChangeHeight = true;
                }
                endPositionOffset.y = newHeightOffset;
            }
        }

        if(mouseDown){
            // The cursor is projected onto a level plane at the box's height, so the box stays
            // flat over uneven ground.
            Plane plane = new Plane(Vector3.up, mouseDownWorldPosition + startPositionOffset + endPositionOffset);

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float distance;

            if(plane.Raycast(ray, out distance)){
                currentMouseWorldPosition = ray.GetPoint(distance);
            }
        }else if(!changeHeight){
            var hitInfo = getHitInfo(Input.mousePosition);

            if(hitInfo.hitSomething){
                currentMouseWorldPosition = hitInfo.hitPosition;
            }
        }

        Vector3 startWorldPosition = mouseDownWorldPosition + startPositionOffset;
        Vector3 endWorldPosition = currentMouseWorldPosition;
        // Before a drag the preview is the single cell under the cursor, raised by the start
        // offset.
        if(!mouseDown){
            startWorldPosition = currentMouseWorldPosition + startPositionOffset;
            endWorldPosition = currentMouseWorldPosition + startPositionOffset;
        }

        // x and z are floored with a 0.0001 tolerance so float error near a boundary lands in the
        // intended cell: 2.99995 becomes 3.00005 and floors to 3. Height is rounded instead.
        Vector3 startPositionGrid = new Vector3(
            Mathf.FloorToInt(startWorldPosition.x + 0.0001f),
            Mathf.RoundToInt(startWorldPosition.y),
            Mathf.FloorToInt(startWorldPosition.z + 0.0001f)
        );

        Vector3 currentPositionGrid = new Vector3(
            Mathf.FloorToInt(endWorldPosition.x + 0.0001f),
            Mathf.RoundToInt(endWorldPosition.y),
            Mathf.FloorToInt(endWorldPosition.z + 0.0001f)
        );

        // Min and max make the drag direction irrelevant, and size counts both end cells. From
        // cell (2,0,5) to (4,1,3): min (2,0,3), max (4,1,5), size (3,2,3), center (3.5,1,4.5).
        Vector3 min = Vector3.Min(startPositionGrid, currentPositionGrid);
        Vector3 max = Vector3.Max(startPositionGrid, currentPositionGrid);

        Vector3 size = max - min + Vector3.one;

        Vector3 position = min + (max - min) / 2 + Vector3.one / 2;

        selectionCube.transform.localScale = size;
        selectionOutline.setSize(size);
        selectionMarker.transform.position = position;

        // Each marker sits at the center of its corner cell.
        heightMarkerStart.transform.position = min + new Vector3(0.5f, 0, 0.5f);
        heightMarkerEnd.transform.position = max + new Vector3(0.5f, 0, 0.5f);

        if(!mouseDown){
            return;
        }

        if(Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)){
            mouseDown = false;

            // Visuals shrink back to one cell; the next frame redraws the preview at the cursor.
            selectionCube.transform.localScale = Vector3.one;
            selectionOutline.setSize(Vector3.one);

            // Shrinking x and z by 0.01 and lowering the top by 0.005 keeps objects that only
            // touch the box edge from being caught.
            Bounds cubeBounds = new Bounds(position, size - new Vector3(0.01f, 0, 0.01f));

            Vector3 max2 = cubeBounds.max;
            max2.y -= 0.005f;
            cubeBounds.max = max2;

            foreach(MouseCollider.HitInfo hitInfo in MouseCollisions.Instance.boxcastAll(cubeBounds)){
                // Hits on child colliders are mapped to their owning behaviour; colliders without
                // one are skipped.
                SerializedMonoBehaviour smb = hitInfo.hitObject.GetComponentInParent<SerializedMonoBehaviour>();
                if(smb == null){
                    continue;
                }

                if(objectFilter == null || objectFilter(smb)){
                    // Left release adds; any other release here came from the right button, so it
                    // removes.
                    if(Input.GetMouseButtonUp(0)){
                        addSelectedObject(smb.getRootObject());
                    }else{
                        removeSelectedObject(smb.getRootObject());
                    }
                }
            }

            endPositionOffset = Vector3.zero;
        }
    }

    /// <summary>
    /// Walks every hit on the fixed layer mask and keeps the closest, since RaycastAll returns hits
    /// in no guaranteed order. hitSomething stays false when nothing is hit. Subclasses can
    /// override how the box is anchored.
    /// </summary>
    protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition){
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        var lastHit = new BuilderMousePositionInfo();
        lastHit.hitDistance = float.MaxValue;

        foreach(RaycastHit hit in Physics.RaycastAll(ray, float.PositiveInfinity, 4096)){
            int hitMask = 1 << hit.collider.gameObject.layer;

            if(hit.distance >= lastHit.hitDistance){
                continue;
            }

            lastHit.hitSomething = true;
            lastHit.hitObject = hit.collider.gameObject;
            lastHit.hitPosition = hit.point;
            lastHit.hitDistance = hit.distance;
            lastHit.hitNormal = hit.normal;
            lastHit.hitLayerMask = hitMask;
        }

        return lastHit;
    }

    public void setMode(Mode mode){
        this.mode = mode;
        onChangeMode();
    }

    /// <summary>
    /// Entering rectangle mode reuses existing marker objects at one-cell size or creates them,
    /// parented under one root. Any other mode destroys them.
    /// </summary>
    private void onChangeMode(){
        updateCursor();

        if(mode == Mode.SELECTION_RECTANGLE){
            if(selectionMarker != null){
                selectionMarker.SetActive(true);

                selectionCube.transform.localScale = Vector3.one;
                selectionOutline.setSize(Vector3.one);
            }else{
                selectionMarker = new GameObject("SelectionMarker");

                selectionCube = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.selectionCubeGO);
                selectionCube.transform.parent = selectionMarker.transform;

                selectionOutline = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.selectionOutlineGO);
                selectionOutline.transform.parent = selectionMarker.transform;
            }

            if(heightMarkerStart != null){
                heightMarkerStart.gameObject.SetActive(true);
            }else{
                heightMarkerStart = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
                heightMarkerStart.heightChangeDelta = 1f;
                heightMarkerStart.transform.position = Vector3.zero;
                heightMarkerStart.transform.parent = selectionMarker.transform;
            }

            if(heightMarkerEnd != null){
                heightMarkerEnd.gameObject.SetActive(true);
            }else{
                heightMarkerEnd = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
                heightMarkerEnd.heightChangeDelta = 1f;
                heightMarkerEnd.transform.position = Vector3.zero;
                heightMarkerEnd.transform.parent = selectionMarker.transform;
            }
        }else{
            cleanupModeRectangle();
        }
    }

    /// <summary>
    /// The fields keep their references; Unity's overloaded null check reports destroyed objects as
    /// null, and onChangeMode tests for that before rebuilding.
    /// </summary>
    private void cleanupModeRectangle(){
        if(selectionMarker != null){
            GameObject.Destroy(selectionMarker);
        }

        if(heightMarkerStart != null){
            GameObject.Destroy(heightMarkerStart.gameObject);
        }

        if(heightMarkerEnd != null){
            GameObject.Destroy(heightMarkerEnd.gameObject);
        }
    }

    private void updateCursor(){
        if(mode == Mode.SELECTION_INDIVIDUAL){
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.ADD_OBJECT);
        }else if(mode == Mode.SELECTION_RECTANGLE){
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.RECTANGLE_SELECTION);
        }
    }

    /// <summary>
    /// Already-selected objects are ignored so listeners never see a duplicate addition.
    /// </summary>
    private void addSelectedObject(SerializedMonoBehaviour selectedObject){
        if(selectedObjects.Contains(selectedObject)){
            return;
        }

        selectedObjects.Add(selectedObject);

        if(OnAddedSelectedObject != null){
            OnAddedSelectedObject(selectedObject);
        }
    }

    /// <summary>
    /// Objects not in the list raise no event.
    /// </summary>
    private void removeSelectedObject(SerializedMonoBehaviour selectedObject){
        if(!selectedObjects.Remove(selectedObject)){
            return;
        }

        if(OnRemovedSelectedObject != null){
            OnRemovedSelectedObject(selectedObject);
        }
    }

    /// <summary>
    /// Listeners are told about each object before the list is cleared.
    /// </summary>
    public void deselectAll(){
        if(OnRemovedSelectedObject != null){
            foreach(SerializedMonoBehaviour selectedObject in selectedObjects){
                OnRemovedSelectedObject(selectedObject);
            }
        }

        selectedObjects.Clear();
    }

    /// <summary>
    /// The read-only wrapper is a live view and reflects later changes to the selection.
    /// </summary>
    public IList<SerializedMonoBehaviour> getSelectedObjects(){
        return selectedObjects.AsReadOnly();
    }


    public override void onMouseToolEnable(){
        base.onMouseToolEnable();

        onChangeMode();
        // Clears a press left over from before the tool was disabled, so no drag resumes.
        mouseDown = false;

        Tutorial.Instance.setVisible("ObjectSelection", true);
    }

    public override void onMouseToolDisable(){
        base.onMouseToolDisable();

        ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);

        if(selectionMarker != null){
            selectionMarker.SetActive(false);
        }

        if(heightMarkerStart != null){
            heightMarkerStart.gameObject.SetActive(false);
        }

        if(heightMarkerEnd != null){
            heightMarkerEnd.gameObject.SetActive(false);
        }

        Tutorial.Instance.hideAll();
    }

    /// <summary>
    /// Unlike disable, which only hides the markers, removal clears the selection and destroys
    /// them.
    /// </summary>
    public override void onMouseToolRemove(){
        base.onMouseToolRemove();

        deselectAll();
        cleanupModeRectangle();
    }


    public override bool canEscapeMouseTool(){
        return true;
    }


    public override GameController.GameFeature getDisallowedFeatures(){
        return GameController.GameFeature.Picking | GameController.GameFeature.Delete | GameController.GameFeature.DragDelete;
    }

}
