/*
 * Draws a flat ribbon mesh along a smoothed curve through points added with addPoint, with arrow
 * sprites along it. draw first destroys the old arrows and works out two control points around
 * each interior point. It then extrudes a quadratic piece at each end and cubic Segment pieces in
 * between through PlaneExtruder, and assigns the resulting mesh. clear only empties the point
 * list; the mesh and arrows change on the next draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BezierPath : MonoBehaviour
{
	public GameObject arrowSpriteGO;
	public Material material;
	public Material materialInstance { get; private set; }
	
	public float smoothing = 0.5f;
	public float lineWidth = 0.1f;
	public Color color;

	private List<Vector3> points = new List<Vector3>();
	private List<GameObject> arrows = new  List<GameObject>();
	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;

	void Awake()
	{
		meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshFilter = gameObject.AddComponent<MeshFilter>();

		// A per-instance copy, so setting the color in draw never changes the shared material
		// asset.
		materialInstance = Instantiate(material);
	}

	public void addPoint(Vector3 point)
	{
		points.Add(point);
	}

	public void clear()
	{
		points.Clear();
	}

	public void draw()
	{
		materialInstance.color = color;

		for(int i = arrows.Count - 1; i >= 0; i--)
		{
			Destroy(arrows[i]);
		}

		arrows.Clear();

		// With fewer than two points, draw removes the arrows but returns before replacing the
		// mesh.
		if(points.Count < 2)
			return;

		PlaneExtruder extruder = new PlaneExtruder(lineWidth);
		extruder.setUVRange(0f, 1f, 1f, 1f);

		// With exactly two points the band is a straight line, with an arrow at each end.
		if(points.Count <= 2)
		{
			extruder.extrude(points[0], points[1] - points[0], Vector3.down);
			extruder.extrude(points[1], points[1] - points[0], Vector3.down);

			addArrow(points[0], points[1] - points[0], Vector3.down);
			addArrow(points[1], points[1] - points[0], Vector3.down);
		}
		else
		{
			List<Vector3> controlPoints = new List<Vector3>();
			// Gives 2*(n-2) control points; index 2k lies before point k+1 and index 2k+1 after
			// it, parallel to the line from points[i] to points[i+2]. With smoothing 0.5 and
			// neighbor distances 1 and 3, ratio1 = 0.125 and ratio2 = 0.375. The control point is
			// pulled less toward the nearer neighbor.
			for(int i = 0; i < points.Count - 2; i++)
			{
				float length1 = Vector3.Distance(points[i], points[i+1]);
				float length2 = Vector3.Distance(points[i+1], points[i+2]);
				float ratio1 = smoothing * length1/(length1+length2);
				float ratio2 = smoothing - ratio1;

				controlPoints.Add(points[i+1] + ratio1 * (points[i]-points[i+2]));
				controlPoints.Add(points[i+1] - ratio2 * (points[i]-points[i+2]));
			}
			
			List<Segment> segments = new List<Segment>();
			// Segment i runs from points[i] to points[i+1], using the control point after point i
			// (2i-1) and the one before point i+1 (2i). With three points this loop adds nothing
			// and only the two end pieces are drawn.
			for(int i = 1; i < points.Count - 2; i++)
			{
				Segment segment = new Segment();
				segment.p0 = points[i];
				segment.p1 = controlPoints[2*i-1];
				segment.p2 = controlPoints[2*i];
				segment.p3 = points[i+1];
				segments.Add(segment);
			}

			//BEGIN
			//the first segment with 1 control point
			for (int i = 0; i < 10; i++)
			{
				float t = (float)i/10f;
				float oneMinusT = 1f - t;
				Vector3 p0 = points[0];
				Vector3 p1 = controlPoints[0];
				Vector3 p2 = points[1];
				Vector3 point = oneMinusT * oneMinusT * p0 + 2.0f * oneMinusT * t * p1 + t * t * p2;
				Vector3 tangent = 2 * oneMinusT * (p1 - p0) + 2 * t * (p2 - p1);

				extruder.extrude(point, tangent, Vector3.down);

				if(i == 0)
					addArrow(point, tangent, Vector3.down);
			}
			
			//MIDDLE
			//in-between segments with 2 control points
			foreach(Segment segment in segments)
			{
				for (int i = 0; i < 10; i++)
				{
					float t = (float)i/10f;
					Vector3 point = segment.getPoint(t);
					Vector3 tangent = segment.getTangentPoint(t);

					extruder.extrude(point, tangent, Vector3.down);

					if(i == 0)
						addArrow(point, tangent, Vector3.down);
				}
			}	

			// the last segment with 1 control point
			for (int i = 0; i <= 10; i++)
			{
				float t = (float)i/10f;
				float oneMinusT = 1f - t;
				Vector3 p0 = points[points.Count - 2];
				Vector3 p1 = controlPoints[controlPoints.Count - 1];
				Vector3 p2 = points[points.Count - 1];
				Vector3 point = oneMinusT * oneMinusT * p0 + 2.0f * oneMinusT * t * p1 + t * t * p2;
				Vector3 tangent = 2 * oneMinusT * (p1 - p0) + 2 * t * (p2 - p1);

				extruder.extrude(point, tangent, Vector3.down);
				
				if(i == 0 || i == 10)
					addArrow(point, tangent, Vector3.down);
			}
			//END
		}

		meshRenderer.sharedMaterial = materialInstance;
		// Points are in world space, so the mesh is built through worldToLocalMatrix to sit
		// correctly under this transform.
		meshFilter.mesh = extruder.getMesh(transform.worldToLocalMatrix);
	}

	/// <summary>
	/// Does nothing when no arrow prefab is set. Each arrow faces along the tangent with down as
	/// its up vector and takes the path color.
	/// </summary>
	private void addArrow(Vector3 position, Vector3 tangent, Vector3 normal)
	{
		if(arrowSpriteGO == null)
			return;

		GameObject arrow = Instantiate(arrowSpriteGO);
		arrow.transform.parent = transform;
		arrow.transform.position = position;
		arrow.transform.rotation = Quaternion.LookRotation(tangent, normal);

		SpriteRenderer spriteRenderer = arrow.GetComponentInChildren<SpriteRenderer>();
		spriteRenderer.color = color;
		
		arrows.Add(arrow);
	}
}

/// <summary>
/// A cubic Bezier segment: getPoint uses the Bernstein form and getTangentPoint the normalized
/// derivative.
/// </summary>
struct Segment
{
	public Vector3 p0, p1, p2, p3;

	public Vector3 getPoint(float t)
	{
		float oneMinusT = 1f - t;

		return oneMinusT * oneMinusT * oneMinusT * p0 +
		3f * oneMinusT * oneMinusT * t * p1 +
		3f * oneMinusT * t * t * p2 +
		t * t * t * p3;
	}

	public Vector3 getTangentPoint(float t)
	{
		Vector3 a = 3f * (p1 - p0);
		Vector3 b = 3f * (p2 - p1);
		Vector3 c = 3f * (p3 - p2);

		float oneMinusT = 1f - t;
		return (oneMinusT * oneMinusT * a + 2f * oneMinusT * t * b + t * t * c).normalized;
	}
}
