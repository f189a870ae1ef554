/*
 * Base asset for track meshes that, for each track segment, adds the parts around the extruded
 * rails: a chain-lift mesh or friction wheels on lift hills, brake pieces, a build-volume box,
 * crossbeams, supports and indicator objects. A caller runs `prepare` once per segment, then
 * `sampleAt` and `afterSamplingAt` for each sample, then `afterExtrusion`, and last
 * `afterMeshGeneration`. `liftExtruder` is reset in `prepare` and read by `afterExtrusion` and
 * `useFrictionWheels`. `cleanedUpMeshes` collects the mesh copies made while building crossbeams,
 * and those meshes are destroyed at the end of `afterMeshGeneration`. Subclasses supply the rail
 * height and offset, the meshes, and a non-null `buildVolumeMeshExtruder` before `afterExtrusion`
 * runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class MeshGenerator : ScriptableObject {

	/// <summary>
	/// Picks the crossbeam prefab for a given beam index; the instantiate methods take one so a
	/// subclass can swap prefabs along a segment.
	/// </summary>
	protected delegate GameObject CrossBeamVariation(TrackSegment4 trackSegment, int beamNumber);

	public SupportInstantiator supportInstantiator;
	public TunnelMeshGenerator tunnelMeshGenerator;
	public Material material;
	public Material liftMaterial;
	public GameObject crossBeamGO;
	public GameObject frictionWheelsGO;
	public StationPlatform stationPlatformGO;
	public GameObject stationHandRailGO;
	public StationStateDisplay stationStateDisplayGO;
	public TrackSegmentRotationIndicator rotationIndicatorGO;
	public GameObject targetVelocityIndicatorGO;
	public Color[] customColors;

	public float stationHandrailOffset = 0.485f;

	protected float chainLiftWidth = 0.08f;
	protected float chainLiftHeight = 0.02f;
	/// <summary>
	/// Target distance between crossbeams; the real spacing is rounded so that a whole number of
	/// beams fits the segment length.
	/// </summary>
	protected float crossBeamSpacing = 0.5f;
	protected float frictionWheelSpacing = 0.3f;
	protected float liftFrictionWheelSpacing = 0.6f;
	
	/// <summary>
	/// Set to 0.5 in OnEnable; getRailWidth returns it unless overridden.
	/// </summary>
	public float trackWidth {
		get;
		protected set;
	}

	protected Extruder liftExtruder;
	protected BoxExtruder buildVolumeMeshExtruder;
	protected bool bendCrossBeamsToTrackShape;

	/// <summary>
	/// Meshes waiting to be destroyed at the end of afterMeshGeneration: per-beam mesh copies and
	/// any segment mesh replaced by a combined one.
	/// </summary>
	protected List<Mesh> cleanedUpMeshes = new List<Mesh>();


	/// <summary>
	/// Unity calls this when the asset is loaded or created; the width is set before Initialize so
	/// an override can read or replace it.
	/// </summary>
	public void OnEnable() {
		trackWidth = 0.5f;
		Initialize();
	}

	protected virtual void Initialize() {
		//To override
	}
	
	
	//Once per TrackSegment
	public virtual void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		//Auto calculate if the track should be a lift based on the first height difference
		if(trackSegment.track.TrackedRide.everyUpIsLift) {
			// A segment whose end is more than 0.1 higher than its start is marked as a lift; this
			// only ever sets the flag, never clears it.
			if(trackSegment.getEndpoint().y-trackSegment.getStartpoint().y>0.1f) {
				trackSegment.isLifthill = true;
			}
		}

		//Reset extruders
		liftExtruder = null;

		//Setup generator only when necessary
		if(trackSegment.isLifthill) {
			// A chain extruder is made when the segment uses a chain lift or no friction-wheel
			// prefab is set; otherwise liftExtruder stays null and useFrictionWheels reports true.
			if(trackSegment.usesChainLift() || frictionWheelsGO==null) {
				liftExtruder = new ChainLiftExtruder(chainLiftWidth, chainLiftHeight, trackSegment.getLength());
			}
		}

		if(tunnelMeshGenerator!=null) {
			tunnelMeshGenerator.prepare(trackSegment);
		}
	}
	
	
	/// <summary>
	/// Set by subclasses through setModelExtruders; afterSamplingAt pads the uv2 of each of them.
	/// </summary>
	private Extruder[] modelExtruders;
	protected void setModelExtruders(params Extruder[] modelExtruders) {
		this.modelExtruders = modelExtruders;
	}
	
	
	public virtual void sampleAt(TrackSegment4 trackSegment, float t) {
		//Generate custom mesh and sample points for this sample point
		if(tunnelMeshGenerator != null) {
			tunnelMeshGenerator.sampleAt(trackSegment, t);
		}
	}
	
	//Called after sample(), when the uv2 must be set
	public void afterSamplingAt(TrackSegment4 trackSegment, float t) {
		if(modelExtruders != null) {
			foreach(Extruder modelExtruder in modelExtruders) {
				addExtruderUV2(modelExtruder, t);
			}
		}
	}
	
	//Adds extruder uv2 because sample() does not automatically complete the array
	protected void addExtruderUV2(Extruder extruder, float t) {
		// Fills uv2 up to the vertex count with (t, 0), so every vertex added during this sample
		// carries the segment parameter in uv2.x. With 12 vertices and 8 uv2 entries, 4 entries of
		// (t, 0) are added.
		while(extruder.uv2.Count < extruder.vertices.Count) {
			extruder.uv2.Add(new Vector2(t, 0.0f));
		}
	}
	
	
	//Called after extrusion is completed, before generating the final mesh
	public virtual void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		if(trackSegment.isLifthill) {
			if(liftExtruder != null) {
				GameObject liftGO = new GameObject("ChainLift");

				if(trackSegment.track != null) {
					ChainLiftAnimator liftAnimator = liftGO.AddComponent<ChainLiftAnimator>();
					liftAnimator.setTrackedRide(trackSegment.track.TrackedRide);
				}
				
				MeshRenderer meshRenderer = liftGO.AddComponent<MeshRenderer>();
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				meshRenderer.material = liftMaterial;
				MeshFilter meshfilter = liftGO.AddComponent<MeshFilter>();
				// The mesh is built in putMeshOnGO's local space, which is why liftGO is then
				// placed at local zero with no rotation.
				Mesh liftMesh = liftExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
				meshfilter.mesh = liftMesh;
				liftMesh.RecalculateBounds();
				
				liftGO.transform.parent = putMeshOnGO.transform;
				liftGO.transform.localPosition = Vector3.zero;
				liftGO.transform.localRotation = Quaternion.identity;
			}

			// With the default useFrictionWheels, wheels appear only when no chain extruder was
			// made in prepare.
			if(useFrictionWheels() && frictionWheelsGO!=null) {
				addLiftFrictionWheels(trackSegment, putMeshOnGO);
			}
		}

		if(useBrakeGraphics(trackSegment)) {
			if(trackSegment is Brake || trackSegment is Station) {
				Vector3 normal = trackSegment.getNormal(0.0f);
				Vector3 samplePoint = getTrackPivot(trackSegment.getPoint(0.0f), normal);
				Vector3 sampleTangent = trackSegment.getTangentPoint(0.0f);
				BrakeExtruder brakeExtruder = new BrakeExtruder(samplePoint, sampleTangent, normal);

				// Block brakes and stations get a row of short brake pieces with wheels between
				// them; any other brake gets one piece from t=0 to t=1.
				if(trackSegment is BlockBrake || trackSegment is Station) {
					float t = 0;
					// For a length of 10.4: iterations = 10 and brakeLength = 1.04 - 0.3 = 0.74.
					// Each pass moves 0.15 to a wheel, 0.15 to the brake start and 0.74 to the
					// brake end, so 1.04 per piece.
					int iterations = (int) trackSegment.getLength();
					float brakeLength = trackSegment.getLength() / iterations - frictionWheelSpacing;
					while(t < trackSegment.getLength() - brakeLength) {
						//Sample reverse
						t += frictionWheelSpacing / 2;
						float p = trackSegment.getTForDistance(t);
						normal = trackSegment.getNormal(p);
						samplePoint = getTrackPivot(trackSegment.getPoint(p), normal) + normal * getFrictionWheelOffsetY();
						sampleTangent = trackSegment.getTangentPoint(p);
						if(frictionWheelsGO != null) {
							// The up vector is -normal scaled by getInverted, so a subclass that
							// returns -1 flips the wheels.
							GameObject frictionWheel1 = Instantiate<GameObject>(frictionWheelsGO, samplePoint, Quaternion.LookRotation(sampleTangent, -normal * getInverted()));
							frictionWheel1.transform.parent = putMeshOnGO.transform;
						}

						//Sample brake start
						t += frictionWheelSpacing / 2;
						p = trackSegment.getTForDistance(t);
						normal = trackSegment.getNormal(p);
						samplePoint = getTrackPivot(trackSegment.getPoint(p), normal) + normal * getFrictionWheelOffsetY();
						sampleTangent = trackSegment.getTangentPoint(p);
						brakeExtruder.sampleAt(samplePoint, sampleTangent, normal);

						//Sample brake end
						t += brakeLength;
						p = trackSegment.getTForDistance(t);
						normal = trackSegment.getNormal(p);
						samplePoint = getTrackPivot(trackSegment.getPoint(p), normal) + normal * getFrictionWheelOffsetY();
						sampleTangent = trackSegment.getTangentPoint(p);
						brakeExtruder.sampleAt(samplePoint, sampleTangent, normal);

						// Called after each start/end pair, so each pair forms its own brake
						// piece.
						brakeExtruder.end();
					}
				} else {
					normal = trackSegment.getNormal(0.0f);
					samplePoint = getTrackPivot(trackSegment.getPoint(0.0f), normal) + normal * getFrictionWheelOffsetY();
					sampleTangent = trackSegment.getTangentPoint(0.0f);
					brakeExtruder.sampleAt(samplePoint, sampleTangent, normal);

					normal = trackSegment.getNormal(1.0f);
					samplePoint = getTrackPivot(trackSegment.getPoint(1.0f), normal) + normal * getFrictionWheelOffsetY();
					sampleTangent = trackSegment.getTangentPoint(1.0f);
					brakeExtruder.sampleAt(samplePoint, sampleTangent, normal);
				}

				brakeExtruder.addToSegment(trackSegment, putMeshOnGO);
			}
		}
		
		//Sample build volume mesh
		float startT = trackSegment.getTForDistance(0.01f);
		// The build volume is sampled from 0.01 inside each end of the segment, using adaptive
		// steps in t.
		float endT = trackSegment.getTForDistance(trackSegment.getLength()-0.01f);
		int errorCounter = 0;
		while(startT < endT) {
			{
				Vector3 normal = trackSegment.getNormal(startT);
				Vector3 samplePoint = getTrackPivot(trackSegment.getPoint(startT), normal);
				Vector3 sampleTangent = trackSegment.getTangentPoint(startT);
				// The box is shifted along -normal by half its height plus the build-volume
				// offset, so one face lies at that offset from the track pivot.
				buildVolumeMeshExtruder.extrude(
					samplePoint - normal * (buildVolumeMeshExtruder.height / 2 + getBuildVolumeOffsetY()),
					sampleTangent, 
					-normal
				);
			}
			// The first try is one jump straight to endT; if the chord bends more than 5 degrees
			// from the segment's direction, the jump is halved once.
			float distance = endT - startT;
			if(Vector3.Angle(trackSegment.getDirection(), trackSegment.getPoint(startT + distance) - trackSegment.getPoint(startT)) > 5.0f) {
				distance /= 2.0f;
			}
			float angleDif = 0.0f;
			angleDif = Vector3.Angle(trackSegment.getTangentPoint(startT), trackSegment.getTangentPoint(startT + distance));
			angleDif = Mathf.Max(angleDif, Vector3.Angle(trackSegment.getNormal(startT), trackSegment.getNormal(startT + distance)));
			// The step keeps halving until the tangent and the normal each turn by 20 degrees or
			// less, or the step reaches 0.01. For example, a step of 0.8 that turns 35 degrees
			// becomes 0.4 with 15 degrees and is kept.
			while(distance > 0.01f && angleDif>20.0f) {
				distance /= 2.0f;
				angleDif = Vector3.Angle(trackSegment.getTangentPoint(startT), trackSegment.getTangentPoint(startT + distance));
				angleDif = Mathf.Max(angleDif, Vector3.Angle(trackSegment.getNormal(startT), trackSegment.getNormal(startT + distance)));
				// The counter is shared by the halving loop and the outer loop, so around 500
				// halvings and steps in total are allowed for the whole segment.
				errorCounter++;
				if(errorCounter>500) {
					//Emergency exit
					break;
				}
			}

			float oldStartT = startT;
			startT += distance;
			
			// Stops when the step is too small to change startT in float precision.
			if(Mathf.Approximately(oldStartT, startT)) {
				break; //Exit to avoid infinite loop
			}

			errorCounter++;
			if(errorCounter > 500) {
				Debug.LogError("Too many iterations! End: " + endT + " / Current: " + startT + " / step width " + distance);
				break; //Exit to avoid infinite loop
			}
		}
		//Last step: p=1
		{
			// The loop exits before sampling endT, so this final extrude closes the box at the
			// end.
			Vector3 normal = trackSegment.getNormal(endT);
			Vector3 samplePoint = getTrackPivot(trackSegment.getPoint(endT), normal);
			Vector3 sampleTangent = trackSegment.getTangentPoint(endT);
			buildVolumeMeshExtruder.extrude(
				samplePoint - normal * (buildVolumeMeshExtruder.height / 2 + getBuildVolumeOffsetY()),
				sampleTangent, 
				-normal
			);
		}

		// Supports get this generator, so they can read its offsets and pivot methods.
		if(trackSegment.canHaveSupports() && supportInstantiator!=null) {
			supportInstantiator.instantiateSupports(this, trackSegment, putMeshOnGO);
		}

		if(trackSegment.isChangeCarRotation && rotationIndicatorGO!=null) {
			Vector3 normal = trackSegment.getNormal(0.0f);
			Vector3 samplePoint = getTrackPivot(trackSegment.getPoint(0.0f), normal);
			Vector3 sampleTangent = trackSegment.getTangentPoint(0.0f);
			TrackSegmentRotationIndicator indicator = Instantiate<TrackSegmentRotationIndicator>(rotationIndicatorGO);
			indicator.transform.parent = putMeshOnGO.transform;
			// Placed at the segment start, raised along the normal by the rotation-indicator
			// offset.
			indicator.transform.position = samplePoint + normal * getRotationIndicatorOffsetY();
			indicator.transform.rotation = Quaternion.LookRotation(sampleTangent, -normal);

			indicator.setTrackSegment(trackSegment);
		}

		if(trackSegment.isChangeTrainTargetVelocity && targetVelocityIndicatorGO!=null) {
			Vector3 normal = trackSegment.getNormal(0.0f);
			Vector3 samplePoint = getTrackPivot(trackSegment.getPoint(0.0f), normal);
			Vector3 sampleTangent = trackSegment.getTangentPoint(0.0f);
			GameObject targetVelocityIndicator = Instantiate<GameObject>(targetVelocityIndicatorGO);
			targetVelocityIndicator.transform.parent = putMeshOnGO.transform;
			// Uses the rotation-indicator offset as well, so the two indicators share the same
			// height above the track.
			targetVelocityIndicator.transform.position = samplePoint + normal * getRotationIndicatorOffsetY();
			targetVelocityIndicator.transform.rotation = Quaternion.LookRotation(sampleTangent, -normal);
		}
	}

	//Called after extruding and combining, finishing processing the TrackSegment
	public virtual void afterMeshGeneration(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		//Add crossbeams
		addCrossbeams(trackSegment, putMeshOnGO);

		//Tunnel mesh fixups
		if(tunnelMeshGenerator != null) {
			tunnelMeshGenerator.afterMeshGeneration(trackSegment);
		}
		
		//Clean up meshes which are not used anymore
		for(int i = 0; i < cleanedUpMeshes.Count; i++) {
			// Unity's Destroy is deferred to the end of the frame, so meshes that were just
			// replaced are not freed mid-frame.
			Destroy(cleanedUpMeshes[i]);
		}
		cleanedUpMeshes.Clear();
	}


	protected virtual void addLiftFrictionWheels(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		float liftLength = trackSegment.getLength() - liftFrictionWheelSpacing;
		// For L = 6 and spacing 0.6: iterations = round(9) = 9 and localSpacing = 0.667. Wheels
		// start at t = 0.3 and repeat while t < 6, which gives 9 wheels from 0.3 to about 5.63.
		int iterations = Mathf.RoundToInt(liftLength / liftFrictionWheelSpacing);
		float localSpacing = trackSegment.getLength() / iterations;
		float t = liftFrictionWheelSpacing / 2; //Additional spacing on side
		int errorCounter = 0;
		while(t < trackSegment.getLength()) {
			float p = trackSegment.getTForDistance(t);
			Vector3 normal = trackSegment.getNormal(p);
			Vector3 samplePoint = getTrackPivot(trackSegment.getPoint(p), normal) + normal * getFrictionWheelOffsetY();
			Vector3 sampleTangent = trackSegment.getTangentPoint(p);
			GameObject frictionWheel1 = Instantiate<GameObject>(frictionWheelsGO, samplePoint, Quaternion.LookRotation(sampleTangent, -normal * getInverted()));
			frictionWheel1.transform.parent = putMeshOnGO.transform;

			//Next iteration
			t += localSpacing;
			errorCounter++;
			if(errorCounter > 500) {
				Debug.LogError("Too many iterations!");
				break;
			}
		}
	}

	protected virtual void addCrossbeams(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		if(crossBeamGO == null) {
			return;
		}
		List<GameObject> crossbeams = instantiateCrossbeams(trackSegment);

		if(crossbeams.Count > 0) {
			//Put meshes into one mesh -> reduce call count
			CombineInstance[] crossBeamMeshes;
			MeshFilter mf = putMeshOnGO.GetComponent<MeshFilter>();
			int offset = 0;
			// If the segment mesh has one submesh, the beams are merged into it and drawn with its
			// material; otherwise they become a separate "Crossbeams" child that keeps the beam
			// prefab's materials.
			bool createNewMesh = mf.sharedMesh.subMeshCount == 1;

			if(createNewMesh) {
				crossBeamMeshes = new CombineInstance[crossbeams.Count + 1];
				crossBeamMeshes[0].mesh = mf.sharedMesh;
				crossBeamMeshes[0].transform = Matrix4x4.identity;
				offset = 1;
			} else {
				crossBeamMeshes = new CombineInstance[crossbeams.Count];
			}

			for(int i = 0; i < crossbeams.Count; i++) {
				MeshFilter xmf = crossbeams[i].GetComponent<MeshFilter>();
				crossBeamMeshes[i + offset].mesh = xmf.sharedMesh;
				// Maps each beam's local vertices into putMeshOnGO's local space, so the combined
				// mesh fits the filter it is put on.
				crossBeamMeshes[i + offset].transform = putMeshOnGO.transform.worldToLocalMatrix * xmf.transform.localToWorldMatrix;
			}

			Mesh combinedMesh = new Mesh();
			combinedMesh.CombineMeshes(crossBeamMeshes);

			for(int i = 0; i < crossbeams.Count; i++) {
				// The beam GameObjects are no longer needed once their meshes are combined; their
				// mesh copies are freed later through cleanedUpMeshes.
				MonoBehaviour.Destroy(crossbeams[i]);
			}

			if(createNewMesh) {
				mf.sharedMesh = combinedMesh;
				// The old segment mesh is queued for destruction, since the filter now holds the
				// combined one.
				cleanedUpMeshes.Add(crossBeamMeshes[0].mesh);
			} else {
				GameObject crossbeamGO = new GameObject("Crossbeams");
				crossbeamGO.isStatic = true;
				crossbeamGO.transform.parent = putMeshOnGO.transform;
				crossbeamGO.transform.localPosition = Vector3.zero;
				crossbeamGO.transform.localRotation = Quaternion.identity;

				MeshRenderer renderer = crossbeamGO.AddComponent<MeshRenderer>();
				renderer.sharedMaterials = crossBeamGO.GetComponent<MeshRenderer>().sharedMaterials;
				MeshFilter filter = crossbeamGO.AddComponent<MeshFilter>();
				filter.sharedMesh = combinedMesh;
			}

			crossBeamMeshes = null;
		}
	}
	
	protected virtual List<GameObject> instantiateCrossbeams(TrackSegment4 trackSegment) {
		List<GameObject> crossbeams = new List<GameObject>();

		// Bent beams deform their rear half to meet the previous beam; positioned beams are placed
		// rigidly.
		if(bendCrossBeamsToTrackShape) {
			instantiateBentCrossbeams(trackSegment, crossbeams, getCrossBeamVariation, crossBeamSpacing);
		} else {
			//Add GameObjects into list
			instantiatePositionedCrossbeams(trackSegment, crossbeams, getCrossBeamVariation, crossBeamSpacing);
		}

		return crossbeams;
	}

	protected virtual void instantiatePositionedCrossbeams(TrackSegment4 trackSegment, List<GameObject> crossbeams, CrossBeamVariation getCrossBeamVariation, float crossBeamSpacing) {
		// Beams sit at localSpacing, 2·localSpacing and so on, up to the full length, with none at
		// the start. For L = 2.2 and spacing 0.5: 4 beams, 0.55 apart, at 0.55, 1.1, 1.65 and 2.2.
		int iterations = Mathf.RoundToInt(trackSegment.getLength() / crossBeamSpacing);
		float localSpacing = trackSegment.getLength() / iterations;
		float t = localSpacing; //Additional spacing on end
		for(int i = 0; i < iterations; i++) {
			float sampleT = trackSegment.getTForDistance(t);
			t += localSpacing;

			Vector3 normal = trackSegment.getNormal(sampleT);
			Vector3 samplePoint = getTrackPivot(trackSegment.getPoint(sampleT), normal);
			Vector3 sampleTangent = trackSegment.getTangentPoint(sampleT);

			Vector3 pos = samplePoint + normal * getCrossBeamOffsetY();
			GameObject crossbeam = Instantiate<GameObject>(getCrossBeamVariation(trackSegment, i), pos, Quaternion.LookRotation(sampleTangent, -normal));
			// The mesh is copied so that uv2 can be written per beam without changing the prefab's
			// shared mesh.
			Mesh mesh = Instantiate(crossbeam.GetComponent<MeshFilter>().sharedMesh);
			cleanedUpMeshes.Add(mesh);
			Vector2[] uvs = new Vector2[mesh.vertices.Length];
			// Every vertex gets (sampleT, 0), the same uv2 convention addExtruderUV2 uses for
			// extruded vertices.
			Vector2 uv = new Vector2(sampleT, 0.0f);
			for(int ii = 0; ii < uvs.Length; ii++) {
				uvs[ii] = uv;
			}
			mesh.uv2 = uvs;
			crossbeam.GetComponent<MeshFilter>().sharedMesh = mesh;
			crossbeams.Add(crossbeam);
		}
	}

	protected void instantiateBentCrossbeams(TrackSegment4 trackSegment, List<GameObject> crossbeams, CrossBeamVariation getCrossBeamVariation, float crossBeamSpacing) {
		int iterations = Mathf.RoundToInt(trackSegment.getLength() / crossBeamSpacing);
		float localSpacing = trackSegment.getLength() / iterations;
		float t = localSpacing; //Additional spacing on end

		// The "previous beam" state starts at the segment start, so the first beam bends toward
		// the start point.
		Vector3 pNormal = trackSegment.getNormal(0); //lastBeamNormal
		Vector3 pTangent = trackSegment.getTangentPoint(0);
		Vector3 ppos = getTrackPivot(trackSegment.getStartpoint(), pNormal) + pNormal * getCrossBeamOffsetY();

		for(int i = 0; i < iterations; i++) {
			float sampleT = trackSegment.getTForDistance(t);
			t += localSpacing;

			Vector3 normal = trackSegment.getNormal(sampleT); //currBeamNormal
			Vector3 samplePoint = getTrackPivot(trackSegment.getPoint(sampleT), normal);
			Vector3 sampleTangent = trackSegment.getTangentPoint(sampleT); //currBeamTangent
			// The sideways axis of the track at this beam; comparing it with the previous one
			// gives the bend.
			Vector3 orthogonal = Vector3.Cross(normal, sampleTangent).normalized;

			Vector3 pos = samplePoint + normal * getCrossBeamOffsetY();
			GameObject crossbeam = Instantiate<GameObject>(getCrossBeamVariation(trackSegment, i), pos, Quaternion.LookRotation(sampleTangent, -normal));
			//bend
			Vector3 pOrthogonal = Vector3.Cross(pNormal, pTangent).normalized; //lastBeamOrthogonal

			// The rotation that turns this beam's sideways axis onto the previous beam's,
			// expressed in the beam's local space.
			Quaternion tverticalRotation = Quaternion.FromToRotation(crossbeam.transform.InverseTransformDirection(orthogonal), crossbeam.transform.InverseTransformDirection(pOrthogonal));
			// Euler(0, 0, 0) is the identity, so tRotation equals tverticalRotation.
			Quaternion tRotation = Quaternion.Euler(0, 0, 0) * tverticalRotation;
			Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, tRotation, Vector3.one);

			// A point one crossBeamSpacing behind the beam origin along local -z; it uses the
			// spacing parameter, not localSpacing.
			Vector3 rotationFocusPointLocal = -Vector3.forward * crossBeamSpacing;
			Vector3 rotationFocusPoint = rotationMatrix.MultiplyPoint3x4(rotationFocusPointLocal);
			Vector3 rotationFocusPointOrigWS = crossbeam.transform.TransformPoint(rotationFocusPoint);

			// A translation, in beam-local units, that moves the rotated focus point onto ppos,
			// the previous beam's position.
			Matrix4x4 pivotToDesiredWS = Matrix4x4.TRS(crossbeam.transform.InverseTransformVector((ppos - rotationFocusPointOrigWS)), Quaternion.identity, Vector3.one);

			//bending
			Mesh mesh = Instantiate(crossbeam.GetComponent<MeshFilter>().sharedMesh);
			cleanedUpMeshes.Add(mesh);
			Vector3[] meshVertices = mesh.vertices;
			Vector2[] uvs = new Vector2[mesh.vertices.Length];
			Vector2 uv = new Vector2(sampleT, 0.0f);
			for(int ii = 0; ii < meshVertices.Length; ii++) {
				Vector3 currentVertex = meshVertices[ii];

				//Test if the vertex is closer to the rear focus point than to the origin
				if((currentVertex - rotationFocusPointLocal).sqrMagnitude < currentVertex.sqrMagnitude) {
					currentVertex = (pivotToDesiredWS * rotationMatrix).MultiplyPoint3x4(currentVertex);
					meshVertices[ii] = currentVertex;	
				}

				uvs[ii] = uv;
			}
			mesh.vertices = meshVertices;
			mesh.uv2 = uvs;
			crossbeam.GetComponent<MeshFilter>().sharedMesh = mesh;

			crossbeams.Add(crossbeam);
			// The current beam becomes the reference for the next one.
			ppos = pos;
			pNormal = normal;
			pTangent = sampleTangent;
		}
	}

	protected virtual GameObject getCrossBeamVariation(TrackSegment4 trackSegment, int beamNumber) {
		return crossBeamGO;
	}


	//methods
	public Vector3 getTrackPivot(Vector3 samplePoint, Vector3 normal) {
		// The pivot moves along the normal by half the rail height, but trackOffsetY is applied
		// along world up, not along the normal.
		return samplePoint + normal * railHalfHeight() + Vector3.up * trackOffsetY();
	}

	public Vector3 getTrackPivotLocal(TrackSegment4 trackSegment, float t, Vector3 normal) {
		return trackSegment.transform.InverseTransformPoint(getTrackPivot(trackSegment.getPoint(t), normal));
	}

	public Vector3 getTunnelBottom(Vector3 samplePoint, Vector3 normal) {
		// The tunnel offset is along the normal and scaled by getInverted, so an inverting
		// subclass moves it to the other side.
		return getTrackPivot(samplePoint, normal) + normal * (getInverted() * getTunnelOffsetY());
	}

	public Vector3 getTunnelSampleBottom(Vector3 samplePoint, Vector3 normal) {
		return getTrackPivot(samplePoint, normal) + normal * (getInverted() * getTunnelSampleOffsetY());
	}

	public virtual Vector3 getRailEdge(TrackSegment4 trackSegment, float t, int dir) {
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 pivotPoint = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		// The sideways axis; dir picks the side. With width 0.5, dir = 1 gives 0.25 to one side
		// and dir = -1 gives 0.25 to the other.
		Vector3 direction = Vector3.Cross(normal, tangent).normalized;
		return pivotPoint + direction * (dir * getRailWidth() / 2.0f);
	}

	//Height offsets
	public virtual float getCenterPointOffsetY() {
		return 0.0f;
	}
	
	public virtual float getCrossBeamOffsetY() {
		return getCenterPointOffsetY();
	}
	
	public virtual float getFrictionWheelOffsetY() {
		// This cancels the normal offset added in getTrackPivot, so wheels end up at the sample
		// point plus trackOffsetY along world up.
		return -railHalfHeight();
	}
	
	public virtual float getSupportOffsetY() {
		return 0.0f;
	}
	
	public virtual float getRotationIndicatorOffsetY() {
		return getCenterPointOffsetY();
	}

	protected virtual float getBuildVolumeOffsetY() {
		return 0.0f;
	}

	public virtual float getTunnelOffsetY() {
		return 0.0f;
	}

	public virtual float getTunnelSampleOffsetY() {
		return getTunnelOffsetY();
	}

	public virtual float getTunnelWidth() {
		return 0.5f;
	}

	public virtual float getTunnelHeight() {
		return 1.0f;
	}

	public virtual int getInverted() {
		return 1;
	}

	public virtual float getRailWidth() {
		return trackWidth;
	}
	
	protected virtual bool useFrictionWheels() {
		// Friction wheels are the default when prepare made no chain extruder.
		return liftExtruder == null;
	}

	protected virtual bool useBrakeGraphics(TrackSegment4 trackSegment) {
		return trackSegment.track.TrackedRide.canHaveBrakes;
	}

	protected abstract float railHalfHeight();
	public abstract float trackOffsetY();
	public abstract Mesh getCollisionMesh(GameObject putMeshOnGO);
	public abstract Extruder getBuildVolumeMeshExtruder();
	public abstract Mesh getMesh(GameObject putMeshOnGO);

}
