/*
 * Runs an interactive placement tool: a preview "ghost" follows the mouse each frame, is checked
 * for buildability, tinted and priced, and on mouse release the real objects are built, charged
 * and animated into place. Initialize creates the ghost and its helpers: price tag, preview
 * instance of builtObjectGO, optional blueprint renderer and height marker. Update then runs a
 * fixed sequence: height and rotation input, a new target position, smoothed visual motion, a
 * cached validity check, indicator refresh, and mouse down/up handling. ghostPos and forward hold
 * the logical pose; the ghost transform is set to that pose for the checks and build, then
 * restored to its animated pose. Subclasses supply the indicators, the build itself and
 * auto-rotation, and may override snapping, costs and hit tests.
 */
using System.Collections;
using System.Collections.Generic;
using Fabric;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public abstract class Builder : BuilderBase {
  /// <summary>
  /// Chooses how canBuildAt combines per-object results: with DONT_BUILD_IF_ONE_OBJECT_FAILS any
  /// failing preview object fails the whole placement and the whole ghost is tinted; with
  /// ONLY_BUILD_NON_FAILING_OBJECTS failing objects are skipped in the merge and the price, and
  /// each object is tinted on its own.
  /// </summary>
  public enum MultiObjectBuildType {
    DONT_BUILD_IF_ONE_OBJECT_FAILS,
    ONLY_BUILD_NON_FAILING_OBJECTS,
  }

  public delegate void OnBuiltEventHandler(BuildableObject builtObjectInstance);

  public delegate void OnCancelledEventHandler();

  public GameObject plopParticlesGO;
  public FabricEvent defaultSpawnSound;
  public FabricEvent turnSound;

  /// <summary>
  /// Preview instances under the ghost; canBuildAt, updatePriceTag and isUnderground iterate them,
  /// and clearGhost empties the list.
  /// </summary>
  protected List<BuildableObject> actualBuiltObjects = new List<BuildableObject>();
  protected bool clickedOnPath;

  /// <summary>
  /// Logical ghost target after makeValidPreviewPosition snapping. Vector3.zero is read in Update
  /// as "not placed yet", so the first cursor hit moves the ghost there at once instead of easing
  /// in from the origin.
  /// </summary>
  protected Vector3 ghostPos;

  /// <summary>
  /// Horizontal facing of the placement; manual turns rotate it in 90 degree steps and keep it
  /// normalized.
  /// </summary>
  protected Vector3 forward                  = -Vector3.forward;
  /// <summary>
  /// Accumulates how far the visible ghost lags behind each new target; Update tilts the ghost by
  /// it and then decays it by drag.
  /// </summary>
  protected Vector3 ghostVelocity            = Vector3.zero;
  /// <summary>
  /// When set, getHitInfo raycasts only against a horizontal plane at fixedGhostHeight, and
  /// ghostPos.y is pinned to that height.
  /// </summary>
  protected bool useFixedGhostHeight;
  protected float fixedGhostHeight;
  protected GameObject ghost;
  protected Transform ghostBuildVolume;
  protected GameObject buildIndicator;
  protected int hitLayerMask;
  /// <summary>
  /// Forces a full recheck, indicator rebuild and re-tint on the next Update; reset at the end of
  /// every Update.
  /// </summary>
  protected bool ghostChanged;
  protected bool dontReposition;
  protected BlueprintRenderer blueprintRenderer;
  protected BuilderHeightMarker builderHeightMarker;
  protected MultiObjectBuildType multiObjectBuildType = MultiObjectBuildType.DONT_BUILD_IF_ONE_OBJECT_FAILS;

  protected Vector3 buildStartWorldHitPosition;
  protected Vector3 changeHeightStartWorldPosition;
  /// <summary>
  /// Decides whether a fixed height picked in height mode stays in effect after the height key is
  /// released.
  /// </summary>
  protected bool maintainGhostHeight = true;
  protected bool changeHeight;
  /// <summary>
  /// Example: a ghost lagging 1 unit in x adds 0.25 to ghostVelocity.x; the drag of 0.45 cuts that
  /// to 0.1125 in the same frame, and the tilt fades within a few frames.
  /// </summary>
  protected float acceleration = 0.25f;
  protected float drag         = 0.45f;
  private bool dontAutoRotate;
  /// <summary>
  /// Smallest snapped drag distance, in world units, while the button is held before the drag
  /// counts as a rotation gesture.
  /// </summary>
  protected float clickDragThreshold = 0.5f;
  /// <summary>
  /// Set when a drag rotated the object, so the following mouse-up only releases the click; cleared
  /// in onMouseDownChanged.
  /// </summary>
  protected bool dontBuildDuringThisClick;
  /// <summary>
  /// When true, a successful build tears down the preview and the builder destroys itself once the
  /// spawn animation ends; when false it stays for repeated placement.
  /// </summary>
  protected bool onlyBuildOne = true;
  protected bool moveGhostToPreviewPosition = true;

  [System.NonSerialized]
  public BuildableObject builtObjectGO;

  protected Parkitect.UI.MoneyLabel priceTag;
  /// <summary>
  /// Eased facing rotation; ghostRotation adds the velocity tilt on top and animateCantBuild
  /// wiggles around it.
  /// </summary>
  protected Quaternion ghostForwardRotation = Quaternion.identity;
  private Quaternion ghostRotation;
  /// <summary>
  /// Result of the last full check; Update compares the new one with it to decide whether to
  /// rebuild the indicator.
  /// </summary>
  private BuildableObject.CanBuild canBuild;
  private Coroutine        checkEnableUndergroundModeDelayedCoroutine;

  /// <summary>
  /// Per-object canBuild() results, cleared before each full recheck, so canBuildAt and
  /// updatePriceTag in the same frame call each object's canBuild() at most once.
  /// </summary>
  private Dictionary<BuildableObject, BuildableObject.CanBuild> builtObjectsCanBuildCache =
    new Dictionary<BuildableObject, BuildableObject.CanBuild>();

  public event OnBuiltEventHandler OnBuilt;

  public event OnCancelledEventHandler OnCancelled;

  /// <summary>
  /// Shows again the helper objects OnDisable hid. The hit mask (1 &lt;&lt; 9) | (1 &lt;&lt; 12) is
  /// 512 + 4096 = 4608, bits 9 and 12.
  /// </summary>
  protected override void OnEnable() {
    base.OnEnable();
    hitLayerMask = (1 << 9) | (1 << 12);

    if (canEscapeOut) {
      EscapeHierarchy.Instance.push(escapeOut);
    }

    if (ghost != null) {
      ghost.gameObject.SetActive(true);
    }

    if (blueprintRenderer != null) {
      blueprintRenderer.gameObject.SetActive(true);
    }

    if (priceTag != null) {
      priceTag.gameObject.SetActive(true);
    }

    if (builderHeightMarker != null) {
      builderHeightMarker.gameObject.SetActive(true);
    }

    if (buildIndicator != null) {
      buildIndicator.gameObject.SetActive(true);
    }

    // repeated activation => restore tooltip after
    if (builtObjectGO != null) {
      updateTutorial();
    }
  }

  /// <summary>
  /// Hides rather than destroys the helpers, so re-enabling shows the same ghost; while the game
  /// quits it returns before touching the escape hierarchy or the tutorial.
  /// </summary>
  protected override void OnDisable() {
    base.OnDisable();

    if (GameController.Instance.isQuittingGame) return;

    if (canEscapeOut) {
      EscapeHierarchy.Instance.remove(escapeOut);
    }


    if (ghost != null) {
      ghost.gameObject.SetActive(false);
    }

    if (blueprintRenderer != null) {
      blueprintRenderer.gameObject.SetActive(false);
    }

    if (priceTag != null) {
      priceTag.gameObject.SetActive(false);
    }

    if (builderHeightMarker != null) {
      builderHeightMarker.gameObject.SetActive(false);
    }

    if (buildIndicator != null) {
      buildIndicator.gameObject.SetActive(false);
    }

    Tutorial.Instance.hideAll();
  }

  /// <summary>
  /// Initialize must run before updateTutorial, so the hints reflect a ghost that already exists.
  /// </summary>
  protected override void Start() {
    base.Start();
    Initialize();
    updateTutorial();
  }

  protected virtual void Initialize() {
    instantiateGhost();
  }


  /// <summary>
  /// Unity's Destroy takes effect at the end of the frame, so OnCancelled listeners still see a
  /// live builder; OnDestroy then calls Kill.
  /// </summary>
  public virtual void escapeOut() {
    Destroy(gameObject);

    if (OnCancelled != null) {
      OnCancelled();
    }
  }

  /// <summary>
  /// Kill first discards any earlier ghost and helpers, so this can rebuild. The order matters: the
  /// preview step creates ghost, which the blueprint renderer and the height marker both reference.
  /// </summary>
  protected virtual void instantiateGhost() {
    Kill();

    instantiatePriceTag();
    instantiateBuildableObjectPreview();

    if (usesBlueprintRenderer()) {
      blueprintRenderer = Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintCameraGO);
      blueprintRenderer.blueprintObject = ghost;
    }

    instantiateHeightMarker();
  }

  /// <summary>
  /// In the scenario editor no price tag is made; priceTag stays null there, and every use checks
  /// for that.
  /// </summary>
  protected void instantiatePriceTag() {
    if (!GameController.Instance.isInScenarioEditor) {
      priceTag = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
      priceTag.screenOffset = new Vector3(60f, -20f, 0f);
    }
  }

  /// <summary>
  /// Made when height can change or is forced, unless forced off; parented to the builder's
  /// transform while following the ghost through attachedTo.
  /// </summary>
  protected void instantiateHeightMarker() {
    if (canChangeHeight() || forceUseHeightMarker()) {
      if (!forceDontUseHeightMarker()) {
        builderHeightMarker = Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
        builderHeightMarker.attachedTo = ghost.transform;
        builderHeightMarker.heightChangeDelta = getHeightChangeDelta();
        builderHeightMarker.transform.position = Vector3.zero;
        builderHeightMarker.transform.parent = transform;
      }
    }
  }

  /// <summary>
  /// The preview instance sits at zero local offset under a new "Ghost" root, so moving or turning
  /// the root moves it. onNewGhostInstantiated sees it before parenting and Initialize;
  /// dontSerialize and isPreview are set before Initialize and cleared by handleOnBuild on the
  /// built instances.
  /// </summary>
  protected virtual void instantiateBuildableObjectPreview() {
    if (builtObjectGO != null) {
      BuildableObject builtObjectInstance = Instantiate(builtObjectGO);
      onNewGhostInstantiated(builtObjectInstance);
      actualBuiltObjects.Add(builtObjectInstance);

      ghost = new GameObject("Ghost");
      ghost.transform.position = makeValidPreviewPosition(ghostPos);
      ghost.transform.rotation = Quaternion.LookRotation(forward);
      builtObjectInstance.transform.parent = ghost.transform;
      builtObjectInstance.transform.localPosition = Vector3.zero;
      builtObjectInstance.transform.localRotation = Quaternion.identity;
      builtObjectInstance.gameObject.SetActive(true);
      builtObjectInstance.dontSerialize = true;
      builtObjectInstance.isPreview = true;

      builtObjectInstance.Initialize();

      ghost.SetLayerRecursively(LayerMask.NameToLayer("Default"));
      Utility.turnIntoMaterial(ghost.transform, ghostMaterialInstance);
    } else {
      ghost = new GameObject("EmptyGhost");
    }
  }

  /// <summary>
  /// Shows the rotate and height hints only when the matching override allows the action.
  /// </summary>
  protected virtual void updateTutorial() {
    Tutorial.Instance.setVisible("ObjectChangeRotation", canManuallyRotate());
    Tutorial.Instance.setVisible("ObjectChangeHeight", canChangeHeight());
  }

  protected virtual void onNewGhostInstantiated(BuildableObject buildableObjectInstance) {
  }

  /// <summary>
  /// Same quit guard as OnDisable; otherwise leaves the escape hierarchy and destroys every preview
  /// object.
  /// </summary>
  protected override void OnDestroy() {
    base.OnDestroy();

    if (GameController.Instance.isQuittingGame) return;

    if (canEscapeOut) {
      EscapeHierarchy.Instance.remove(escapeOut);
    }

    Kill();
  }

  protected override void Update() {
    base.Update();

    if (ghost == null) return;

    // Snapshots to detect later in this frame whether the logical pose changed.
    Vector3 prevGhostPos = ghostPos;
    Vector3 prevForward  = forward;

    // Pressing the height key stores the snapped world point under the cursor as the reference for
    // the height drag; releasing it leaves height mode.
    if (canChangeHeight()) {
      if (InputManager.getKeyDown("BuildingChangeHeight")) {
        changeHeight = true;

        BuilderMousePositionInfo hitInfo = getHitInfo(Input.mousePosition);
        // Cleared before the hit test so getHitInfo raycasts the scene instead of the old fixed
        // plane.
        useFixedGhostHeight = false;
        if (hitInfo.hitSomething) {
          changeHeightStartWorldPosition = makeValidPreviewPosition(hitInfo.hitPosition);
        }
      } else if (InputManager.getKeyUp("BuildingChangeHeight")) {
        changeHeight = false;

        // Keeps the fixed height only if maintainGhostHeight: true and false gives false, so the
        // ghost follows the terrain again.
        useFixedGhostHeight &= maintainGhostHeight;
      }
    }

    // Holding the height key reverses the turn direction; ignored while a UI input field has
    // focus.
    if (canManuallyRotate() && InputManager.getKeyDown("BuildingRotateObject")) {
      if (!UIUtility.isInputFieldFocused()) {
        int direction = 1;
        if (InputManager.getKey("BuildingChangeHeight")) {
          direction = -1;
        }

        changeRotation(direction);
        onRotationChanged();
      }
    }

    // With the button up the ghost follows the cursor or the height drag; with it held, the drag
    // may turn the object.
    if (!mouseDown) {
      if (!dontReposition) {
        if (changeHeight) {
          // Screen pixels per world unit come from projecting the reference point and a point one
          // unit above it. Example: 40 px per unit and the mouse 96 px above gives 2.4 units, so a
          // start height of 3 becomes 5.4, rounded to 5 with a delta of 1.
          Vector3 worldPos = Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition);

          float pixelPerUnit = Vector3.Distance(
            Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition + Vector3.up),
            worldPos);
          float deltaYUnits = (Input.mousePosition.y - worldPos.y) / pixelPerUnit;

          float roundedStartHeight = getRoundedHeight(changeHeightStartWorldPosition.y);
          float roundedNewHeight   = getRoundedHeight(changeHeightStartWorldPosition.y + deltaYUnits);

          // The fixed height engages only once the rounded height differs from the start, then
          // stays engaged, so moving back to the start height still pins it.
          if (roundedNewHeight != roundedStartHeight || useFixedGhostHeight) {
            useFixedGhostHeight = true;
            fixedGhostHeight    = roundedNewHeight;
          }
        } else {
          BuilderMousePositionInfo hitInfo = getHitInfo(Input.mousePosition);
          if (hitInfo.hitSomething) {
            currentMouseWorldPosition = hitInfo.hitPosition;
            Vector3 prevPos = makeValidPreviewPosition(currentMouseWorldPosition);

            // The first placement jumps the ghost to the target so it doesn't ease in from the
            // origin.
            if (prevGhostPos == Vector3.zero && moveGhostToPreviewPosition) {
              ghost.transform.position = prevPos;
            }

            // Old visible position minus the new target; this lag becomes tilt in the smoothing
            // step below.
            ghostVelocity += (ghost.transform.position - prevPos) * acceleration;
            ghostPos      =  prevPos;
          }
        }

        if (useFixedGhostHeight) {
          ghostPos.y = fixedGhostHeight;
        }

        // Called every frame while repositioning, even when the target did not change.
        onNewGhostTargetPosition(ghostPos);
      }
    } else {
      // The ray meets a horizontal plane through the press point. Past the threshold the snapped
      // drag collapses to its larger axis and is normalized; for example (2, 0, -0.7) becomes (1,
      // 0, 0).
      Ray   ray      = Camera.main.ScreenPointToRay(Input.mousePosition);
      Plane plane    = new Plane(Vector3.up, mouseDownWorldPosition);
      float distance = 0f;
      if (plane.Raycast(ray, out distance)) {
        Vector3 hitPosition = ray.GetPoint(distance);
        
        Vector3 start = makeValidPreviewPosition(mouseDownWorldPosition);
        Vector3 dragTo     = makeValidPreviewPosition(hitPosition) - start;

        if (dragTo.magnitude >= clickDragThreshold) {
          if (Mathf.Abs(dragTo.x) > Mathf.Abs(dragTo.z)) {
            dragTo.z = 0;
          } else {
            dragTo.x = 0;
          }

          dragTo.Normalize();

          // Auto-rotation stays off until the button is released, so it cannot undo the drag
          // direction.
          dontAutoRotate = true;

          // The point passed on is taken at the ghost's height, not at the press height.
          plane           = new Plane(Vector3.up, ghostPos);
          plane.Raycast(ray, out distance);
          handleClickDrag(ray.GetPoint(distance), dragTo);
        }
      }
    } // mouse down

    // Visual smoothing runs on unscaled time, so it ignores Time.timeScale; at 60 fps the factor
    // 14/60 closes about 23% of the gap each frame.
    if (moveGhostToPreviewPosition) {
      Vector3 targetGhostPos = ghostPos + Vector3.up * getGhostOffsetY();
      ghost.transform.position =
        Vector3.Lerp(ghost.transform.position, targetGhostPos, Time.unscaledDeltaTime * 14f);

      Vector3 finalGhostPos = ghost.transform.position;
      // Bobbing replaces the eased y with the target y plus a sine of ghostPulse; it applies only
      // when both the hover range and the offset are non-zero.
      if (getGhostHoverRange() != 0f && getGhostOffsetY() != 0f) {
        finalGhostPos.y = targetGhostPos.y +
          Mathf.Sin(ghostPulse / 2f) * getGhostHoverRange();
      }

      ghost.transform.position = finalGhostPos;

      ghostForwardRotation =
        Quaternion.Lerp(ghostForwardRotation, Quaternion.LookRotation(forward),
                        Time.unscaledDeltaTime * 20f);
      // Tilts up toward the lag velocity, then applies the eased facing, so a fast move leans the
      // ghost.
      ghostRotation = Quaternion.FromToRotation(Vector3.up, ghostVelocity + Vector3.up) *
                      ghostForwardRotation;

      ghostVelocity *= drag;

      ghost.transform.rotation = ghostRotation;

      // The build volume follows the logical pose, not the animated one.
      if (ghostBuildVolume != null) {
        ghostBuildVolume.position = ghostPos;
        ghostBuildVolume.forward  = forward;
      }
    }

    // Saves the animated pose and puts the ghost at its logical pose for auto-rotation, the checks
    // and the build; the pose is restored at the end of Update.
    Vector3         realGhostPos    = ghost.transform.position;
    Quaternion      realGhostRot    = ghost.transform.rotation;
    ghost.transform.position = ghostPos;
    ghost.transform.rotation = Quaternion.LookRotation(forward);

    BuildableObject.CanBuild prevCanBuild = canBuild;

    // Auto-rotation applies only after a passing check and when the suggestion is more than about
    // 25.8 degrees off the current facing (dot below 0.9).
    if (!dontAutoRotate) {
      Vector3 dir = getAutoRotation();
      if (prevCanBuild.result && dir != Vector3.zero && Vector3.Dot(dir, forward) < 0.9f) {
        forward = dir.normalized;
        onRotationChanged();
      }
    }

    bool ghostPosOrForwardChanged = ghostPos != prevGhostPos || forward != prevForward;
    if (ghostPosOrForwardChanged) {
      onGhostTargetPositionChanged();
    }

    // A full recheck runs when the pose changed, ghostChanged is set, or either mouse button was
    // released; the cache is cleared first so per-object results are recomputed.
    if (ghostPosOrForwardChanged || ghostChanged || Input.GetMouseButtonUp(0) ||
        Input.GetMouseButtonUp(1)) {
      builtObjectsCanBuildCache.Clear();
      canBuild = canBuildAt();

      // While adjusting height the underground view toggles at once; otherwise it is debounced.
      if (changeHeight) {
        checkEnableUndergroundMode();
      } else {
        checkEnableUndergroundModeDelayed();
      }

      updatePriceTag();
    }

    // The indicator is rebuilt when the verdict changes by isEquivalent, when none exists, or when
    // ghostChanged. The whole ghost is tinted here only in the all-or-nothing mode; the other mode
    // tints per object inside canBuildAt.
    if (!canBuild.isEquivalent(prevCanBuild) || buildIndicator == null || ghostChanged) {
      destroyBuildIndicator();

      if (!canBuild.result) {
        instantiateNoBuildIndicator();
      } else {
        instantiateBuildIndicator();
      }

      if (multiObjectBuildType == MultiObjectBuildType.DONT_BUILD_IF_ONE_OBJECT_FAILS) {
        if (!canBuild.result) {
          Utility.turnIntoMaterial(ghost.transform, ghostCantBuildMaterialInstance);
        } else if (canBuild.removesObjects) {
          Utility.turnIntoMaterial(ghost.transform, ghostIntersectMaterialInstance);
        } else {
          Utility.turnIntoMaterial(ghost.transform, ghostMaterialInstance);
        }
      }
    }

    ghostChanged = false;

    if (buildIndicator != null && moveGhostToPreviewPosition) {
      buildIndicator.transform.position = ghostPos + Vector3.up * 0.05f;
      setBuildIndicatorForward();
    }

    // A press over UI or with a non-default cursor cancels the click. clickedOnPath is true
    // whenever the hit's layer bit is anything other than 4096, that is 1 << 12.
    if (checkIsMouseDown()) {
      if (UIUtility.isMouseOverUIElement() ||
          ScriptableSingleton<CursorManager>.Instance.cursorType != CursorType.DEFAULT) {
        setMouseDown(false);
        return;
      }

      BuilderMousePositionInfo mousePosition = getHitInfo(Input.mousePosition);
      if (mousePosition.hitSomething) {
        mouseDownWorldPosition      = mousePosition.hitPosition;
        buildStartWorldHitPosition  = mouseDownWorldPosition;
        clickedOnPath               = mousePosition.hitLayerMask != 4096;
        setMouseDown(true);
      }
    }

    if (checkIsMouseUp()) {
      if (!mouseDown) return;

      if (dontBuildDuringThisClick) {
        setMouseDown(false);
        return;
      }

      // Re-evaluates before building; per-object results may come from the cache filled earlier
      // this frame.
      BuildableObject.CanBuild newCanBuild = canBuildAt();
      if (newCanBuild.result) {
        // Order: the onBuild hook, clearing objects that collide with the preview objects when the
        // check says so, then building at the build-snapped ghostPos; null entries from build are
        // skipped.
        onBuild();

        if (newCanBuild.removesObjects) {
          foreach (var builtObject in actualBuiltObjects) {
            builtObject.destructCollidingObjects();
          }
        }

        Vector3 buildPosition = makeValidBuildPosition(ghostPos);
        foreach (BuildableObject builtObjectInstance in build(buildPosition)) {
          if (builtObjectInstance != null) {
            handleOnBuild(builtObjectInstance, buildPosition);
            onAfterBuild(builtObjectInstance);
          }
        }

        // The price tag is detached before Kill so Kill doesn't destroy it while it floats away.
        if (onlyBuildOne) {
          if (priceTag != null) {
            priceTag.floatAwayFast();
            priceTag = null;
          }

          Kill();
        } else {
          // needed for other buildings such as streets
          ghostChanged = true;

          if (priceTag != null && !GameController.Instance.isInScenarioEditor &&
              priceTag.money != 0) {
            Parkitect.UI.MoneyLabel flyingTagInstance = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
            flyingTagInstance.worldPosition = priceTag.worldPosition;
            flyingTagInstance.useWorldPosition = priceTag.useWorldPosition;
            flyingTagInstance.screenOffset = priceTag.screenOffset;
            flyingTagInstance.screenPosition = priceTag.screenPosition;
            flyingTagInstance.setMoney(priceTag.money);
            flyingTagInstance.floatAwayFast();
          }
        }
      } else {
        // StopCoroutine by name stops only coroutines started by name, which is how the wiggle is
        // restarted here.
        ErrorMessageController.showErrorMessage(newCanBuild.message);

        StopCoroutine("animateCantBuild");
        StartCoroutine("animateCantBuild");
      }

      setMouseDown(false);
    } // mouse up

    // Puts back the animated pose saved before the checks.
    ghost.transform.position = realGhostPos;
    ghost.transform.rotation = realGhostRot;
  }

  /// <summary>
  /// Overridable triggers; by default the left button's press and release.
  /// </summary>
  protected virtual bool checkIsMouseDown() {
    return Input.GetMouseButtonDown(0);
  }

  protected virtual bool checkIsMouseUp() {
    return Input.GetMouseButtonUp(0);
  }

  /// <summary>
  /// Activates the instance, charges its cost as a negative construction transaction, clears the
  /// preview flags, raises OnBuilt, queues the spawn animation, then calls onBuild on its
  /// BuildableObject component.
  /// </summary>
  protected void handleOnBuild(BuildableObject builtObjectInstance, Vector3 buildPosition) {
    builtObjectInstance.gameObject.SetActive(true);
    gameController.park.parkInfo.moneyTransaction(-calculateBuildingCosts(builtObjectInstance),
                                                  MonthlyTransactions.Transaction.CONSTRUCTION);
    builtObjectInstance.dontSerialize = false;
    builtObjectInstance.isPreview     = false;
    if (OnBuilt != null) {
      OnBuilt(builtObjectInstance);
    }

    startAnimateSpawn(builtObjectInstance);

    BuildableObject build = builtObjectInstance.GetComponent<BuildableObject>();
    if (build != null) {
      build.onBuild();
    }
  }

  protected virtual void onAfterBuild(BuildableObject builtObjectInstance) {
  }

  protected virtual void onGhostTargetPositionChanged() {
  }

  /// <summary>
  /// Releasing the button re-enables auto-rotation and building for the next click.
  /// </summary>
  protected override void onMouseDownChanged() {
    if (!mouseDown) {
      dontAutoRotate            = false;
      dontBuildDuringThisClick = false;
    }
  }

  /// <summary>
  /// Example: forward (0, 0, -1) turned by +90 degrees about up becomes (-1, 0, 0). Auto-rotation
  /// then stays off until the next release.
  /// </summary>
  protected virtual void changeRotation(int direction) {
    int degrees = direction * 90;
    forward        = (Quaternion.AngleAxis(degrees, Vector3.up) * forward).normalized;
    dontAutoRotate = true;
  }

  /// <summary>
  /// In underground mode, a mask with bit 12 is retried without it, and that hit wins when there is
  /// one; otherwise the full-mask result is returned.
  /// </summary>
  protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition) {
    BuilderMousePositionInfo hitInfo = getHitInfo(mousePosition, hitLayerMask);

    if (gameController.park.isInUndergroundMode()) {
      if ((hitLayerMask & (1 << 12)) != 0) {
        int hitLayerMaskWithoutPath = hitLayerMask & ~(1 << 12);
        if (hitLayerMaskWithoutPath != 0) {
          BuilderMousePositionInfo hitInfoWithoutPath = getHitInfo(mousePosition, hitLayerMaskWithoutPath);
          if (hitInfoWithoutPath.hitSomething) {
            return hitInfoWithoutPath;
          }
        }
      }
    }

    return hitInfo;
  }

  /// <summary>
  /// With a fixed height only the plane is tested and layerMask is ignored. Bit 21 is tested
  /// through MouseCollisions, skipping surfaces more than 60 degrees from upright (dot below 0.5);
  /// other bits use Physics.RaycastAll. The nearest hit across both wins, and hitLayerMask holds
  /// that object's single layer bit. On a miss hitSomething stays false.
  /// </summary>
  protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask) {
    Ray                   ray     = Camera.main.ScreenPointToRay(mousePosition);
    BuilderMousePositionInfo    hitInfo = new BuilderMousePositionInfo();
    hitInfo.hitDistance = float.MaxValue;

    if (useFixedGhostHeight) {
      bool intersects = new Plane(Vector3.up, Vector3.up * fixedGhostHeight)
        .Raycast(ray, out hitInfo.hitDistance);

      if (intersects) {
        hitInfo.hitSomething = true;
        hitInfo.hitPosition = ray.GetPoint(hitInfo.hitDistance);
        hitInfo.hitNormal   = Vector3.up;
      }

      return hitInfo;
    }

    if ((layerMask & (1 << 21)) != 0) {
      MouseCollider.HitInfo[] results = MouseCollisions.Instance.raycastAll(ray, hitInfo.hitDistance);
      foreach (MouseCollider.HitInfo result in results) {
        if (result.hitDistance < hitInfo.hitDistance) {
          if (Vector3.Dot(Vector3.up, result.hitNormal) < 0.5) continue;

          int layerMaskFlag = 1 << result.hitObject.layer;

          hitInfo.hitSomething = true;
          hitInfo.hitObject    = result.hitObject;
          hitInfo.hitPosition  = result.hitPosition;
          hitInfo.hitDistance  = result.hitDistance;
          hitInfo.hitNormal    = result.hitNormal;
          hitInfo.hitLayerMask = layerMaskFlag;
        }
      }
    }

    if ((layerMask & ~(1 << 21)) != 0) {
      RaycastHit[] results = Physics.RaycastAll(ray, hitInfo.hitDistance, layerMask);
      foreach (RaycastHit result in results) {
        if (result.distance < hitInfo.hitDistance) {
          int layerMaskFlag = 1 << result.collider.gameObject.layer;

          hitInfo.hitSomething = true;
          hitInfo.hitObject    = result.collider.gameObject;
          hitInfo.hitPosition  = result.point;
          hitInfo.hitDistance  = result.distance;
          hitInfo.hitNormal    = result.normal;
          hitInfo.hitLayerMask = layerMaskFlag;
        }
      }
    }

    if (!hitInfo.hitSomething) {
      hitInfo.hitPosition = Camera.main.ScreenToWorldPoint(mousePosition);
    }

    return hitInfo;
  }

  /// <summary>
  /// Removes the escape handler and destroys the ghost with its preview objects, the indicator and
  /// every helper; priceTag is nulled so later null checks skip it.
  /// </summary>
  protected virtual void Kill() {
    EscapeHierarchy.Instance.remove(onEscapeBuilding);
    destroyGhost();
    destroyBuildIndicator();

    if (blueprintRenderer != null) {
      Destroy(blueprintRenderer.gameObject);
    }

    if (builderHeightMarker != null) {
      Destroy(builderHeightMarker.gameObject);
    }

    if (priceTag != null) {
      Destroy(priceTag.gameObject);
      priceTag = null;
    }
  }

  protected void destroyGhost() {
    clearGhost();

    if (ghost != null) {
      Destroy(ghost);
    }
  }

  /// <summary>
  /// Calls Kill on every BuildableObject under the ghost, then empties actualBuiltObjects even when
  /// there is no ghost.
  /// </summary>
  protected void clearGhost() {
    if (ghost != null) {
      BuildableObject[] builtObjects = ghost.GetComponentsInChildren<BuildableObject>();
      foreach (BuildableObject builtObject in builtObjects) {
        builtObject.Kill();
      }
    }

    actualBuiltObjects.Clear();
  }

  protected virtual void destroyBuildIndicator() {
    Destroy(buildIndicator);
  }

  protected virtual void setBuildIndicatorForward() {
    buildIndicator.transform.forward = forward;
  }

  /// <summary>
  /// By default preview snapping is the build snapping, and build snapping returns the position
  /// unchanged.
  /// </summary>
  protected virtual Vector3 makeValidPreviewPosition(Vector3 position) {
    return makeValidBuildPosition(position);
  }

  protected virtual Vector3 makeValidBuildPosition(Vector3 position) {
    return position;
  }

  /// <summary>
  /// Subclass hooks: the two indicator factories, the build, which may yield nulls, and the
  /// auto-rotation direction, where Vector3.zero means none.
  /// </summary>
  protected abstract void   instantiateBuildIndicator();
  protected abstract void   instantiateNoBuildIndicator();
  protected abstract IEnumerable<BuildableObject> build(Vector3 position);
  protected abstract Vector3 getAutoRotation();

  protected virtual void onBuild() {
  }

  /// <summary>
  /// Default cost is the object's real price; handleOnBuild charges it as a negative amount.
  /// </summary>
  public virtual float calculateBuildingCosts(BuildableObject builtObject) {
    return builtObject.getRealPrice();
  }

  /// <summary>
  /// Restarts the debounce, so only the last request in a burst takes effect.
  /// </summary>
  private void checkEnableUndergroundModeDelayed() {
    if (checkEnableUndergroundModeDelayedCoroutine != null) {
      StopCoroutine(checkEnableUndergroundModeDelayedCoroutine);
    }

    checkEnableUndergroundModeDelayedCoroutine = StartCoroutine(checkEnableUndergroundModeDelayedCoroutineImpl());
  }

  /// <summary>
  /// t grows by ten per unscaled second, so the check runs about 0.1 s later, roughly six or seven
  /// frames at 60 fps.
  /// </summary>
  private IEnumerator checkEnableUndergroundModeDelayedCoroutineImpl() {
    var t = 0f;
    while (t <  1f) {
      t += Time.unscaledDeltaTime * 10f;
      yield return null;
    }

    checkEnableUndergroundMode();
  }

  /// <summary>
  /// Toggles the underground view only after a passing check; a failing placement leaves it as it
  /// is.
  /// </summary>
  protected virtual void checkEnableUndergroundMode() {
    if (canBuild.result) {
      if (isUnderground()) {
        gameController.park.forceEnableUndergroundMode();
      } else {
        gameController.park.forceDisableUndergroundMode();
      }
    }
  }

  /// <summary>
  /// Starts from a passing result and merges each object's result. In the all-or-nothing mode it
  /// stops at the first failing merge; in the other mode failing objects are skipped. With no
  /// objects the result passes.
  /// </summary>
  protected virtual BuildableObject.CanBuild canBuildAt() {
    BuildableObject.CanBuild canBuild = new BuildableObject.CanBuild();
    canBuild.result = true;

    for (int i = 0; i < actualBuiltObjects.Count; i++) {
      BuildableObject builtObject      = actualBuiltObjects[i];
      BuildableObject.CanBuild builtObjectCanBuild = getBuiltObjectCanBuildCached(builtObject);

      if (multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS) {
        if (!builtObjectCanBuild.result) {
          Utility.turnIntoMaterial(builtObject.transform, ghostCantBuildMaterialInstance);
        } else if (builtObjectCanBuild.removesObjects) {
          Utility.turnIntoMaterial(builtObject.transform, ghostIntersectMaterialInstance);
        } else {
          Utility.turnIntoMaterial(builtObject.transform, ghostMaterialInstance);
        }
      }

      if (!builtObjectCanBuild.result &&
          multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS) {
        continue;
      }

      canBuild.merge(builtObjectCanBuild);

      if (!canBuild.result) break;
    }

    return canBuild;
  }

  /// <summary>
  /// Keyed by instance, so a cleared cache recomputes each object once on its next lookup.
  /// </summary>
  private BuildableObject.CanBuild getBuiltObjectCanBuildCached(BuildableObject builtObject) {
    if (!builtObjectsCanBuildCache.ContainsKey(builtObject)) {
      builtObjectsCanBuildCache.Add(builtObject, builtObject.canBuild());
    }

    return builtObjectsCanBuildCache[builtObject];
  }

  /// <summary>
  /// True as soon as any preview object needs the underground view.
  /// </summary>
  protected virtual bool isUnderground() {
    for (int i = 0; i < actualBuiltObjects.Count; i++) {
      if (actualBuiltObjects[i].needsUndergroundViewEnabled()) return true;
    }

    return false;
  }

  /// <summary>
  /// Sums costs, skipping failing objects in the per-object mode, and shows the total as a negative
  /// amount. The tag sits at ghostPos for a single object and at the last object's position when
  /// there are several.
  /// </summary>
  protected virtual void updatePriceTag() {
    float totalMoney = 0;
    for (int i = 0; i < actualBuiltObjects.Count; i++) {
      if (multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS) {
        if (!getBuiltObjectCanBuildCached(actualBuiltObjects[i]).result) continue;
      }

      totalMoney += calculateBuildingCosts(actualBuiltObjects[i]);
    }

    Vector3 worldPosition = ghostPos;
    if (actualBuiltObjects.Count > 1) {
      worldPosition = actualBuiltObjects[actualBuiltObjects.Count - 1].transform.position;
    }

    if (priceTag != null) {
      priceTag.setMoney(-totalMoney);
      priceTag.worldPosition = worldPosition;
    }
  }

  protected virtual void onNewGhostTargetPosition(Vector3 worldPosition) {
  }

  /// <summary>
  /// Waits for the object's OnStarted, then adds a DropAnimator; when it finishes, a shockwave, a
  /// 0.25 camera shake, dust and the spawn sound follow. Unity's overloaded null check on this
  /// skips the Destroy if the builder is already gone.
  /// </summary>
  protected virtual void startAnimateSpawn(BuildableObject builtObjectInstance) {
    builtObjectInstance.OnStarted += () => {
      DropAnimator animator = builtObjectInstance.gameObject.AddComponent<DropAnimator>();
      animator.OnAnimationFinished += () => {
        ShockwaveController.Instance.addShockwave(builtObjectInstance.transform.position,
                                                  getShockAmount(builtObjectInstance));
        GameController.Instance.cameraController.shake(0.25f, getShakeAmount(builtObjectInstance));
        spawnDust(builtObjectInstance, builtObjectInstance.transform.position);
        playSpawnSound(builtObjectInstance);

        if (onlyBuildOne && this != null) Destroy(this.gameObject);
      };
    };
  }

  /// <summary>
  /// Turns to the drag direction when rotation is allowed and it differs by more than about 25.8
  /// degrees, which suppresses the build on release. The drag origin then moves to the re-snapped
  /// ghost, so later drags are measured from there.
  /// </summary>
  protected virtual void handleClickDrag(Vector3 worldPosition, Vector3 dragTo) {
    if (canManuallyRotate() && Vector3.Dot(forward, dragTo) < 0.9f) {
      forward          = dragTo;
      onRotationChanged();
      dontBuildDuringThisClick = true;
    }

    ghostPos = makeValidPreviewPosition(ghostPos);
    mouseDownWorldPosition = ghostPos;
  }

  protected virtual bool canManuallyRotate() {
    return true;
  }

  protected virtual bool canChangeHeight() {
    return getHeightChangeDelta() > 0f;
  }

  protected virtual float getHeightChangeDelta() {
    return 1f;
  }

  /// <summary>
  /// Rounds to multiples of the delta. Example: delta 0.25 gives inverseFac 4, and 1.37 becomes
  /// 5.48, then 5, then 1.25. A delta of zero or less rounds to whole units.
  /// </summary>
  protected virtual float getRoundedHeight(float height) {
    float inverseFac = 1f;
    float delta      = getHeightChangeDelta();
    if (delta > 0f) {
      inverseFac = 1f / delta;
    }

    return Mathf.RoundToInt(height * inverseFac) / inverseFac;
  }

  protected virtual bool forceUseHeightMarker() {
    return false;
  }

  protected virtual bool forceDontUseHeightMarker() {
    return false;
  }

  protected virtual bool usesBlueprintRenderer() {
    return false;
  }

  /// <summary>
  /// Default landing effects: shockwave strength, camera shake amount, resting height above the
  /// target, and bob range.
  /// </summary>
  protected virtual float getShockAmount(BuildableObject builtObjectInstance) {
    return 0.3f;
  }

  protected virtual float getShakeAmount(BuildableObject builtObjectInstance) {
    return 0.03f;
  }

  protected virtual float getGhostOffsetY() {
    return 0.2f;
  }

  protected virtual float getGhostHoverRange() {
    return 0.03f;
  }

  protected virtual void spawnDust(BuildableObject builtObjectInstance, Vector3 position) {
    GameObject particlesInstance = Instantiate(plopParticlesGO);
    particlesInstance.transform.position = position;
  }

  /// <summary>
  /// Sets the logical facing, the eased rotation and the transform together, so the new facing
  /// shows without easing.
  /// </summary>
  protected void snapRotation(Vector3 forward) {
    this.forward             = forward;
    ghostForwardRotation = Quaternion.LookRotation(forward);
    ghost.transform.forward  = forward;
  }

  /// <summary>
  /// Plays the error sound and wiggles the yaw by up to 10 degrees: t grows by three per unscaled
  /// second, so sin(4πt) completes two cycles in about a third of a second before the rotation is
  /// reset.
  /// </summary>
  private IEnumerator animateCantBuild() {
    EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.buildError.name);

    var           t = 0f;
    while (t < 1f) {
      t += Time.unscaledDeltaTime * 3f;

      Vector3 rotation = ghostRotation.eulerAngles;
      rotation.y               = ghostRotation.eulerAngles.y + Mathf.Sin(2f * t * 2f * Mathf.PI) * 10f;
      ghost.transform.eulerAngles = rotation;
      yield return null;
    }

    ghost.transform.rotation = ghostRotation;
  }

  /// <summary>
  /// Uses the object's own spawn sound unless it is unset, else the builder's default.
  /// </summary>
  protected virtual void playSpawnSound(BuildableObject builtObject) {
    if (!builtObject.spawnSound.isUnset()) {
      EventManager.Instance.PostEvent(builtObject.spawnSound.name);
    } else {
      EventManager.Instance.PostEvent(defaultSpawnSound.name);
    }
  }

  /// <summary>
  /// Posts the turn sound only when one is assigned.
  /// </summary>
  protected virtual void onRotationChanged() {
    if (turnSound != null) {
      EventManager.Instance.PostEvent(turnSound.name);
    }
  }
}
