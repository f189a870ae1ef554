/*
 * Mouse tool for dragging a rectangle over terrain. Pressing a listed button records the raycast
 * hit point. On each later frame the current hit extends the rectangle, which a pulsing
 * translucent highlight shows. Releasing the same button raises OnSelected with inclusive tile
 * bounds. onMouseToolEnable creates the material copy and highlight and enables the component;
 * OnDisable destroys them again and raises OnDisabled.
 */
using UnityEngine;

public class TerrainSelectionTool : MonoBehaviour, IMouseTool {
    /// <summary>
    /// Layer mask with only bit 12 set, so the raycast ignores colliders on every other layer.
    /// </summary>
    private const int CAMERA_RAYCAST_MASK = 4096;

    /// <summary>
    /// Buttons are checked in this order, and the first one pressed in a frame wins.
    /// </summary>
    public int[] mouseIndices = new int[] { 0, 1 };
    public Material ghostMaterial;
    public bool canEscape = false;

    private TerrainAreaHighlightRectangle landSelectionHighlight;

    private Material ghostMaterialInstance;

    private Vector3 mouseDownWorldPosition;
    private Vector3 currentMouseWorldPosition;

    private float ghostPulse;

    /// <summary>
    /// -1 means no drag is in progress; any other value is the button whose release ends the drag.
    /// </summary>
    private int downButton = -1;

    public delegate void OnSelectedHandler(int mouseButton, int fromX, int toX, int fromZ, int toZ);
    public event OnSelectedHandler OnSelected;

    public delegate void OnDisabledHandler();
    public event OnDisabledHandler OnDisabled;

    public delegate void OnEnabledHandler();
    public event OnEnabledHandler OnEnabled;

    private bool __interactable;
    public bool interactable {
        get {
            return __interactable;
        }
        set {
            // Setting true registers the tool with the game controller, and setting false removes
            // it.
            __interactable = value;
            if(value)
                GameController.Instance.enableMouseTool(this);
            else
                GameController.Instance.removeMouseTool(this);
        }
    }

    private void Awake() {
        // Starts disabled, so Update, which needs the material instance, runs only after
        // onMouseToolEnable.
        enabled = false;
    }

    private void OnDestroy() {
        // Unregisters from the game controller when the component is destroyed.
        interactable = false;
    }

    public void onMouseToolEnable() {
        // OnDisable destroys both objects and sets them to null, so every enable after a disable
        // builds them anew.
        if(ghostMaterialInstance == null) {
            ghostMaterialInstance = Instantiate(ghostMaterial);
            // Queue 3001 draws the ghost just after Unity's standard transparent queue, 3000.
            ghostMaterialInstance.renderQueue = 3001;

            landSelectionHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO);
            landSelectionHighlight.setMaterial(ghostMaterialInstance);
        }

        enabled = true;
        if(OnEnabled != null) {
            OnEnabled();
        }
    }

    public void onMouseToolDisable() {
        // Unity's overloaded bool check skips this when the component has already been destroyed.
        if(this)
            enabled = false;
    }

    private void OnDisable() {
        // Cleanup and the OnDisabled event are skipped while the game is quitting.
        if(GameController.Instance.isQuittingGame)
            return;

        if(ghostMaterialInstance != null) {
            Destroy(ghostMaterialInstance);
            ghostMaterialInstance = null;
        }

        if(landSelectionHighlight != null) {
            Destroy(landSelectionHighlight.gameObject);
            landSelectionHighlight = null;
        }

        if(OnDisabled != null) {
            OnDisabled();
        }
    }

    public void onMouseToolRemove() {
        
    }

    public bool canEscapeMouseTool() {
        return canEscape;
    }

    public GameController.GameFeature getDisallowedFeatures() {
        return GameController.GameFeature.Picking;
    }

    private BuilderMousePositionInfo getHitInfo() {
        BuilderMousePositionInfo mousePositionInfo = new BuilderMousePositionInfo();

        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit rayHit;
        if(Physics.Raycast(mouseRay, out rayHit, float.PositiveInfinity, CAMERA_RAYCAST_MASK)) {
            mousePositionInfo.hitPosition = rayHit.point;
            mousePositionInfo.hitSomething = true;
            mousePositionInfo.hitObject = rayHit.collider.gameObject;
            mousePositionInfo.hitLayerMask = 1 << rayHit.collider.gameObject.layer;
        }

        return mousePositionInfo;
    }

    private void drawSelectionHighlight() {
        if(downButton != -1) {
            // Flooring the min and the max gives inclusive tile bounds: dragging from x 2.3 to x
            // 0.7 gives fromX 0 and toX 2.
            int fromX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
            int toX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
            int fromZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
            int toZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

            landSelectionHighlight.setRectangle(fromX, fromZ, toX, toZ);
        } else {
            // With no drag in progress the rectangle is cleared, but render still runs, so the old
            // rectangle disappears.
            landSelectionHighlight.clear();
        }

        landSelectionHighlight.render();
    }

    void Update() {
        // Alpha swings between 130/255 and 170/255 at five radians per unscaled second, so the
        // pulse keeps running when time scale is zero.
        ghostPulse += Time.unscaledDeltaTime * 5f;
        float alpha = (150f + Mathf.Sin(ghostPulse) * 20f) / 255f;

        Color materialColor = ghostMaterialInstance.color;
        materialColor.a = alpha;
        ghostMaterialInstance.color = materialColor;

        // check mouse clicks
        int downMouseButton = -1;
        for(int i = 0; i < mouseIndices.Length; i++) {
            if(Input.GetMouseButtonDown(mouseIndices[i])) {
                downMouseButton = mouseIndices[i];
                break;
            }
        }

        // A press over a UI element does not start a drag.
        if(!UIUtility.isMouseOverUIElement() && downMouseButton != -1) {
            downButton = downMouseButton;

            if(!UIUtility.isMouseOverUIElement()) {
                BuilderMousePositionInfo hitInfo = getHitInfo();
                // If the press hits nothing, the down position from the previous drag stays in
                // use.
                if(hitInfo.hitSomething) {
                    // The tiny offset moves a hit lying exactly on a tile edge into the tile with
                    // higher coordinates before flooring.
                    mouseDownWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f);
                }
            }
        }

        // get position
        if(downButton != -1) {
            BuilderMousePositionInfo hitInfo = getHitInfo();
            // If the ray misses, the last hit is kept, so the rectangle does not jump while the
            // cursor leaves the terrain.
            if(hitInfo.hitSomething) {
                currentMouseWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f);
            }
        }

        drawSelectionHighlight();

        // Only the button that started the drag can end it, and that button is passed to the
        // handlers.
        if(downButton != -1 && Input.GetMouseButtonUp(downButton)) {
            if(OnSelected != null) {
                int fromX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int toX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int fromZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
                int toZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

                OnSelected(downButton, fromX, toX, fromZ, toZ);
            }

            // Resetting to -1 ends the drag whether or not anyone handled the event.
            downButton = -1;
        }
    }
}
