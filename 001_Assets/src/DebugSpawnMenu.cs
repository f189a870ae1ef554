/*
 * Draws a debug window of spawn buttons and handles clicks in the world. Buttons for people spawn
 * at once through the park. Update handles presses: while the nested lightning tool is the active
 * mouse tool, a press goes to it; otherwise the press places the prefab in spawnWhat where the
 * mouse ray hits. Unity calls Update only while this window's GameObject is active, and
 * DebugToolsMenu.enableTool switches that.
 */
using UnityEngine;

public class DebugSpawnMenu : DebugWindow
{
    private DebugSpawnMenu.LightningTool lightningTool = new DebugSpawnMenu.LightningTool();
    /// <summary>
    /// Prefab that a click in the world instantiates; the Spawn Trash button sets it.
    /// </summary>
    private Prefabs spawnWhat = Prefabs.SoftDrinkTrash;

    protected override void drawUI()
    {
        if (GUILayout.Button("Spawn Guest", new GUILayoutOption[0]))
            this.gameController.park.spawnGuest();
        if (GUILayout.Button("Spawn Handyman", new GUILayoutOption[0]))
            this.gameController.park.spawnPerson(Prefabs.Handyman);
        if (GUILayout.Button("Spawn Mechanic", new GUILayoutOption[0]))
            this.gameController.park.spawnPerson(Prefabs.Mechanic);
        if (GUILayout.Button("Spawn HappyBot", new GUILayoutOption[0]))
            this.gameController.park.spawnPerson(Prefabs.HappyBot);
        if (GUILayout.Button("Spawn Trash", new GUILayoutOption[0]))
            this.spawnWhat = Prefabs.SoftDrinkTrash;
        // Toggles the lightning tool, so a second press removes it again.
        if (!GUILayout.Button("Spawn Lightning", new GUILayoutOption[0]))
            return;
        if (this.gameController.isActiveMouseTool(this.lightningTool))
            this.gameController.removeMouseTool(this.lightningTool);
        else
            this.gameController.enableMouseTool(this.lightningTool);
    }

    private void Update()
    {
        // Acts only on a left or right press that is not over a UI element.
        if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1) || UIUtility.isMouseOverUIElement())
            return;
        if (this.gameController.isActiveMouseTool(this.lightningTool))
        {
            this.lightningTool.tick();
        }
        else
        {
            RaycastHit hitInfo;
            // Casts from the mouse through layer mask 512; if nothing is hit, nothing spawns.
            if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hitInfo, float.PositiveInfinity, 512))
                return;
            Vector3 point = hitInfo.point;
            // The object is lifted half a unit above the hit point, and its position is set before
            // Initialize runs.
            point.y += 0.5f;
            SerializedMonoBehaviour instantiatePrefab = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<SerializedMonoBehaviour>(this.spawnWhat);
            instantiatePrefab.transform.position = point;
            instantiatePrefab.Initialize();
        }
    }

    public override string getName()
    {
        return "Debug Spawn Tools";
    }

    private class LightningTool : AbstractMouseTool
    {
        public override bool canEscapeMouseTool()
        {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures()
        {
            return GameController.GameFeature.Picking;
        }

        /// <summary>
        /// Update calls this on any left or right press, but only a left press over something
        /// strikes. A Person under the mouse also gets a Zapped component.
        /// </summary>
        public void tick()
        {
            if (!Input.GetMouseButtonDown(0))
                return;
            Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse();
            if (!objectBelowMouse.hitSomething)
                return;
            RainController.spawnLightning(objectBelowMouse.hitPosition);
            if (!(objectBelowMouse.hitObject is Person))
                return;
            objectBelowMouse.hitObject.gameObject.AddComponent<Zapped>();
        }
    }
}
