/*
 * Lets the player pick buildable objects with a rectangle selection and demolish them after
 * confirming. A nested selection tool reports additions and removals back through events. Each
 * added object and the objects belonging to it get a pulsing red material, and a confirmation
 * bubble opens on the first selection. Confirming passes the selected objects to the destruct
 * manager. Dropping the selection, closing the bubble or destroying the tool clears the
 * highlights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

public class BulldozerTool : MenuTool
{
    /// <summary>
    /// Lives as long as this component; the events wired up in Awake route its selection changes
    /// back here.
    /// </summary>
    private ObjectSelectionTool objectSelectionTool = new ObjectSelectionTool();
    private ConfirmationBubble confirmationBubble;

    public Material currentlySelectedSegmentMaterial;
    private Material currentlySelectedSegmentMaterialInstance;
    private float ghostPulse = 0;

    private void Awake()
    {
        this.objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_RECTANGLE);
        GameController.Instance.enableMouseTool(this.objectSelectionTool);
        // Cloned so that Update can pulse the colour without changing the shared material asset.
        this.currentlySelectedSegmentMaterialInstance = UnityEngine.Object.Instantiate(this.currentlySelectedSegmentMaterial);
        // The filter keeps the rectangle from picking up objects that the player may not delete.
        this.objectSelectionTool.objectFilter = this.isDeleteableObject;
        this.objectSelectionTool.OnAddedSelectedObject += onAddedSelectedObject;
        this.objectSelectionTool.OnRemovedSelectedObject += onRemovedSelectedObject;
        this.objectSelectionTool.OnRemoved += onObjectSelectionToolDisabled;
    }

    private void onObjectSelectionToolDisabled()
    {
        Destroy(gameObject);
    }

    private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
    {
        if (!isDeleteableObject(selectedObject))
        {
            return;
        }

        var objectsBelongingToThis = new List<SerializedMonoBehaviour>();
        // Related objects are collected so that a compound object is highlighted as a whole, not
        // just the piece that was hit.
        selectedObject.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        foreach (var o in objectsBelongingToThis)
        {
            o.attachMaterialManagerByObject("BulldozerSelectedObject", currentlySelectedSegmentMaterialInstance);
        }

        // spawn confirmation bubble
        if (this.confirmationBubble == null)
        {
            this.confirmationBubble = ConfirmationBubble.launch(button.transform as RectTransform, this.onConfirmed);
            this.confirmationBubble.closeWhenFocusIsLost = false;
            this.confirmationBubble.OnClosed += this.onClosed;
        }
    }

    private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
    {
        if (selectedObject == null)
        {
            return;
        }

        var objectsBelongingToThis = new List<SerializedMonoBehaviour>();
        selectedObject.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        foreach (var o in objectsBelongingToThis)
        {
            o.destroyMaterialManagerByObject("BulldozerSelectedObject");
        }

        // The bubble closes only when the last selected object is gone; removing one of several
        // keeps it open.
        if (this.objectSelectionTool.getSelectedObjects().Count == 0 && this.confirmationBubble != null)
        {
            this.confirmationBubble.close();
            this.confirmationBubble = null;
        }
    }

    private bool isDeleteableObject(SerializedMonoBehaviour selectedObject)
    {
        // An object qualifies only if it is a BuildableObject that allows player destruction and,
        // unless building outside park bounds is allowed globally, it stands on terrain that
        // belongs to the park.
        return selectedObject is BuildableObject
               && (selectedObject as BuildableObject).canBeDestroyedByPlayer()
               && (Global.CAN_BUILD_OUTSIDE_PARKBOUNDS || GameController.Instance.park.getTerrain(selectedObject.transform.position).BelongsToPark);
    }

    private void onConfirmed()
    {
        // Selected objects are checked again here, because entries may have been destroyed or
        // changed since they were picked. The objects are ordered from the highest y position down
        // before being destroyed.
        DestructManager.Instance.destruct(objectSelectionTool.getSelectedObjects().Where((o) => o != null && this.isDeleteableObject(o)).OrderByDescending((o) => o.transform.position.y).ToArray());
        objectSelectionTool.deselectAll();

        // Clearing the field lets onClosed tell a confirmed close apart from a dismissal.
        this.confirmationBubble = null;
    }


    private void onClosed()
    {
        // only deselect when not closed by choice
        if (this.confirmationBubble != null)
        {
            this.objectSelectionTool.deselectAll();
        }

        this.confirmationBubble = null;
    }

    protected void Update()
    {
        // Unscaled time keeps the pulse running while game time is paused or sped up.
        this.ghostPulse += Time.unscaledDeltaTime * 5f;
        // Sin ranges from -1 to 1, so the factor runs from 0.5 to 0.75 and the red channel from
        // 0.4 to 0.6, about 0.8 cycles per second.
        this.currentlySelectedSegmentMaterialInstance.color = new Color(0.8f, 0f, 0f) * (0.5f + (1f + Mathf.Sin(this.ghostPulse)) * 0.125f);

        if (GameController.Instance.isActiveMouseTool(this.objectSelectionTool))
        {
            // The selection tool is ticked only while it is the active mouse tool.
            this.objectSelectionTool.tick();
        }
    }

    protected override void OnDestroy()
    {
        // Deselecting first removes the highlight materials from every selected object before the
        // tool goes away.
        this.objectSelectionTool.deselectAll();
        GameController.Instance.removeMouseTool(this.objectSelectionTool);

        if (this.confirmationBubble != null)
        {
            this.confirmationBubble.close();
            this.confirmationBubble = null;
        }

        base.OnDestroy();
    }
}
