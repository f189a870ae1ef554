/*
 * Builds tunnel geometry around the stretches of a track segment where the tunnel's cross-section
 * touches terrain or water. prepare sizes an outer profile and an inward-facing inner profile from
 * the ride's mesh generator, and records whether t = 0 is above ground. sampleAt is then called
 * with increasing t. It walks ahead in 0.5-unit steps, narrows each surface crossing down to about
 * 0.05 units, extrudes tunnel slices while underground, and places a frame object at each entrance
 * and exit. afterMeshGeneration merges both extruders into a mesh on a child "Tunnel" object.
 * lastT and aboveGround carry the progress between calls.
 */
using UnityEngine;

public class TunnelMeshGenerator:ScriptableObject {
	ShapeExtruder tunnelExtruder;
	ShapeExtruder tunnelInsideExtruder;

	/// <summary>
	/// Holds the state of the last sample point. A change in this value marks a tunnel entrance or
	/// exit.
	/// </summary>
	bool aboveGround = true;
	/// <summary>
	/// lastT is the highest t already handled. It is the lower bound for the crossing search and
	/// the start of the next distance step.
	/// </summary>
	float lastT;

	GameObject tunnelGO;

	public virtual void prepare(TrackSegment4 trackSegment) {
		tunnelGO = null;

		float tunnelWidth = trackSegment.track.TrackedRide.meshGenerator.getTunnelWidth();
		float tunnelHeight = trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight();

		// The outer shell is 0.055 larger in each dimension than the inner one, which gives the
		// wall its thickness.
		float extWidth = tunnelWidth+0.055f;
		float extHeight = tunnelHeight+0.055f;

		// Each corner is cut at 93% of the half-size, giving an eight-point profile. For example,
		// a width of 1.65 gives an outer width of 1.705, and the top edge then runs to x =
		// ±0.792825.
		float bevelRatio = 0.93f;

		tunnelExtruder = new ShapeExtruder();
		tunnelExtruder.setShape(new Vector3[]{new Vector3(-extWidth/2*bevelRatio, extHeight/2, 0f),
			new Vector3(extWidth/2*bevelRatio, extHeight/2, 0f),
			new Vector3(extWidth/2, extHeight/2*bevelRatio, 0f),
			new Vector3(extWidth/2, -extHeight/2*bevelRatio, 0f),
			new Vector3(extWidth/2*bevelRatio, -extHeight/2, 0f),
			new Vector3(-extWidth/2*bevelRatio, -extHeight/2, 0f),
			new Vector3(-extWidth/2, -extHeight/2*bevelRatio, 0f),
			new Vector3(-extWidth/2, extHeight/2*bevelRatio, 0f),
		}, false);
		tunnelExtruder.setUV(0, 7);

		tunnelInsideExtruder = new ShapeExtruder();
		tunnelInsideExtruder.setShape(new Vector3[]{new Vector3(-tunnelWidth/2*bevelRatio, tunnelHeight/2, 0f),
			new Vector3(tunnelWidth/2*bevelRatio, tunnelHeight/2, 0f),
			new Vector3(tunnelWidth/2, tunnelHeight/2*bevelRatio, 0f),
			new Vector3(tunnelWidth/2, -tunnelHeight/2*bevelRatio, 0f),
			new Vector3(tunnelWidth/2*bevelRatio, -tunnelHeight/2, 0f),
			new Vector3(-tunnelWidth/2*bevelRatio, -tunnelHeight/2, 0f),
			new Vector3(-tunnelWidth/2, -tunnelHeight/2*bevelRatio, 0f),
			new Vector3(-tunnelWidth/2, tunnelHeight/2*bevelRatio, 0f),
		}, false);
		tunnelInsideExtruder.setUV(0, 7);
		// The inner shell faces inward so the tunnel is seen from inside.
		tunnelInsideExtruder.setInverted(true);

		lastT = 0f;
		aboveGround = isAboveGround(trackSegment, 0f);
	}

