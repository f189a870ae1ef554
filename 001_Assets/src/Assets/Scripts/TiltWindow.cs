/*
 * Tilts the object a few degrees toward the mouse. The cursor's offset from screen centre is
 * scaled to -1..1 per axis and eased into mRot, and the tilt is applied on top of the rotation
 * captured in Start.
 */
using UnityEngine;

public class TiltWindow : MonoBehaviour 
{
    /// <summary>
    /// Maximum tilt in degrees: x is the yaw reached at the left or right screen edge, y is the
    /// pitch reached at the top or bottom edge.
    /// </summary>
    public Vector2 range = new Vector2(5f, 3f);

    Transform mTrans;
    Quaternion mStart;
    Vector2 mRot = Vector2.zero;

    void Start ()
    {
        mTrans = transform;
        mStart = mTrans.localRotation;
    }
    
    void Update ()
    {
        Vector3 mp = Input.mousePosition;
        float halfWidth = Screen.width * 0.5f;
        float halfHeight = Screen.height * 0.5f;
        float x = Mathf.Clamp((mp.x - halfWidth) / halfWidth, -1f, 1f);
        float y = Mathf.Clamp((mp.y - halfHeight) / halfHeight, -1f, 1f);
        // Eases a fraction of deltaTime*5 toward the target each frame, so the tilt settles
        // smoothly instead of snapping.
        mRot = Vector2.Lerp(mRot, new Vector2(x, y), Time.deltaTime * 5f);
        mTrans.localRotation = mStart * Quaternion.Euler(-mRot.y * range.y, mRot.x * range.x, 0f);
    }
}
