/*
 * Draws a debug window of live switches and values for tuning the park and the simulation. On each
 * GUI pass, every control reads its current value and writes the edited result straight back. Most
 * values go to static Global fields, and the rest go to park settings, Settings.Instance, park
 * money, weather and Time.timeScale, so edits take effect at once. Buttons run one-off actions:
 * despawning people, toggling rain, sending a test notification, hiding trees and adding a test
 * landscape. The window keeps only two values of its own: the notification text and the tree
 * visibility flag.
 */
using UnityEngine;

public class DebugSettingsMenu : DebugWindow
{
    /// <summary>
    /// Text of the notification field, kept between GUI passes so typed text persists until the
    /// Notify button sends it.
    /// </summary>
    private string testNotification = string.Empty;
    /// <summary>
    /// Tree visibility that this window last applied, not read back from the trees. It starts true,
    /// so the first Toggle Trees press hides them.
    /// </summary>
    private bool treesEnabled = true;

    protected override void drawUI()
    {
        // Bold copy of the label style for section headings; working on a copy leaves the shared
        // skin's label style unchanged.
        GUIStyle style = new GUIStyle(GUI.skin.label);
        style.fontStyle = FontStyle.Bold;
        GameController.Instance.park.settings.resourcesEnabled = GUILayout.Toggle(GameController.Instance.park.settings.resourcesEnabled, "Resource System", new GUILayoutOption[0]);
        Global.CAN_BUILD_OUTSIDE_PARKBOUNDS = GUILayout.Toggle(Global.CAN_BUILD_OUTSIDE_PARKBOUNDS, "Build outside Park", new GUILayoutOption[0]);
        // The toggle starts from Global.DRAW_COORDS_AT_MOUSE, and its state goes to
        // setMouseInspectorEnabled on every GUI pass, not only when it changes.
        bool drawCoordsAtMouse = GUILayout.Toggle(Global.DRAW_COORDS_AT_MOUSE, "Draw Coordinates (Mouse)", new GUILayoutOption[0]);
        this.gameController.setMouseInspectorEnabled(drawCoordsAtMouse);
        Global.USE_RUNTIME_BATCHER = GUILayout.Toggle(Global.USE_RUNTIME_BATCHER, "Auto-batch meshes", new GUILayoutOption[0]);
        Global.CULL_ONSCREEN = GUILayout.Toggle(Global.CULL_ONSCREEN, "Cull on-screen", new GUILayoutOption[0]);
        GUILayout.Space(20f);
        GUILayout.Label("Peeps", style, new GUILayoutOption[0]);
        Global.PERSON_SPAWN = GUILayout.Toggle(Global.PERSON_SPAWN, "Spawn Guests", new GUILayoutOption[0]);
        Global.PERSON_FOOTPRINTS_ENABLED = GUILayout.Toggle(Global.PERSON_FOOTPRINTS_ENABLED, "Leave Footprints", new GUILayoutOption[0]);
        Global.PERSON_HEADLOOK_ENABLED = GUILayout.Toggle(Global.PERSON_HEADLOOK_ENABLED, "People look around", new GUILayoutOption[0]);
        Global.GUESTS_LIKE_EVERY_RIDE = GUILayout.Toggle(Global.GUESTS_LIKE_EVERY_RIDE, "Guests like every ride", new GUILayoutOption[0]);
        if (GUILayout.Button("Despawn all Guests", new GUILayoutOption[0]))
        {
            // Walks from the last index down, so if Kill takes a guest out of this list, entries
            // not yet visited keep their indices.
            System.Collections.Generic.IList<Guest> guests = this.gameController.park.getGuests();
            for (int index = guests.Count - 1; index >= 0; --index)
                guests[index].Kill();
        }
        if (GUILayout.Button("Despawn all People", new GUILayoutOption[0]))
        {
            // Same reverse walk, over every person the park returns rather than guests only.
            System.Collections.Generic.IList<Person> people = this.gameController.park.getPeople();
            for (int index = people.Count - 1; index >= 0; --index)
                people[index].Kill();
        }
        GUILayout.Space(20f);
        GUILayout.Label("Tracks", style, new GUILayoutOption[0]);
        Global.NO_TRACKBUILDER_RESTRICTIONS = GUILayout.Toggle(Global.NO_TRACKBUILDER_RESTRICTIONS, "No trackbuilder restrictions", new GUILayoutOption[0]);
        GUILayout.Space(20f);
        GUILayout.Label("Controls", style, new GUILayoutOption[0]);
        GUILayout.Label("Camera Pan Speed " + Settings.Instance.cameraPanSpeed.ToString("F2"), new GUILayoutOption[0]);
        // The slider runs 0 to 1 and is rounded to hundredths: 0.347 × 100 = 34.7, RoundToInt
        // gives 35, and / 100 gives 0.35. Rotation and zoom speed below use the same rounding.
        Settings.Instance.cameraPanSpeed = Mathf.RoundToInt(GUILayout.HorizontalSlider(Settings.Instance.cameraPanSpeed, 0.0f, 1f, new GUILayoutOption[0]) * 100f) / 100f;
        GUILayout.Label("Camera Rotation Speed " + Settings.Instance.cameraRotationSpeed.ToString("F2"), new GUILayoutOption[0]);
        Settings.Instance.cameraRotationSpeed = Mathf.RoundToInt(GUILayout.HorizontalSlider(Settings.Instance.cameraRotationSpeed, 0.0f, 1f, new GUILayoutOption[0]) * 100f) / 100f;
        GUILayout.Label("Camera Zoom Speed " + Settings.Instance.cameraZoomSpeed.ToString("F2"), new GUILayoutOption[0]);
        Settings.Instance.cameraZoomSpeed = Mathf.RoundToInt(GUILayout.HorizontalSlider(Settings.Instance.cameraZoomSpeed, 0.0f, 1f, new GUILayoutOption[0]) * 100f) / 100f;
        GUILayout.Space(20f);
        GUILayout.Label("Globals", style, new GUILayoutOption[0]);
        GUILayout.Label("Time Scale x" + Time.timeScale.ToString("F2"), new GUILayoutOption[0]);
        // Slider from 0 to 3; at 0, Unity stops scaled time, so time-driven updates halt.
        Time.timeScale = GUILayout.HorizontalSlider(Time.timeScale, 0.0f, 3f, new GUILayoutOption[0]);
        GUILayout.Label("Money", style, new GUILayoutOption[0]);
        int enteredMoney;
        // Money is shown as a rounded int. Because the text is compared against that rounded
        // value, an untouched field (100.4 shown as 100) never overwrites the fraction.
        int currentMoney = Mathf.RoundToInt(GameController.Instance.park.parkInfo.money);
        // int.TryParse gives 0 for text it cannot parse, so an emptied field or letters set money
        // to 0, unless money already rounds to 0.
        int.TryParse(GUILayout.TextField(currentMoney.ToString(), new GUILayoutOption[0]), out enteredMoney);
        if (enteredMoney != currentMoney)
            GameController.Instance.park.parkInfo.setMoney(enteredMoney);
        GUILayout.Label("Nausea x" + Global.PERSON_NAUSEA_MULTIPLICATOR.ToString("F2"), new GUILayoutOption[0]);
        Global.PERSON_NAUSEA_MULTIPLICATOR = GUILayout.HorizontalSlider(Global.PERSON_NAUSEA_MULTIPLICATOR, 0.0f, 5f, new GUILayoutOption[0]);
        GUILayout.Label("Hunger", new GUILayoutOption[0]);
        // TryParse writes straight into the global and gives 0 on failure, so an empty or
        // half-typed field such as "-" sets the hunger multiplier to 0. The four fields below
        // behave the same way.
        float.TryParse(GUILayout.TextField(Global.PERSON_HUNGER_MULTIPLICATOR.ToString(), new GUILayoutOption[0]), out Global.PERSON_HUNGER_MULTIPLICATOR);
        GUILayout.Label("Thirst", new GUILayoutOption[0]);
        float.TryParse(GUILayout.TextField(Global.PERSON_THIRST_MULTIPLICATOR.ToString(), new GUILayoutOption[0]), out Global.PERSON_THIRST_MULTIPLICATOR);
        GUILayout.Label("Tiredness", new GUILayoutOption[0]);
        float.TryParse(GUILayout.TextField(Global.PERSON_TIREDNESS_MULTIPLICATOR.ToString(), new GUILayoutOption[0]), out Global.PERSON_TIREDNESS_MULTIPLICATOR);
        GUILayout.Label("Happiness", new GUILayoutOption[0]);
        float.TryParse(GUILayout.TextField(Global.PERSON_HAPPINESS_MULTIPLICATOR.ToString(), new GUILayoutOption[0]), out Global.PERSON_HAPPINESS_MULTIPLICATOR);
        GUILayout.Label("Walkspeed", new GUILayoutOption[0]);
        float.TryParse(GUILayout.TextField(Global.PERSON_SPEED_MULTIPLICATOR.ToString(), new GUILayoutOption[0]), out Global.PERSON_SPEED_MULTIPLICATOR);
        GUILayout.Label("Weather", new GUILayoutOption[0]);
        if (GUILayout.Button("Toggle Rain", new GUILayoutOption[0]))
            GameController.Instance.park.weatherController.debugToggleRain();
        GUILayout.Label("Temperature", new GUILayoutOption[0]);
        // The temperature slider spans -15 to 30.
        float temperature = GUILayout.HorizontalSlider(GameController.Instance.park.weatherController.Temperature, -15f, 30f, new GUILayoutOption[0]);
        // The property is assigned only when the slider moved, so its setter does not run on every
        // GUI pass.
        if (temperature != GameController.Instance.park.weatherController.Temperature)
            GameController.Instance.park.weatherController.Temperature = temperature;
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        this.testNotification = GUILayout.TextField(this.testNotification, new GUILayoutOption[0]);
        if (GUILayout.Button("Notify", new GUILayoutOption[0]))
            Parkitect.UI.NotificationBar.Instance.addNotification(new Notification(this.testNotification, Notification.Type.DEFAULT, new Vector3?()), false);
        GUILayout.EndHorizontal();
        if (GUILayout.Button("Toggle Trees", new GUILayoutOption[0]))
        {
            this.treesEnabled = !this.treesEnabled;
            // Goes through every serialized object the controller returns and changes active state
            // only on TreeEntity instances.
            foreach (SerializedMonoBehaviour serializedObject in this.gameController.getSerializedObjects())
            {
                if (serializedObject is TreeEntity)
                    serializedObject.gameObject.SetActive(this.treesEnabled);
            }
        }
        if (GUILayout.Button("TestLandscape", new GUILayoutOption[0]))
            this.gameController.park.addTestLandscape();
    }

    public override string getName()
    {
        return "Debug Tools";
    }
}