	public virtual void sampleAt(TrackSegment4 trackSegment, float t) {
		// Blueprint segments, and segments marked not to render tunnels, get no tunnel geometry
		// and no frames.
		if(!trackSegment.isBlueprint && !trackSegment.dontRenderTunnels) {
			float sampleDistanceApart = 0.5f;
			float sampleDistance = trackSegment.getDistanceForT(lastT) + sampleDistanceApart;
			float sampleT = trackSegment.getTForDistance(sampleDistance);
			int iterationSafety = 0;
			// The step distance is never re-read from lastT inside the loop, even when a crossing
			// search moves lastT. Steps stay on a fixed 0.5 spacing from the first one.
			while(sampleT < t) {
				bool newAboveGround = isAboveGround(trackSegment, sampleT);
				// The search runs only when a step lands on the other side of the surface. Steps
				// on the same side cost one ground test each.
				if(newAboveGround != aboveGround) {
					sampleTunnelLookingForEndpoints(trackSegment, sampleT);
				}

				sampleDistance += sampleDistanceApart;
				sampleT = trackSegment.getTForDistance(sampleDistance);

				++iterationSafety;
				// 500 steps cover about 250 units of track. The loop stops with an error log after
				// that.
				if(iterationSafety > 500) {
					Debug.LogError("Too many iterations!");
					break;
				}
			}
			// The requested t is always sampled last, so lastT reaches t unless t is below it.
			sampleTunnelLookingForEndpoints(trackSegment, t);
		}
	}

	void sampleTunnelLookingForEndpoints(TrackSegment4 trackSegment, float t) {
		// Points at or behind the current progress are ignored. This keeps extrusion moving
		// forward only.
		if(t < lastT) return;

		bool newAboveGround = isAboveGround(trackSegment, t);
		float t1 = t;
		int iterationSafety = 0;
		// This is a bisection between lastT and t1 that stops once they are within 0.05 units of
		// track distance. When a midpoint is on the old side, lastT moves up to it and t1 restarts
		// from t. For example, with a crossing at 0.3 of a unit-length stretch, the tests go 0.5
		// (other side), then 0.25 (same side, so lastT becomes 0.25), then again from 1.
		while(newAboveGround != aboveGround && trackSegment.getDistanceForT(t1) - trackSegment.getDistanceForT(lastT) > 0.05f) {
			t1 = lastT+(t1-lastT)/2;
			newAboveGround = isAboveGround(trackSegment, t1);
			if(newAboveGround == aboveGround)  {
				lastT = t1;
				t1 = t;
				// Forcing the flag keeps the loop running after the bounds reset, since t is known
				// to be on the other side.
				newAboveGround = !aboveGround;
			}
			
			++iterationSafety;
			if(iterationSafety > 500) {
				Debug.LogError("Too many iterations!");
				break;
			}
		}

		// The crossing point is extruded before t so the tunnel reaches the exact boundary.
		if(t1 != t) {
			sampleTunnelAt(trackSegment, t1);
		}
		sampleTunnelAt(trackSegment, t);
	}

	void sampleTunnelAt(TrackSegment4 trackSegment, float t) {
		bool newAboveGround = isAboveGround(trackSegment, t);

		// Slices are extruded while underground, and once more at the first point back above
		// ground. That extra slice closes the tunnel at the exit.
		if(!newAboveGround || (newAboveGround && !aboveGround)) {
			extrudeTunnelAt(trackSegment, t);
		}
		
		if(newAboveGround != aboveGround) {
			float tunnelStart = t;
			// On entry the frame goes at lastT, the last point still outside. On exit it goes at
			// the current point.
			if(!newAboveGround && aboveGround)
				tunnelStart = lastT;
			
			Vector3 normal = trackSegment.getNormal(tunnelStart);
			Vector3 p = trackSegment.track.TrackedRide.meshGenerator.getTunnelBottom(trackSegment.getPoint(tunnelStart), normal);
			Vector3 tangent = trackSegment.getTangentPoint(tunnelStart);

			// tunnelGO already exists here because the extrusion above runs on both entry and exit
			// before the frame is placed.
			GameObject tunnelRing = GameObject.Instantiate(AssetManager.Instance.tunnelFrameGO) as GameObject;
			tunnelRing.transform.parent = tunnelGO.transform;
			tunnelRing.transform.localScale = new Vector3(trackSegment.track.TrackedRide.meshGenerator.getTunnelWidth(), trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight(), 1f);
			tunnelRing.transform.position = p;
			// Exit frames are turned to face back along the track.
			int dir = 1;
			if(newAboveGround && !aboveGround)
				dir = -1;
			tunnelRing.transform.rotation = Quaternion.LookRotation(tangent*dir, -normal*trackSegment.track.TrackedRide.meshGenerator.getInverted());
		}

		
		// Ending both extruders at an exit lets a later entrance in the same segment start a
		// separate tube.
		if(newAboveGround && !aboveGround) {
			tunnelInsideExtruder.end();
			tunnelExtruder.end();
		}

		aboveGround = newAboveGround;
	}

