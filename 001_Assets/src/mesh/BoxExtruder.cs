/*
 * Extrudes a rectangular cross-section along a sequence of frames. Each extrude call adds two
 * vertices per enabled side; unless a strip has just started, it stitches them to the previous
 * sample's ring with two triangles per side. The ended flag separates strips: it starts true, so
 * the first call begins a strip (with an optional start cap), and end() adds the far cap and sets
 * the flag again. The last frame is kept for that cap, and totalLength drives the optional
 * repeating V coordinate.
 */
using UnityEngine;


public class BoxExtruder : Extruder {

	public float width { get; private set; }
	public float height { get; private set; }
	/// <summary>
	/// When set, extrude adds a cap facing -tangent at each strip start, and end() adds one facing
	/// +tangent.
	/// </summary>
	public bool closeEnds;
	/// <summary>
	/// Each enabled side contributes two vertices per sample; turning sides off shrinks the ring
	/// (see getVertCount).
	/// </summary>
	public bool closeTop = 	true;
	public bool closeRight = true;
	public bool closeBottom = true;
	public bool closeLeft = true;

	private bool ended = true;
	private Vector3 lastMiddlePoint;
	private Vector3 lastTangent;
	private Vector3 lastNormal;

	// REPEATABLE UVs
	private float totalLength;
	/// <summary>
	/// Sample count in the current strip; also gates the length accumulation.
	/// </summary>
	private int extrusions;
	private float uvLeft;
	private float uvRight;
	private float uvRepeatDistance;
	private float uvRepeatCount;

	public BoxExtruder (float width, float height) {
		this.width = width;
		this.height = height;
	}

	public BoxExtruder () {
	}

	public void setWidth(float width) {
		this.width = width;
	}

	public void setHeight(float height) {
		this.height = height;
	}

	/// <summary>
	/// Repeating UVs apply only when uvRepeatDistance &gt; 0: u is uvLeft or uvRight across each
	/// side, and v grows with distance along the strip.
	/// </summary>
	public void setUVRange(float uvLeft, float uvRight, float uvRepeatDistance, float uvRepeatCount) {
		this.uvLeft = uvLeft;
		this.uvRight = uvRight;
		this.uvRepeatDistance = uvRepeatDistance;
		this.uvRepeatCount = uvRepeatCount;
	}

