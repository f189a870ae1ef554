/*
 * Implements a path block that builds its own visuals from its style and from which neighbours it
 * connects to: platform and supports, then tunnel and handrails, then the walkable tile. It also
 * tracks trash dropped on it and holds up to four attachments, one per side. Initialize resolves
 * pathStyle from pathStyleID before anything else, because tile, handrail, tunnel-sound and
 * platform choices all read it. Attachments join through addAttachment and leave through
 * onAttachmentRemoved, and both refresh cached flags that pathfinding, walk targets and the seat
 * and trash-bin lookups read. Connectivity changes also remove attachments that now sit across a
 * connected side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Side indices 0 to 3 pair with the POS_X, POS_Z, NEG_X and NEG_Z bits of the tile bitmask in
/// every side check below.
/// </summary>
public class Path : ConnectedBlock, IWaterChangedListener
{
	public const float pathTileZFightOffsetY = 0.004f; // apparently 0.003f sometimes doesn't work

	/// <summary>
	/// Dirt level encouraging janitors to clean up paths. Starts at zero (clean). People increase the dirtCount as they walk over the path.
	/// When it reaches a certain amount, a janitor will clean up. The janitor decreases the count or a rain shower will reset it to zero.
	/// </summary>
	public float dirtCount { get; private set; }

	[NonSerialized]
	[Serialized]
	public string pathStyleID;

	protected const float attachmentDistance = 0.35f;
	protected const float handrailDistance = 0.485f;

	public GameObject tile { get; protected set; }

	/// <summary>
	/// Lets steppedIntoVomit return at once without scanning dirt when no vomit is present.
	/// </summary>
	int vomitCount; // 0 = only 'normal' trash. > 0 = vomit
	/// <summary>
	/// Stays null until the first addTrash, so readers must check for null.
	/// </summary>
	List<Trash> dirt;

	GameObject tunnel;
	protected PathStyle pathStyle;
	protected List<GameObject> handrails;

	/// <summary>
	/// Indexed by side, so a side holds at most one attachment.
	/// </summary>
	protected PathAttachment[] attachments = new PathAttachment[4];
	protected int attachmentsCount = 0;
	public int vandalizedObjectsCount { get; private set; }

	/// <summary>
	/// Cached summaries of attachments, rebuilt only by onAttachmentsChanged so frequent queries
	/// need no type checks.
	/// </summary>
	bool __hasSeatings = false;
	bool __hasTrashBins = false;
	bool __hasSigns = false;

	public override void Initialize()
	{
		// Resolved before base.Initialize so that anything it reaches in this class, such as
		// getPlatformTileMapper, finds the style already set.
		pathStyle = getPathStyleContainer().getPathStyle(pathStyleID);
		base.Initialize();

		// Previews are left out of connectivity remapping, so placing a ghost path doesn't reroute
		// anyone.
		if (!isPreview)
			ConnectivityMapper.Instance.triggerRemapping();
	}

	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

		// Attachments are gathered with the path so they are handled together with it.
		for (int s = 0; s < attachments.Length; s++)
		{
			if (attachments[s] != null)
			{
				attachments[s].retrieveObjectsBelongingToThis(objectsBelongingToThis);
			}
		}
	}

	protected override void spawnDecorators()
	{
		spawnPlatformAndSupports();
		spawnCorrectTile();

		// A slope swaps its collider for a convex mesh collider shaped like the ramp tile. It
		// falls back to the platform mesh when no tile was spawned, which happens when the style
		// draws no tiles on platforms.
		if (slope)
		{
			Destroy(GetComponent<Collider>());
			MeshCollider collider = gameObject.AddComponent<MeshCollider>();
			if (tile != null)
				collider.sharedMesh = tile.GetComponentInChildren<MeshFilter>().sharedMesh;
			else if (platform != null)
				collider.sharedMesh = platform.GetComponentInChildren<MeshFilter>().sharedMesh;

			collider.convex = true; // slopes should be the only Path blocks requiring a dynamic mesh collider
		}
	}

	protected override void spawnPlatformAndSupports()
	{
		base.spawnPlatformAndSupports();
		// The tunnel must exist before handrails are spawned, since spawnHandrails skips any block
		// that has a tunnel.
		spawnTunnel();
		spawnHandrails();

		if (!isPreview)
		{
			Utility.attachMouseSelectionCollidersRecursive(this.transform);
			RuntimeBatcher.Instance.addToBatchQueue(gameObject);
		}
	}

	protected override GameObject getSupportPrefab()
	{
		if (!slope)
			return base.getSupportPrefab();

		return getPlatformTileMapper().supportPillarRampGO;
	}

	public override void onTerraformed()
	{
		// When the style draws no tile on a platform, whether a tile appears depends on the
		// platform, so the whole decorator pass is rerun after a delay.
		if (!pathStyle.spawnTilesOnPlatforms)
			DelayedExecution.add(gameObject, spawnDecorators); // wait for any needed platforms to spawn
		else
			base.onTerraformed();
	}

	public void onWaterChanged()
	{
		spawnTunnel();
	}

	protected override void onConnectivityChanged()
	{
		base.onConnectivityChanged();
		destructInvalidAttachments();
	}

	public override bool needsUndergroundViewEnabled()
	{
		// A flat path needs the underground view only when all four corners of its top side lie
		// below the terrain heights h[0] to h[3]. The corners are checked in the order bottom,
		// right, top-right, top.
		if (slope) return base.needsUndergroundViewEnabled();

		bool needs = false;

		LandPatch patch = gameController.park.getTerrain(centerPosition);
		if (patch == null)
			return needs;

		float bottomY = transform.position.y + getLocalTopSideY (Vector3.zero);
		float rightY = transform.position.y + getLocalTopSideY (Vector3.right);
		float topRightY = transform.position.y + getLocalTopSideY (Vector3.right + Vector3.forward);
		float topY = transform.position.y + getLocalTopSideY (Vector3.forward);

		needs = bottomY < patch.h [0]
		&& rightY < patch.h [1]
		&& topRightY < patch.h [2]
		&& topY < patch.h [3];

		return needs;
	}

	protected void spawnTunnel()
	{
		// The old tunnel is destroyed first so that rebuilding it, as onWaterChanged does, never
		// stacks copies.
		if (tunnel != null)
		{
			Destroy (tunnel);
			tunnel = null;
		}

		if (isBlueprint)
			return;
		
		bool underground = this.isUnderground ();
		bool underwater = this.isUnderwater ();

		if (underground || underwater)
		{
			int bitmask = getTileMappingBitmask();
			PathTileMapper tunnelForm = ScriptableSingleton<AssetManager>.Instance.tunnelTileMapper;

			// The glass tunnel is used only underwater, and being underground wins when both are
			// true.
			if (underwater && !underground)
				tunnelForm = ScriptableSingleton<AssetManager>.Instance.glassTunnelTileMapper;

			instantiateTunnel (bitmask, tunnelForm);

			// frames for tunnels that terminate in this tile
			foreach (BlockNeighbour connectedNeighbour in getConnected ())
			{
				// A neighbour that is not a Path counts as neither underground nor underwater, so
				// it always gets a frame.
				Path connectedPath = connectedNeighbour.block as Path;

				bool neighborUnderground = false;
				bool neighborUnderwater = false;
				if (connectedPath != null)
				{
					neighborUnderground = connectedPath.isUnderground ();
					neighborUnderwater = connectedPath.isUnderwater ();
				}

				// A glass tunnel that meets an underground neighbour gets a transition frame
				// instead of a plain one.
				bool needsTransitionFrames = underwater && !underground && neighborUnderground;

				// if this is underwater and is adjacent to an aboveground tile or an underground tile, it will need a tunnel frame
				if (!neighborUnderground && !neighborUnderwater || needsTransitionFrames)
				{
					GameObject frameGO = ScriptableSingleton<AssetManager>.Instance.pathTunnelFrameGO;
					int flip = 1;

					if (underwater)
						frameGO = ScriptableSingleton<AssetManager>.Instance.glassPathTunnelFrameGO;

					if (needsTransitionFrames)
						frameGO = ScriptableSingleton<AssetManager>.Instance.glassPathTunnelTransitionFrameGO;

					spawnTunnelFrame(frameGO, connectedNeighbour.side, flip);
				}
			}

			// if this is a dead-end underwater and is NOT connected to an underground tunnel, it gets a cap
			if (underwater && !underground && getConnected().Count() == 1)
			{
				spawnTunnelFrame(ScriptableSingleton<AssetManager>.Instance.glassPathTunnelEndCapGO, (getConnected()[0].side + 2) % 4, 1);
			}
		}
	}

	private GameObject spawnTunnelFrame(GameObject frameGO, int side, int direction)
	{
		// The frame is parented to the tunnel, so it must be called after instantiateTunnel, and
		// destroying the tunnel removes the frame with it.
		GameObject frame = Instantiate(frameGO) as GameObject;
		frame.transform.parent = tunnel.transform;
		frame.transform.forward = getAttachmentForward (side) * direction;
		frame.transform.localPosition = getTopSideLocalPosition(tunnel.transform, 0.5f, side);
		frame.AddComponent<MouseCollider>().enabled = false;

		return frame;
	}

	/// <summary>
	/// Retrieve first found trash. Currently it ignores the block's personsOnBlock-dictionary.
	/// </summary>
	public Trash getTrash()
	{
		// Skips trash a janitor has already reserved, and returns null when all of it is reserved.
		return dirt.Where(trash => !trash.reservedForCleaning).FirstOrDefault();
	}

	public bool steppedIntoVomit(Vector3 position)
	{
		if (vomitCount <= 0 || dirt == null)
			return false;

		for (int i = 0; i < dirt.Count; i++)
		{
			Trash trash = dirt[i];

			if (!(trash is Vomit))
				continue;

			// Vomit counts as stepped in within a 0.15 radius, compared squared to avoid a square
			// root.
			const float minDistSqr = 0.15f * 0.15f;

			if ((trash.transform.position - position).sqrMagnitude < minDistSqr)
				return true;
		}

		return false;
	}

	public void addTrash(Trash trash)
	{
		// Adding the same item twice is ignored, so dirtCount and vomitCount are not counted
		// twice.
		if (dirt == null)
			dirt = new List<Trash>();
		else if (dirt.Contains(trash))
			return;
		
		if (trash is Vomit)
			vomitCount++;

		dirt.Add(trash);
		// dirtCount is the running sum of disgustFactor over all items in dirt.
		dirtCount += trash.disgustFactor;
	}

	public void removeTrash(Trash trash)
	{
		// Counts change only when the item was really in the list, and it is then removed with an
		// animation.
		if (trash != null && dirt.Remove(trash))
		{
			if (trash is Vomit)
				vomitCount--;

			dirtCount -= trash.disgustFactor;
			trash.animatedKill();
		}

		// Once the list is empty both counters are forced to zero, so float drift from repeated
		// add and subtract can't leave leftover dirt.
		if (!isDirty())
		{
			dirtCount = 0;
			vomitCount = 0;
		}
	}

	public bool isDirty()
	{
		return dirt != null && dirt.Count > 0;
	}

	protected override void onKill()
	{
		// The despawn sound is skipped for unserialized blocks and before a style is resolved.
		if (!dontSerialize && pathStyle != null)
		{
			Fabric.EventManager.Instance.PostEvent(pathStyle.despawnSoundEvent.name);
		}

		base.onKill();

		if (!isPreview)
			ConnectivityMapper.Instance.triggerRemapping();

		// Trash and attachments die with the path.
		if (dirt != null)
		{
			foreach (Trash trashItem in dirt)
				trashItem.Kill();
		}

		foreach (PathAttachment attachment in attachments)
		{
			if (attachment != null)
				attachment.Kill();
		}
	}

	public virtual PathStyleContainer getPathStyleContainer()
	{
		return ScriptableSingleton<AssetManager>.Instance.pathStyles;
	}

	public override void animateSpawn(int i, int length)
	{
		StartCoroutine(spawnAnimation(i, length));
	}

	/// <summary>
	/// Animates block i of a batch of length blocks, each delayed by i × 0.04 s unscaled, so i = 5
	/// waits 0.2 s. The tile drops from 0.2 above into place, the platform rises from 1 below, and
	/// the tile, platform and handrails grow from zero scale.
	/// </summary>
	IEnumerator spawnAnimation(int i, int length)
	{
		// this prevents a bug where the path scaling was being messed up by DOTween
		yield return new WaitForEndOfFrame();

		float delay = i * 0.04f;
		Vector3 scale = Vector3.zero;

		if (tile != null)
			tile.transform.localScale = scale;
		if (platform != null)
			platform.transform.localScale = scale;
		if (handrails != null)
			foreach (GameObject fence in handrails)
				fence.transform.localScale = scale;
		if(supports != null)
			foreach (Support support in supports)
				support.animateSpawn(delay);

		yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(delay));

		Vector3 tilePos = Vector3.zero;
		if (tile != null)
			tilePos = tile.transform.position;

		Vector3 platformPos = Vector3.zero;
		float platformTargetY = 0;
		if (platform != null)
		{
			platformPos = platform.transform.position;
			platformTargetY = platformPos.y;
			platformPos.y -= 1;
			platform.transform.position = platformPos;
		}

		float tileTargetY = tilePos.y;
		tilePos.y += 0.2f;

		float t = 0;
		while (t < 1)
		{
			// With a 60 fps frame time of about 0.0167 s, t grows by 0.25 a frame, so the loop
			// runs about four frames.
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 15f);
			// The scale lerps from its current value and uses t × 2, so it reaches full scale by t
			// = 0.5.
			scale = Vector3.Lerp(scale, Vector3.one, t * 2);

			if (tile != null)
			{
				tilePos.y = Mathf.Lerp(tilePos.y, tileTargetY, t);
				tile.transform.position = tilePos;
				tile.transform.localScale = scale;
			}

			if (platform != null)
			{
				platform.transform.localScale = scale;
				platformPos.y = Mathf.Lerp(platformPos.y, platformTargetY, t);
				platform.transform.position = platformPos;
			}

			if (handrails != null)
			{
				foreach (GameObject fence in handrails)
					fence.transform.localScale = scale;
			}

			yield return(null);
		}

		ShockwaveController.Instance.addShockwave(transform.position, 0.3f);
		GameObject plopParticles = Instantiate(ScriptableSingleton<AssetManager>.Instance.plopParticlesGO) as GameObject;
		plopParticles.transform.position = transform.position;

		// The last block of the batch plays the closing sound, and tunnel blocks play the tunnel
		// sound instead of the usual spawn sound.
		if (i == length - 1)
		{
			Fabric.EventManager.Instance.PostEvent(pathStyle.spawnLastSound.name);
		}
		else if (tunnel != null)
		{
			Fabric.EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.buildPathTunnel.name);
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent(pathStyle.spawnSound.name);
		}
	}

	public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
	{
		// Only a sign on the side facing fromBlock can block entry. A guest flag stops
		// non-employees, and each staff flag stops only its own staff type.
		if (__hasSigns)
		{
			int sideFrom = getConnectedSide(fromBlock);
			var textsign = attachments [sideFrom] as PathTextSign;
			if (textsign != null)
			{
				if (textsign.isNoEntryForGuests && !byPerson.isEmployee() || // employees can always enter
						(textsign.isNoEntryForJanitors && byPerson is Janitor ||
							textsign.isNoEntryForHaulers && byPerson is Handyman ||
							textsign.isNoEntryForMechanics && byPerson is Mechanic ||
							textsign.isNoEntryForSecurity && byPerson is Security ||
							textsign.isNoEntryForEntertainers && byPerson is Entertainer))
					return false;
			}
		}

		return base.canBeSteppedOn(fromBlock, byPerson);
	}

	public override bool canBeSelected()
	{
		return base.canBeSelected () && !gameController.park.hidePathsEnabled;
	}

	public virtual List<PathAttachmentPoint> getAttachmentPoints(PathAttachment forPathAttachment)
	{
		List<PathAttachmentPoint> points = new List<PathAttachmentPoint>();

		// A slope offers no points to attachments that can't be built on slopes.
		if (slope && !forPathAttachment.canBuildOnSlopes)
			return points;

		int bitmask = getTileMappingBitmask();

		// A side is offered only where no path connects, unless the attachment may be built across
		// paths.
		if ((bitmask & (int)Direction.POS_X) <= 0 || forPathAttachment.canBuildAcrossPaths)
			points.Add(new PathAttachmentPoint() { path = this, side = 0 });

		if ((bitmask & (int)Direction.POS_Z) <= 0 || forPathAttachment.canBuildAcrossPaths)
			points.Add(new PathAttachmentPoint() { path = this, side = 1 });

		if ((bitmask & (int)Direction.NEG_X) <= 0 || forPathAttachment.canBuildAcrossPaths)
			points.Add(new PathAttachmentPoint() { path = this, side = 2 });

		if ((bitmask & (int)Direction.NEG_Z) <= 0 || forPathAttachment.canBuildAcrossPaths)
			points.Add(new PathAttachmentPoint() { path = this, side = 3 });

		return points;
	}
		
	public override Vector3 makeValidWalkToPosition (Vector3 walkFrom, Vector3 walkTo)
	{
		if (__hasSeatings || __hasTrashBins)
		{
			// Seats or bins along the sides push walk targets toward the centre, within 0.15 on x
			// and z. An x offset of 0.3 moves walkTo.x back by 0.15, ending at centre + 0.15.
			const float notCenteredThreshold = 0.15f;

			Vector3 offsetWalkTo = walkTo - centerPosition;
			if (offsetWalkTo.x < -notCenteredThreshold)
				walkTo.x += -notCenteredThreshold - offsetWalkTo.x;
			else if (offsetWalkTo.x > notCenteredThreshold)
				walkTo.x += notCenteredThreshold - offsetWalkTo.x;

			if (offsetWalkTo.z < -notCenteredThreshold)
				walkTo.z += -notCenteredThreshold - offsetWalkTo.z;
			else if (offsetWalkTo.z > notCenteredThreshold)
				walkTo.z += notCenteredThreshold - offsetWalkTo.z;
		}

		return base.makeValidWalkToPosition (walkFrom, walkTo);
	}

	protected virtual void spawnCorrectTile()
	{
		if (tile != null)
		{
			Destroy (tile);
			tile = null;
		}

		// With no tiles on platforms and a platform present, the block shows only the platform.
		if (!pathStyle.spawnTilesOnPlatforms && platform != null)
			return;

		int bitmask = getTileMappingBitmask();

		if (slope)
		{
			tile = Instantiate(getTileMapper().tileRamp) as GameObject;
		}
		else
		{
			tile = getTileMapper().getTileFor(bitmask);
		}

		tile.GetComponent<Renderer>().sharedMaterial = pathStyle.material;
		tile.transform.parent = transform;
		// The small lift keeps the tile from z-fighting with the surface beneath it.
		tile.transform.localPosition = new Vector3(0, pathTileZFightOffsetY, 0);

		if (slope)
			tile.transform.localRotation = Quaternion.identity;

		if (!isPreview)
		{
			Utility.attachMouseSelectionCollidersRecursive(this.transform);
			RuntimeBatcher.Instance.addToBatchQueue(gameObject);
		}
	}

	protected virtual PathTileMapper getTileMapper()
	{
		return ScriptableSingleton<AssetManager>.Instance.pathTileMapper;
	}

	protected override PathTileMapper getPlatformTileMapper()
	{
		// Falls back to the base mapper while pathStyle is still unset.
		if (pathStyle == null)
			return base.getPlatformTileMapper();

		return pathStyle.platformTileMapper;
	}

	protected override void instantiatePlatform(int connectedSides)
	{
		if (slope)
		{
			platform = Instantiate(getPlatformTileMapper().tileRamp) as GameObject;
			platform.transform.parent = transform;
			platform.transform.localPosition = Vector3.zero;
			platform.transform.localRotation = Quaternion.identity;
			platform.isStatic = true;
		}
		else
			base.instantiatePlatform(connectedSides);
	}

	protected void instantiateTunnel(int connectedSides, PathTileMapper tileMapper)
	{
		if (slope)
		{
			tunnel = Instantiate(tileMapper.tileRamp) as GameObject;
			tunnel.transform.parent = transform;
			tunnel.transform.localPosition = Vector3.zero;
			tunnel.transform.localRotation = Quaternion.identity;
		}
		else
		{
			// A flat tunnel piece is chosen by the connected-sides bitmask, while a slope always
			// uses the ramp piece.
			tunnel = tileMapper.getTileFor(connectedSides);
			tunnel.transform.parent = transform;
			tunnel.transform.position = transform.position;
		}

		if (!isPreview)
		{
			// Only real tunnels are tagged and registered with the park, and their mouse colliders
			// are added disabled.
			tunnel.tag = "Tunnel";
			gameController.park.onAddedTunnelObject(tunnel);
			tunnel.AddComponent<MouseCollider>().enabled = false;
			foreach (Transform child in tunnel.transform)
			{
				child.gameObject.AddComponent<MouseCollider>().enabled = false;
			}
		}
	}

	/// <summary>
	/// Mirrors getAttachmentPoints: after connectivity changes, attachments on sides that now
	/// connect are destructed unless they may be built across paths.
	/// </summary>
	void destructInvalidAttachments()
	{
		bool anyDestructed = false;

		int bitmask = getTileMappingBitmask();

		if (((bitmask & (int)Direction.POS_X) != 0) && attachments [0] != null && !attachments [0].canBuildAcrossPaths)
		{
			attachments [0].destruct ();
			anyDestructed = true;
		}

		if (((bitmask & (int)Direction.POS_Z) != 0) && attachments [1] != null && !attachments [1].canBuildAcrossPaths)
		{
			attachments [1].destruct ();
			anyDestructed = true;
		}

		if (((bitmask & (int)Direction.NEG_X) != 0) && attachments [2] != null && !attachments [2].canBuildAcrossPaths)
		{
			attachments [2].destruct ();
			anyDestructed = true;
		}

		if (((bitmask & (int)Direction.NEG_Z) != 0) && attachments [3] != null && !attachments [3].canBuildAcrossPaths)
		{
			attachments [3].destruct ();
			anyDestructed = true;
		}

		// Cached flags are refreshed once, after all sides are checked.
		if (anyDestructed)
			onAttachmentsChanged ();
	}

	protected void spawnHandrails()
	{
		// Old handrails are destroyed, and the list is kept for reuse.
		if (handrails != null)
		{
			foreach(GameObject handrail in handrails)
				Destroy(handrail);

			handrails.Clear();
		}

		if (isBlueprint)
			return;

		// Tunnels get no handrails.
		if (tunnel != null)
			return;

		if(handrails == null)
			handrails = new List<GameObject>();

		int bitmask = getTileMappingBitmask ();

		// Each open side passes the neighbour offset that needsHandrailAt looks up, together with
		// its side index.
		if ((bitmask & (int)Direction.POS_X) <= 0)
			spawnHandrailAt(0, -1, 0);

		if ((bitmask & (int)Direction.POS_Z) <= 0)
			spawnHandrailAt(1, 0, 1);

		if ((bitmask & (int)Direction.NEG_X) <= 0)
			spawnHandrailAt(0, 1, 2);

		if ((bitmask & (int)Direction.NEG_Z) <= 0)
			spawnHandrailAt(-1, 0, 3);
	}

	protected virtual bool needsHandrailAt(int dx, int dz, int side)
	{
		// Missing terrain next to the block always gets a handrail.
		LandPatch patch = gameController.park.getTerrain(centerPosition, dx, 0, dz);
		if (patch == null)
			return true;

		bool isLowerThanUs;

		// A slope also railings land at equal height, while a flat path needs land strictly lower.
		if (slope)
			isLowerThanUs = (patch.getLowestHeight () <= intPosition.y);
		else
			isLowerThanUs = (patch.getLowestHeight () < intPosition.y);
		

		// A wall on that side at the same rounded height with removeAdjacentHandrails set
		// suppresses the handrail.
		if (isLowerThanUs && !slope)
		{
			// look for walls at side which have the flag "remove adjacent handrails"
			IEnumerable<Wall> walls = gameController.park.walls.getWallsForSide(intPosition.x, intPosition.z, side);
			foreach (Wall wall in walls)
			{
				if (wall.removeAdjacentHandrails && Mathf.RoundToInt(wall.transform.position.y) == intPosition.y)
					return false;
			}
		}

		return isLowerThanUs;
	}

	protected virtual void spawnHandrailAt(int dx, int dz, int side)
	{
		if (!needsHandrailAt(dx, dz, side))
			return;

		GameObject handrailPrefab = null;
		if (slope)
		{
			handrailPrefab = pathStyle.handRailRampGO;

			Vector3 directionTowardsLowerPatch = new Vector3(dx, 0, dz);
			// On a slope, a side whose neighbour direction lines up with the ramp's forward (|dot|
			// > 0.5) gets the straight rail, and other sides get the ramp rail.
			if (Mathf.Abs(Vector3.Dot(transform.forward, directionTowardsLowerPatch)) > 0.5f)
			{
				handrailPrefab = pathStyle.handRailGO;
			}
		}
		else
		{
			handrailPrefab = pathStyle.handRailGO;
		}

		if (handrailPrefab == null)
			return;

		GameObject handrailGO = Instantiate(handrailPrefab) as GameObject;
		setTopSidePosition(handrailGO, handrailDistance, side);
		// Kept in the list so the next spawnHandrails can destroy it.
		handrails.Add(handrailGO);

		if (slope)
			handrailGO.transform.localRotation = Quaternion.identity;
	}

	public virtual void addAttachment(PathAttachment attachment)
	{
		int side = 0;
		// The side is the first attachmentForwards entry within dot 0.8 of the attachment's
		// facing, and it stays 0 when none matches.
		var forward = attachment.transform.forward * attachment.getFacingDirection();

		for (int i = 0; i < attachmentForwards.Length; i++)
		{
			if (Vector3.Dot(forward, attachmentForwards[i]) > 0.8f)
			{
				side = i;
				break;
			}
		}

		setTopSidePosition(attachment.gameObject, attachmentDistance, side);
		attachment.transform.forward = getAttachmentForward(side) * attachment.getFacingDirection();

		// Any attachment already on that side is destructed and replaced.
		if (attachments [side] != null)
			attachments[side].destruct();

		attachments [side] = attachment;

		onAttachmentsChanged ();
	}

	public virtual void onAttachmentRemoved(PathAttachment attachment)
	{
		for (int i = 0; i < attachments.Length; i++)
		{
			// Clears every slot holding this attachment.
			if (attachments[i] == attachment)
				attachments[i] = null;
		}

		onAttachmentsChanged ();
	}
		
	void onAttachmentsChanged()
	{
		// Rebuilt from scratch over all four slots, then the vandalized count is refreshed.
		__hasSeatings = false;
		__hasTrashBins = false;
		__hasSigns = false;
		attachmentsCount = 0;

		foreach (PathAttachment attachment in attachments)
		{
			if (attachment == null)
				continue;

			if (!__hasSeatings && attachment is Seating)
				__hasSeatings = true;

			if (!__hasTrashBins && attachment is TrashBin)
				__hasTrashBins = true;

			if (!__hasSigns && attachment is PathTextSign)
				__hasSigns = true;
			
			attachmentsCount++;
		}

		updatedVandalizedObjectsCount ();
	}

	public bool canRestOn()
	{
		return __hasSeatings;
	}

	public bool hasTrashBins()
	{
		return __hasTrashBins;
	}

	public Seat getFreeSeat()
	{
		// Starting at a random side and wrapping spreads users across attachments: a start of 2
		// checks sides 2, 3, 0, 1.
		int position = UnityEngine.Random.Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment attachment = attachments[(position + i) % 4];
			if (attachment != null && attachment.canBeUsed() && attachment is Seating)
			{
				Seat seat = (attachment as Seating).getFreeSeat();
				if (seat != null)
					return seat;
			}
		}

		return null;
	}

	public TrashBin getEmptyTrashBin()
	{
		int position = UnityEngine.Random.Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment attachment = attachments[(position + i) % 4];
			if (attachment != null && attachment.canBeUsed() && attachment is TrashBin)
			{
				TrashBin bin = attachment as TrashBin;
				if (!bin.isFull())
					return bin;
			}
		}

		return null;
	}

	public TrashBin getTrashBinForEmptying()
	{
		int position = UnityEngine.Random.Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment attachment = attachments[(position + i) % 4];
			if (attachment != null && attachment.canBeUsed() && attachment is TrashBin)
			{
				TrashBin bin = attachment as TrashBin;
				if (!bin.reservedForEmptying && bin.requiresEmptying())
					return bin;
			}
		}

		return null;
	}

	public PathAttachment getVandalizedAttachment()
	{
		// Returns early when there are no attachments, skipping the random scan.
		if (attachmentsCount <= 0)
			return null;

		int standIndex = UnityEngine.Random.Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment attachment = attachments[(standIndex + i) % 4];
			if (attachment != null && attachment.hasBeenVandalized)
				return attachment;
		}

		return null;
	}

	public PathAttachment getAttachmentToVandalize()
	{
		if (attachmentsCount <= 0)
			return null;

		int standIndex = UnityEngine.Random.Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment attachment = attachments[(standIndex + i) % 4];
			if (attachment != null && attachment.canBeVandalized())
				return attachment;
		}

		return null;
	}

	public void updatedVandalizedObjectsCount()
	{
		vandalizedObjectsCount = 0;
		foreach (PathAttachment attachment in attachments)
		{
			if (attachment != null && attachment.hasBeenVandalized)
				vandalizedObjectsCount++;
		}
	}

	public Vector3 getAttachmentLocalPosition(int side)
	{
		// Local offset from the block's origin, distinct from the top-side world position below.
		return attachmentDirections[side] * attachmentDistance;
	}
		
	public Vector3 getAttachmentWorldPosition(int side)
	{
		return getTopSideWorldPosition(attachmentDistance, side);
	}

	public override string getDebugInfo ()
	{
		string debugString = base.getDebugInfo ();
		debugString += "\nDirt: " + dirtCount;
		debugString += "\nPersons: " + PeopleOnBlock;
		return debugString;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		// Older saves stored a style index. When the index is out of range, pathStyleID keeps its
		// current value.
		if (context.header.savegameVersion < 11)
		{
			int pathType = (int)(long)values["pathType"];
			if (getPathStyleContainer().getPathStyles().Count > pathType)
				this.pathStyleID = getPathStyleContainer().getPathStyles()[pathType].identifier;
		}

		// for saves prior to version 13 the attachments were still serialized in the path object (but they are deprecated because replaced with references from the attachment side)
		if (context.header.savegameVersion < 13 && values.ContainsKey("attachments"))
			Deserializer.Instance.addAfterDeserializationHandler(() =>
				{
					var attachments = (List<object>)values["attachments"];
					foreach (var attachmentReference in attachments)
					{
						if (attachmentReference != null)
						{
							var attachment = Deserializer.Instance.resolveReference<PathAttachment>((string)attachmentReference);
							if (attachment != null)
								attachment.attachToPath(this);
						}
					}
				});
	}

	/// <summary>
	/// A side of a specific path where an attachment may be placed.
	/// </summary>
	public struct PathAttachmentPoint
	{
		public Path path;
		public int side;
	}
}