	/// <summary>
	/// Tests four corners of the tunnel box: sideways ±half the tunnel width, at the sample bottom
	/// and one tunnel height away. If any corner is below the terrain surface or the water level,
	/// the point counts as underground. Corners over no terrain patch are skipped.
	/// </summary>
	bool isAboveGround(TrackSegment4 trackSegment, float t) {
		Vector3 normal = trackSegment.getNormal(t);

		Vector3 box0 = trackSegment.track.TrackedRide.meshGenerator.getTunnelSampleBottom(trackSegment.getPoint(t), normal);
		
		Vector3 tangent = trackSegment.getTangentPoint(t);
		Vector3 adjTangent = Vector3.Cross(normal, tangent).normalized;
		
		Vector3 box1 = box0+adjTangent*trackSegment.track.TrackedRide.meshGenerator.getTunnelWidth()/2;
		LandPatch terrain = GameController.Instance.park.getTerrain(box1);
		if(terrain != null) {
			if(box1.y < terrain.getPoint(box1).y || box1.y < terrain.WaterHeight) return false;
		}

		box1 -= normal*trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight()*trackSegment.track.TrackedRide.meshGenerator.getInverted();
		terrain = GameController.Instance.park.getTerrain(box1);
		if(terrain != null) {
			if(box1.y < terrain.getPoint(box1).y || box1.y < terrain.WaterHeight) return false;
		}

		box1 = box0-adjTangent*trackSegment.track.TrackedRide.meshGenerator.getTunnelWidth()/2;
		terrain = GameController.Instance.park.getTerrain(box1);
		if(terrain != null) {
			if(box1.y < terrain.getPoint(box1).y || box1.y < terrain.WaterHeight) return false;
		}

		box1 -= normal*trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight()*trackSegment.track.TrackedRide.meshGenerator.getInverted();
		terrain = GameController.Instance.park.getTerrain(box1);
		if(terrain != null) {
			if(box1.y < terrain.getPoint(box1).y || box1.y < terrain.WaterHeight) return false;
		}

		return true;
	}

	void extrudeTunnelAt(TrackSegment4 trackSegment, float t) {
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 p = trackSegment.track.TrackedRide.meshGenerator.getTunnelBottom(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		
		// Moves the point to half the tunnel height, so the profile, which is centered on the
		// origin, sits on the tunnel bottom.
		p = p -normal*trackSegment.track.TrackedRide.meshGenerator.getInverted()*trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight()/2;
		tunnelExtruder.extrude(p, tangent, -normal);
		tunnelInsideExtruder.extrude(p, tangent, -normal);

		// Adds only the distance since the previous extruded or searched point.
		trackSegment.undergroundLength += trackSegment.getDistanceForT(t) - trackSegment.getDistanceForT(lastT);

		lastT = t;
		
		// The container is created on first extrusion at the segment's origin, so mesh vertices
		// converted into its local space line up with the segment.
		if(tunnelGO == null) {
			tunnelGO = new GameObject("Tunnel");
			tunnelGO.tag = "Tunnel";
			tunnelGO.AddComponent<TrackTunnel>();
			tunnelGO.transform.parent = trackSegment.transform;
			tunnelGO.transform.localPosition = Vector3.zero;
			tunnelGO.transform.localRotation = Quaternion.identity;
		}
	}

	public virtual void afterMeshGeneration(TrackSegment4 trackSegment) {
		// No vertices means no tunnel was found, and tunnelGO is still null. The early return
		// keeps that null from being used.
		if(tunnelExtruder.vertices.Count <= 0) return;
		
		MeshRenderer renderer = tunnelGO.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = AssetManager.Instance.diffuseMaterial;
		MeshFilter filter = tunnelGO.AddComponent<MeshFilter>();
		filter.sharedMesh = MeshCombiner.start().add(tunnelExtruder, tunnelInsideExtruder).end(tunnelGO.transform.worldToLocalMatrix);

		// Previews build the mesh but are not registered with the park.
		if(!trackSegment.isPreview) {
			GameController.Instance.park.onAddedTunnelObject(tunnelGO);
		}
	}
}