	public override void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal) {
		extrude (middlePoint, tangent, normal, this.width, this.height);
	}

	public void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal, float width, float height) {
		// Distance is added before the reset below, so the gap between a previous strip's last
		// point and a new strip's first point is discarded.
		if(this.extrusions > 0) {
			this.totalLength += (middlePoint - this.lastMiddlePoint).magnitude;
		}

		if(this.ended) {
			this.totalLength = 0;
			this.extrusions = 0;
		}

		Vector3 crossVec = Vector3.Cross(normal, tangent).normalized;

		// Corners lie ±width/2 along the side vector and ±height/2 along the normal; the side
		// pairs then walk around them in order.
		Vector3 rightTop = middlePoint + crossVec * width / 2 - normal * height / 2;
		Vector3 rightBottom = middlePoint - crossVec * width / 2 - normal * height / 2;
		Vector3 leftBottom = middlePoint - crossVec * width / 2 + normal * height / 2;
		Vector3 leftTop = middlePoint + crossVec * width / 2 + normal * height / 2;

		if (this.ended && this.closeEnds) {
			this.vertices.Add (rightTop);
			this.vertices.Add (rightBottom);
			this.vertices.Add (leftBottom);
			this.vertices.Add (leftTop);

			normals.Add (-tangent);
			normals.Add (-tangent);
			normals.Add (-tangent);
			normals.Add (-tangent);

			uv.Add (this.uvCoord);
			uv.Add (this.uvCoord);
			uv.Add (this.uvCoord);
			uv.Add (this.uvCoord);

			// Two triangles over the four cap vertices, (0,2,3) and (0,1,2), counted from the
			// first cap vertex.
			indizes.Add (this.vertices.Count - 4);
			indizes.Add (this.vertices.Count - 2);
			indizes.Add (this.vertices.Count - 1);

			indizes.Add (this.vertices.Count - 4);
			indizes.Add (this.vertices.Count - 3);
			indizes.Add (this.vertices.Count - 2);
		}

		if (closeTop) {
			addVerts (rightTop, rightBottom);
			Vector3 normalTop = -Vector3.Cross (rightBottom - rightTop, tangent).normalized;
			normals.Add (normalTop);
			normals.Add (normalTop);
		}

		if (closeRight) {
			addVerts (rightBottom, leftBottom);
			Vector3 normalRight = Vector3.Cross (rightBottom - leftBottom, tangent).normalized;
			normals.Add (normalRight);
			normals.Add (normalRight);
		}

		if (closeBottom) {
			addVerts (leftBottom, leftTop);
			Vector3 normalBottom = Vector3.Cross (rightBottom - rightTop, tangent).normalized;
			normals.Add (normalBottom);
			normals.Add (normalBottom);
		}

		if (closeLeft) {
			addVerts (leftTop, rightTop);
			Vector3 normalLeft = -Vector3.Cross (rightBottom - leftBottom, tangent).normalized;
			normals.Add (normalLeft);
			normals.Add (normalLeft);
		}

		this.extrusions++;
		this.lastMiddlePoint = middlePoint;
		this.lastTangent = tangent;
		this.lastNormal = normal;
		this.ended = false;
	}

	/// <summary>
	/// Adds one side's pair for this sample. Inside a strip, it also adds two triangles joining the
	/// pair to the same side's pair from the previous sample, which sits vertCount vertices back.
	/// With all four sides on, vertCount is 8, so the new pair at Count-2 and Count-1 links to
	/// Count-10 and Count-9.
	/// </summary>
	private void addVerts(Vector3 v0, Vector3 v1) {
		int vertCount = getVertCount ();

		this.vertices.Add (v0);
		this.vertices.Add (v1);

		if (this.uvRepeatDistance > 0) {
			// Example: repeatDistance 2 and repeatCount 1.3 give round(2.6) = 3, so after 1 unit
			// of length v = 1 / 2 * 3 = 1.5.
			float yPos = this.totalLength / this.uvRepeatDistance * Mathf.RoundToInt(this.uvRepeatDistance * this.uvRepeatCount);
			uv.Add (new Vector2 (this.uvLeft, yPos));
			uv.Add (new Vector2 (this.uvRight, yPos));
		} else {
			uv.Add (this.uvCoord);
			uv.Add (this.uvCoord);
		}

		if (!this.ended) {
			indizes.Add (this.vertices.Count - vertCount - 2);
			indizes.Add (this.vertices.Count - 2);
			indizes.Add (this.vertices.Count - vertCount - 2 + 1);

			indizes.Add (this.vertices.Count - 2);
			indizes.Add (this.vertices.Count - 2 + 1);
			indizes.Add (this.vertices.Count - vertCount - 2 + 1);
		}
	}

	/// <summary>
	/// Vertices per sample ring: two for each enabled side, so 0 to 8.
	/// </summary>
	private int getVertCount() {
		int vertCount = 0;
		if(closeTop)
			vertCount += 2;
		
		if(closeRight)
			vertCount += 2;
		
		if(closeBottom)
			vertCount += 2;
		
		if(closeLeft)
			vertCount += 2;

		return vertCount;
	}

	/// <summary>
	/// Called when the extruding is finished
	/// </summary>
	public override void end() {
		// A second end() call, or one before any extrude, adds nothing.
		if(this.ended)
			return;

		// The cap uses the stored last frame and the stored width and height, even if the
		// five-argument extrude was given other sizes. Its triangles wind opposite to the start
		// cap.
		if (this.closeEnds) {
			Vector3 crossVec = Vector3.Cross(lastNormal, lastTangent).normalized;

			Vector3 rightTop = lastMiddlePoint + crossVec * width / 2 - lastNormal * height / 2;
			Vector3 rightBottom = lastMiddlePoint - crossVec * width / 2 - lastNormal * height / 2;
			Vector3 leftBottom = lastMiddlePoint - crossVec * width / 2 + lastNormal * height / 2;
			Vector3 leftTop = lastMiddlePoint + crossVec * width / 2 + lastNormal * height / 2;

			this.vertices.Add (rightTop);
			this.vertices.Add (rightBottom);
			this.vertices.Add (leftBottom);
			this.vertices.Add (leftTop);

			normals.Add (lastTangent);
			normals.Add (lastTangent);
			normals.Add (lastTangent);
			normals.Add (lastTangent);

			uv.Add (this.uvCoord);
			uv.Add (this.uvCoord);
			uv.Add (this.uvCoord);
			uv.Add (this.uvCoord);

			indizes.Add (this.vertices.Count - 4);
			indizes.Add (this.vertices.Count - 1);
			indizes.Add (this.vertices.Count - 2);

			indizes.Add (this.vertices.Count - 4);
			indizes.Add (this.vertices.Count - 2);
			indizes.Add (this.vertices.Count - 3);
		}
	
		this.ended = true;
	}
}
