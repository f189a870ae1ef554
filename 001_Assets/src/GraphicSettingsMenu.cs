/*
 * Draws a debug window that toggles two effects on the main camera, looked up by component type
 * name and switched through MonoBehaviour.enabled.
 */
using UnityEngine;

public class GraphicSettingsMenu : DebugWindow
{
    protected override void drawUI()
    {
        MonoBehaviour tiltShift = (MonoBehaviour) Camera.main.GetComponent("TiltShiftHdr");
        tiltShift.enabled = GUILayout.Toggle(tiltShift.enabled, "Tilt Shift", new GUILayoutOption[0]);
        MonoBehaviour ssao = (MonoBehaviour) Camera.main.GetComponent("SSAOPro");
        ssao.enabled = GUILayout.Toggle(ssao.enabled, "SSAO", new GUILayoutOption[0]);
    }

    public override string getName()
    {
        return "Graphic Settings";
    }
}
