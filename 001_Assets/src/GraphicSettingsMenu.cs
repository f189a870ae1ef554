using UnityEngine;

public class GraphicSettingsMenu : DebugWindow
{
    protected override void drawUI()
    {
        MonoBehaviour component1 = (MonoBehaviour) Camera.main.GetComponent("TiltShiftHdr");
        component1.enabled = GUILayout.Toggle(component1.enabled, "Tilt Shift", new GUILayoutOption[0]);
        MonoBehaviour component2 = (MonoBehaviour) Camera.main.GetComponent("SSAOPro");
        component2.enabled = GUILayout.Toggle(component2.enabled, "SSAO", new GUILayoutOption[0]);
    }

    public override string getName()
    {
        return "Graphic Settings";
    }
}
