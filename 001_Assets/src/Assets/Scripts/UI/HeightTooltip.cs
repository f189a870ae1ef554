/*
 * Height readout tooltip that appears only while the mouse is near it. When canScale is set, the
 * tooltip grows toward full size within 50 pixels of its anchor and shrinks toward zero otherwise.
 * Its upward screen offset shrinks to almost nothing along with it. The base Update runs last, so
 * it sees this frame's scale and offset.
 */
using UnityEngine;

namespace  Parkitect.UI
{
    public class HeightTooltip : WorldTooltip
    {
	    private float mouseScale;
	    private float offsetDistance;

	    public bool canScale = true;

	    protected override void Awake()
	    {
		    base.Awake();

		    screenOffset = Vector3.up * 20.0f;
	    }

	    protected override void Start()
	    {
		    base.Start();

		    // Stores the offset length that Awake set (20 pixels), so it can be restored after the
		    // offset has been shrunk.
		    offsetDistance = screenOffset.magnitude;
	    }

	    public void enableButHide()
	    {
		    targetScale = Vector3.zero;
		    // The tooltip becomes active at once but starts at zero scale, so it stays invisible
		    // until the mouse comes near.
		    showInstantly();
	    }

	    protected override void Update()
	    {
		    if (canScale)
		    {
			    float mouseSqrDistance =
				    ((Vector2)Input.mousePosition -
				     (Vector2)Camera.main.WorldToScreenPoint(worldPosition)).sqrMagnitude;


			    // Compares squared distances with 50² to avoid a square root, which makes the
			    // trigger radius 50 pixels.
			    if (mouseSqrDistance < 50.0f * 50.0f)
				    mouseScale = 1;
			    else
				    mouseScale = 0;

			    targetScale = Vector3.Lerp(targetScale, Vector3.one * mouseScale, Time.unscaledDeltaTime * 5);

			    // Scale is left alone while the base class is animating, so its animation is not
			    // overridden.
			    if (!isAnimating)
				    transform.localScale = targetScale;

			    // The floor of 0.01 keeps the offset from becoming zero, because normalized on a
			    // zero vector would lose the direction for later frames.
			    screenOffset = Mathf.Max(0.01f, mouseScale) * offsetDistance * screenOffset.normalized;
		    }
		    else
		    {
                targetScale = Vector3.one;
			    transform.localScale = targetScale;

				screenOffset = offsetDistance * screenOffset.normalized;
		    }

		    base.Update();
	    }
    }
}
