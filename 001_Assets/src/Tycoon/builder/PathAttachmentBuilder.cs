/*
 * Snaps path attachments onto the attachment points of the path block under the cursor. Normally
 * the nearest point within one unit is chosen and one attachment is built there. While the
 * `BuildingChangeHeight` input is held, multi-build is on. The ghost then becomes an empty parent
 * with one preview per attachment point of the path, and a click builds one attachment on every
 * such point. `makeValidBuildPosition` writes the shared state that `canBuildAt`,
 * `getAutoRotation` and `build` read: `pathBeneathMouse`, `pathAttachmentPoint` and
 * `snappedToAttachmentPoint`.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathAttachmentBuilder : Builder
{
    /// <summary>
    /// Empty override, so dragging adds no behaviour of its own here.
    /// </summary>
    protected override void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
    {
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.onlyBuildOne = false;
        this.clickDragThreshold = 0f;
        this.acceleration = 0.6f;
        this.drag = 0.1f;
    }

    protected override void instantiateBuildableObjectPreview()
    {
        // Falls back to the base single-object preview unless multi-build is on and a path has
        // been found under the cursor.
        if (!this.multiBuild || this.pathBeneathMouse == null)
        {
            base.instantiateBuildableObjectPreview();
            return;
        }
        // Records the path this ghost was built for. `onGhostTargetPositionChanged` compares
        // against it to decide when to rebuild.
        this.pathBeneathMouseUsedByGhost = this.pathBeneathMouse;
        // The previous ghost's position is carried over, so the new parent does not start at the
        // world origin.
        Vector3 localPosition = Vector3.zero;
        if (this.ghost != null)
        {
            localPosition = this.ghost.transform.position;
        }
        this.ghost = new GameObject("GhostB");
        this.ghost.transform.position = localPosition;
        // The parent always faces world forward. Each child then gets its own facing from its
        // attachment side.
        this.forward = Vector3.forward;
        this.ghost.transform.forward = this.forward;
        this.ghostForwardRotation = Quaternion.LookRotation(this.forward);
        List<Path.PathAttachmentPoint> attachmentPoints = this.pathBeneathMouse.getAttachmentPoints(this.pathAttachment);
        foreach (Path.PathAttachmentPoint pathAttachmentPoint in attachmentPoints)
        {
            BuildableObject buildableObject = Instantiate<BuildableObject>(this.builtObjectGO);
            buildableObject.transform.parent = this.ghost.transform;
            // The child faces the attachment forward for its side, multiplied by the attachment's
            // facing-direction value. `build` uses the same formula, so the preview matches the
            // result.
            buildableObject.transform.forward = this.pathBeneathMouse.getAttachmentForward(pathAttachmentPoint.side) * (float)this.pathAttachment.getFacingDirection();
            buildableObject.transform.localPosition = this.pathBeneathMouse.getAttachmentLocalPosition(pathAttachmentPoint.side);
            // Preview children are marked not to be serialized and as previews, and they are added
            // to `actualBuiltObjects`.
            buildableObject.gameObject.layer = 0;
            buildableObject.dontSerialize = true;
            buildableObject.isPreview = true;
            buildableObject.Initialize();
            this.actualBuiltObjects.Add(buildableObject);
        }
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        // Cached from the ghost instance. `getAttachmentPoints` and the facing-direction calls
        // depend on it.
        this.pathAttachment = buildableObjectInstance as PathAttachment;
    }

    protected override bool canChangeHeight()
    {
        return false;
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }

    protected override void Update()
    {
        // Pressing or releasing the input rebuilds the ghost at once, so the preview switches
        // between single and multi mode immediately.
        if (InputManager.getKeyDown("BuildingChangeHeight"))
        {
            this.multiBuild = true;
            this.instantiateGhost();
        }
        else if (InputManager.getKeyUp("BuildingChangeHeight"))
        {
            this.multiBuild = false;
            this.instantiateGhost();
        }
        if (this.pathAttachmentPoint.path != null)
        {
            // Draws a debug line from the snapped path's center one attachment-forward vector
            // outward.
            Debug.DrawLine(this.pathAttachmentPoint.path.centerPosition, this.pathAttachmentPoint.path.centerPosition + this.pathAttachmentPoint.path.getAttachmentForward(this.pathAttachmentPoint.side));
        }
        base.Update();
    }

    protected override void onGhostTargetPositionChanged()
    {
        base.onGhostTargetPositionChanged();
        // In multi mode the ghost is rebuilt only when the cursor has moved onto a different path
        // than the one the preview was made for.
        if (this.multiBuild && this.pathBeneathMouseUsedByGhost != this.pathBeneathMouse)
        {
            this.instantiateGhost();
        }
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        return 0.005f;
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        // Single mode does not use the position argument. The instance is only given a facing and
        // attached to the path of the last snapped point. `canBuildAt` rejects the click when
        // nothing is snapped.
        if (!this.multiBuild || this.pathBeneathMouse == null)
        {
            PathAttachment pathAttachmentInstance = Instantiate<BuildableObject>(this.builtObjectGO) as PathAttachment;
            pathAttachmentInstance.transform.forward = this.pathAttachmentPoint.path.getAttachmentForward(this.pathAttachmentPoint.side) * (float)pathAttachmentInstance.getFacingDirection();
            pathAttachmentInstance.attachToPath(this.pathAttachmentPoint.path);
            pathAttachmentInstance.Initialize();
            yield return pathAttachmentInstance;
        }
        else
        {
            // Multi mode yields one attachment per attachment point of `pathBeneathMouse`, all
            // attached to that same path.
            List<Path.PathAttachmentPoint> attachmentPoints = this.pathBeneathMouse.getAttachmentPoints(this.pathAttachment);
            foreach (Path.PathAttachmentPoint attachmentPoint in attachmentPoints)
            {
                PathAttachment pathAttachmentInstance = Instantiate<BuildableObject>(this.builtObjectGO) as PathAttachment;
                pathAttachmentInstance.transform.forward = this.pathBeneathMouse.getAttachmentForward(attachmentPoint.side) * (float)pathAttachmentInstance.getFacingDirection();
                pathAttachmentInstance.attachToPath(this.pathBeneathMouse);
                pathAttachmentInstance.Initialize();
                yield return pathAttachmentInstance;
            }
        }
        yield break;
    }

    protected override void instantiateBuildIndicator()
    {
        // Only a `PathTextSign` gets a build indicator. Every other attachment gets none, and the
        // no-build indicator is always empty.
        if (this.builtObjectGO is PathTextSign)
        {
            this.buildIndicator = Instantiate<GameObject>(this.buildIndicatorGO);
            this.buildIndicator.transform.parent = base.transform;
        }
    }

    protected override void instantiateNoBuildIndicator()
    {
    }

    protected override BuildableObject.CanBuild canBuildAt()
    {
        // The base check is not called. Being snapped to an attachment point is the only
        // requirement.
        BuildableObject.CanBuild result = default(BuildableObject.CanBuild);
        result.result = true;
        if (!this.snappedToAttachmentPoint)
        {
            result.result = false;
            result.message = I18N.GetString("This has to be placed on a path.");
            return result;
        }
        return result;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        // Takes the block at the cursor. If it is a `Path` whose center is a valid build position,
        // the method picks the attachment point nearest to the raw position. Only a candidate
        // closer than the starting 100 can be taken. `pathBeneathMouse` is updated only in this
        // case, so elsewhere it keeps its last path.
        Block block = this.gameController.park.blockData.getBlock(position);
        float closestDistance = 100f;
        Path.PathAttachmentPoint pathAttachmentPoint = default(Path.PathAttachmentPoint);
        if (block != null && block is Path)
        {
            Path path = (Path)block;
            if (this.gameController.park.isValidBuildPosition(path.centerPosition))
            {
                List<Path.PathAttachmentPoint> attachmentPoints = path.getAttachmentPoints(this.pathAttachment);
                foreach (Path.PathAttachmentPoint candidatePoint in attachmentPoints)
                {
                    float distance = (position - candidatePoint.path.getAttachmentWorldPosition(candidatePoint.side)).magnitude;
                    if (distance < closestDistance)
                    {
                        pathAttachmentPoint = candidatePoint;
                        closestDistance = distance;
                    }
                }
                this.pathBeneathMouse = path;
            }
        }
        // Snapping needs a distance below 1. A point 0.4 away snaps and returns that point, or the
        // path center in multi mode. At 1.2 away the raw position is returned and the snap flag is
        // cleared.
        if (closestDistance < 1f)
        {
            this.pathAttachmentPoint = pathAttachmentPoint;
            this.snappedToAttachmentPoint = true;
            if (this.multiBuild)
            {
                // In multi mode the ghost parent sits at the path center. Its children were placed
                // at local attachment positions relative to it.
                return this.pathAttachmentPoint.path.centerPosition;
            }
            return this.pathAttachmentPoint.path.getAttachmentWorldPosition(this.pathAttachmentPoint.side);
        }
        else
        {
            this.snappedToAttachmentPoint = false;
            return position;
        }
    }

    protected override Vector3 getAutoRotation()
    {
        if (this.multiBuild)
        {
            // Keeps the multi-build parent facing world forward, matching how its children were
            // oriented.
            this.ghost.transform.forward = Vector3.forward;
            return Vector3.forward;
        }
        if (this.snappedToAttachmentPoint)
        {
            // When snapped, the single attachment faces the snapped side's attachment forward,
            // scaled by its facing direction. Without a snap a zero vector is returned.
            return this.pathAttachmentPoint.path.getAttachmentForward(this.pathAttachmentPoint.side) * (float)this.pathAttachment.getFacingDirection();
        }
        return Vector3.zero;
    }

    protected override void startAnimateSpawn(BuildableObject builtObject)
    {
        base.startAnimateSpawn(builtObject);
        // The wiggle animator is added only once the built object raises `OnStarted`, not at
        // spawn.
        builtObject.OnStarted += delegate ()
        {
            builtObject.gameObject.AddComponent<ForwardWiggleAnimator>();
        };
    }

    private const float snapToDistance = 1f;

    /// <summary>
    /// The last snapped point. It is written only by `makeValidBuildPosition` and keeps its old
    /// value while not snapped.
    /// </summary>
    private Path.PathAttachmentPoint pathAttachmentPoint;

    private bool snappedToAttachmentPoint;

    private bool multiBuild;

    private Path pathBeneathMouse;

    /// <summary>
    /// The path the current multi-build ghost was made for.
    /// </summary>
    private Path pathBeneathMouseUsedByGhost;

    private PathAttachment pathAttachment;

    public GameObject buildIndicatorGO;
}
