/*
 * Draws one triangle on a UI canvas with its tip on a given world point and its base centred on
 * this rect's pivot. Awake builds the mesh and adds a CanvasRenderer once. Each setPointTo call
 * moves the tip and rebuilds the base. A call made before Awake does nothing, because the mesh
 * does not exist yet.
 */
using UnityEngine;

namespace Parkitect.UI {
public class UIEdgeArrow : MonoBehaviour {
	public Material arrowMaterial;

	private CanvasRenderer canvasRenderer;
	private GameObject arrowGameObject;
	private Vector3[] vertices = new Vector3[3];
	private Vector3 pointTo = Vector3.zero;
	private float arrowWidth;
	private RectTransform rectTransform;
	private RectTransform parentRectTransform;
	private Mesh mesh;

	private void Awake() {
		this.mesh = new Mesh();
		this.mesh.MarkDynamic();

		this.rectTransform = this.GetComponent<RectTransform>();
		if (this.gameObject.transform.parent != null) {
			this.parentRectTransform = this.gameObject.transform.parent.GetComponent<RectTransform>();
		}

		// The base width is read once from the rect's designed width, so later changes to the
		// rect's size are not picked up.
		this.arrowWidth = this.rectTransform.sizeDelta.x;

		this.canvasRenderer = this.gameObject.AddComponent<CanvasRenderer>();

		// This starting shape points straight up by one unit; render replaces all three vertices.
		this.vertices[0] = new Vector3(-arrowWidth / 2.0f, 0f, 0f);
		this.vertices[1] = new Vector3(arrowWidth / 2, 0f, 0f);
		this.vertices[2] = new Vector3(0f, 1f, 0f);

		this.mesh.vertices = vertices;
		this.mesh.triangles = new int[]{ 0, 1, 2 };
		this.mesh.uv = new Vector2[]{ new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0) };

		this.canvasRenderer.SetMaterial(this.arrowMaterial, null);
		this.canvasRenderer.SetMesh(this.mesh);

		// HACK:
		// Adding the CanvasRenderer component apparently messes up the lists in the parent canvas.
		// Since this is done after the parent canvas was initialized, its list needs updating.
		// Probably there is a better way to do this, but this works.
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// The mesh was created in code and belongs to no asset, so it is destroyed here to free it.
	/// </summary>
	private void OnDestroy() {
		if (this.mesh != null) {
			Destroy(this.mesh);
		}
	}

	public void setPointTo(Vector3 pointTo) {
		this.pointTo = pointTo;
		this.render();
	}

	private void render() {
		if (this.mesh == null) {
			return;
		}

		float width = this.arrowWidth;
		if (this.parentRectTransform != null) {
			// Limited to the parent's width: an arrow 20 wide inside a parent 10 wide gets a base
			// of 10.
			width = Mathf.Min(width, this.parentRectTransform.sizeDelta.x);
		}

		vertices[2] = this.rectTransform.InverseTransformPoint(this.pointTo);
		// The base runs perpendicular to the tip direction within the rect plane. For an unrotated
		// rect, forward is (0,0,1), so a tip at (0,100,0) gives upVec (1,0,0) and, with width 10,
		// base corners at (5,0,0) and (-5,0,0).
		Vector3 upVec = Vector3.Cross(vertices[2], this.rectTransform.forward).normalized;
		vertices[0] = upVec * width / 2;
		vertices[1] = -upVec * width / 2;
		this.mesh.vertices = vertices;
		this.canvasRenderer.SetMesh(this.mesh);
	}

	public void setColor(Color color) {
		this.canvasRenderer.GetMaterial().color = color;
	}
}
}
