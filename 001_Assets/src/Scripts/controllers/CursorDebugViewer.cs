/*
 * While Global.DRAW_COORDS_AT_MOUSE is set, draws a text box next to the cursor. It shows the
 * world point under the cursor, its rounded coordinates, debug details of the object there, the
 * last left-click point and the screen position. Clicks are also recorded inside OnGUI, after the
 * flag check, so they are tracked only while the flag is set.
 */
using UnityEngine;

// Draws the mouse cursor position as overlay
public class CursorDebugViewer : MonoBehaviour
{
    private Vector3 mouseDown;

    private void OnGUI()
    {
        if (!Global.DRAW_COORDS_AT_MOUSE)
        {
            return;
        }

        GUIStyle style = new GUIStyle(GUI.skin.textField);
        
        // Set text colour
        style.normal.textColor = Color.white;

        // Set text size
        style.fontSize = 10;

        if (Global.DRAW_COORDS_AT_MOUSE)
        {
            // Cast ray to mouse point
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // The readout hits layers 9 and 12, while the click recording below hits only layer
            // 12.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, (1 << 9) | (1 << 12)))
            {
                // In the terrain line, x and z are truncated toward zero and y is rounded, so
                // (3.7, 1.6, -2.3) shows as 3:2:-2.
                Vector3 pos = hit.point;

                // Draw debug info for the mouse
                string debugInfo = pos.ToString("F2") + "\nTerrain: " + (int)pos.x + ":" + Mathf.RoundToInt(pos.y) + ":" + (int)pos.z;
                debugInfo += retrieveObjectDebugInfo();

                debugInfo += "\n\nLast MouseDown\n";
                debugInfo += mouseDown.ToString("F2") + "\nTerrain: " + (int)mouseDown.x + ":" + Mathf.RoundToInt(mouseDown.y) + ":" + (int)mouseDown.z;

                debugInfo += "\n\nScreen Position\n";
                debugInfo += Input.mousePosition.x + ":" + Input.mousePosition.y;

                Rect textBoxSize = GUILayoutUtility.GetRect(new GUIContent(debugInfo), style);
                textBoxSize.x = Input.mousePosition.x + 15;
                // GUI space counts y from the top while Input.mousePosition counts from the
                // bottom, hence the flip. The box sits 15 pixels right of and below the cursor.
                textBoxSize.y = Screen.height - Input.mousePosition.y + 15;

                if (textBoxSize.y + textBoxSize.height > Screen.height)
                {
                    // Shifts the box back inside the screen: with a screen height of 1080, mouse y
                    // at 100 and a box height of 200, y goes from 995 to 880.
                    textBoxSize.y -= (textBoxSize.y + textBoxSize.height) - Screen.height;
                }
                if (textBoxSize.x + textBoxSize.width > Screen.width)
                {
                    textBoxSize.x -= (textBoxSize.x + textBoxSize.width) - Screen.width;
                }
                
                GUI.Label(textBoxSize, debugInfo, style);
            }
        }

        // Record mouse down position
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 12))
            {
                mouseDown = hit.point;
            }
        }
    }

    private string retrieveObjectDebugInfo()
    {
        string debugInfo = string.Empty;
        Utility.ObjectBelowMouseInfo info = Utility.getObjectBelowMouse();

        // Objects without debug info fall back to the park block at the hit position.
        if (info.hitSomething && !(info.hitObject is IExtractDebugInfo))
        {
            info.hitObject = GameController.Instance.park.blockData.getBlock(info.hitPosition);
            info.hitSomething = info.hitObject != null;
        }

        if (info.hitSomething && info.hitObject is IExtractDebugInfo)
        {
            debugInfo += "\n\n" + info.hitObject.getName() + "\n";
            debugInfo += (info.hitObject as IExtractDebugInfo).getDebugInfo();
        }
        return debugInfo;
    }
}
