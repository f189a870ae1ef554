/*
 * Adds a generated "Instance" child and bounding-box helpers on top of Support, and provides the
 * default build. That build makes a thin support-layer box from the pillar's position down to
 * bottom, plus optional base and top prefabs. createInstanceObject replaces any earlier Instance
 * object, so each build starts with no generated content, and subclasses attach their meshes and
 * bounding volumes to instance.
 */
using UnityEngine;

public class SupportPillar : Support
{
    [System.NonSerialized]
    public Vector3 origin;

    public enum TrackShape
    {
        STRAIGHT = 0,
        CURVE_LEFT = 1,
        CURVE_RIGHT = 2,
    }

    protected GameObject instance;

    /// <summary>
    /// The box hangs below its anchor. For top.y 5 and bottom.y 2, height is 3, the centre is 1.5
    /// below the anchor and the size is width by 3 by width, so after setPosition(top) it spans y 5
    /// down to 2.
    /// </summary>
    protected Bounds getBounds (Vector3 top, Vector3 bottom, float width)
    {
        float height = top.y - bottom.y;
        return new Bounds ()
        {
            center = -Vector3.up * height / 2.0f,
            size = new Vector3 (width, height, width)
        };
    }
    
    /// <summary>
    /// Reads the bottom field, so the foot position must already be set.
    /// </summary>
    protected BoundingBox addBoundingBox (Vector3 top, float width)
    {
        return addBoundingBox (top, getBounds (top, bottom, width));
    }

    protected BoundingBox addBoundingBox (Vector3 top, Bounds bounds)
    {
        BoundingBox boundingBox = instance.AddComponent<BoundingBox> ();
        boundingBox.setManuallyPositioned ();
        boundingBox.layers = BoundingVolume.Layers.Support;
        boundingBox.setBounds (bounds);
        boundingBox.setPosition (top, Quaternion.identity);
        boundingVolumes.Add (boundingBox);
        return boundingBox;
    }

    protected override void createInstanceObject ()
	{
		if (instance != null)
		{
			// Destroy only takes effect later in the frame. Detaching the old object now removes
			// it from this transform's children immediately.
			Destroy (instance);
			instance.transform.parent = null;
		}

		instance = new GameObject ("Instance");
		instance.transform.parent = transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;
        instance.isStatic = true;
    }

    protected override void build ()
    {
        base.build();

        // Adds a box 0.1 wide from the pillar's world position down to bottom.
        addBoundingBox(transform.position, 0.1f);

        if (supportBaseGO != null)
        {
            GameObject newBaseGO = (GameObject)Instantiate(supportBaseGO);
            newBaseGO.transform.parent = transform;
            newBaseGO.transform.localPosition = Vector3.zero;
            // Starts at local zero and moves down by the drop to bottom along local axes. This
            // puts the base at bottom's height while the pillar is unrotated.
            newBaseGO.transform.Translate(0.0f, -(transform.position.y - bottom.y), 0.0f);
            newBaseGO.transform.up = Vector3.up;
        }

        if (supportTopGO != null)
        {
            GameObject newTopGO = (GameObject)Instantiate(supportTopGO);
            newTopGO.transform.parent = transform;
            newTopGO.transform.localPosition = Vector3.zero;
            newTopGO.transform.localRotation = Quaternion.identity;
        }
    }
}
