/*
 * Draws a plain 0.6 by 0.15 box along the raw track curve and uses that same box for both the
 * visible and the collision mesh. After extrusion it tints lift hills black and stations green.
 */
using UnityEngine;

public class DebugMeshGenerator : MeshGenerator {

	private BoxExtruder boxExtruder;

	public DebugMeshGenerator () : base () {
	}

	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare (trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer> ().sharedMaterial = material;

		float w = 0.6f;
		this.boxExtruder = new BoxExtruder (w, w / 4);
		this.buildVolumeMeshExtruder = new BoxExtruder (w, w / 4);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		Vector3 midPoint = trackSegment.getPoint(t, 0);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		// The normal is negated, and the point is taken straight from the curve without the track
		// pivot adjustment.
		this.boxExtruder.extrude(midPoint, tangent, -normal);
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion(trackSegment, putMeshOnGO);

		// The station check runs second, so a segment that is both ends up green. Using material
		// gives this renderer its own tinted copy.
		if(trackSegment.isLifthill) {
			putMeshOnGO.GetComponent<Renderer> ().material.color = Color.black;
		}
		if(trackSegment is Station) {
			putMeshOnGO.GetComponent<Renderer> ().material.color = Color.green;
		}
	}

	public override Mesh getMesh (GameObject putMeshOnGO) {
		return this.boxExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh (GameObject putMeshOnGO) {
		return this.boxExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder () {
		return this.buildVolumeMeshExtruder;
	}

	public override float trackOffsetY () {
		return 0f;
	}

	protected override float railHalfHeight () {
		return 0f;
	}
}
