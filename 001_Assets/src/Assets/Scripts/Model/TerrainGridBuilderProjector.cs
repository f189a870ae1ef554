/*
 * Drives a Light used to project the terrain grid. Its intensity follows the settings' grid line
 * intensity, doubled while high intensity is on. Its cookie size shrinks as the subdivision grows.
 * Its GameObject stays active only while isEnabled returns true, and each setter calls
 * updateEnabledState to reapply both the activity and the intensity.
 */
using UnityEngine;

public class TerrainGridBuilderProjector : MonoBehaviour {
    public float gridSubdivision { get; private set; }

    protected Light light;

    protected bool highIntensityEnabled;
    protected bool currentlyEnabled;

    private void Awake() {
        gridSubdivision = 1f;
        light = GetComponent<Light>();
        // Applying the setting once here means the light is correct before any change event
        // arrives.
        onGridLinesIntensityChanged();

        InternalEventManager.Instance.OnGridLinesIntensityChanged += onGridLinesIntensityChanged;
        updateEnabledState();
    }

    private void OnDestroy() {
        if(GameController.Instance.isQuittingGame)
            return;

        InternalEventManager.Instance.OnGridLinesIntensityChanged -= onGridLinesIntensityChanged;
    }

    private void onGridLinesIntensityChanged() {
        // Sets the base intensity even while high intensity is on, until updateEnabledState runs
        // again.
        light.intensity = Settings.Instance.gridLineIntensity;
    }

    public void setGridSubdivision(float gridSubdivision) {
        this.gridSubdivision = gridSubdivision;
        // A subdivision of 2 gives cookie size 0.5, so the projected cells are half as wide.
        light.cookieSize = 1.0f / gridSubdivision;
    }

    public void setHighIntensityEnabled(bool enabledFromBuilder) {
        highIntensityEnabled = enabledFromBuilder;
        updateEnabledState();
    }

    public void setCurrentlyEnabled(bool currentlyEnabled) {
        this.currentlyEnabled = currentlyEnabled;
        updateEnabledState();
    }

    protected void updateEnabledState() {
        // isEnabled is virtual, so subclasses can add further conditions that keep the grid
        // visible.
        gameObject.SetActive(isEnabled());

        if(highIntensityEnabled) {
            light.intensity = Settings.Instance.gridLineIntensity * 2f;
        } else {
            light.intensity = Settings.Instance.gridLineIntensity;
        }
    }

    protected virtual bool isEnabled() {
        return currentlyEnabled || highIntensityEnabled;
    }
}
