/*
 * Implements an object placed on one side of a Path. It stores a serialized reference to that
 * path, registers with it in Initialize and unregisters in onKill. Vandalism tilts the object and
 * can swap in a broken mesh. Repair charges the build price and restores the saved rotation and
 * mesh.
 */
using System;
using UnityEngine;

[SerializedPosition]
[SerializedRotation]
public class PathAttachment : BuildableObject
{
	[SerializedReference]
	public Path path { get; private set; }
  
	/// <summary>
	/// Flag if this object has been vandalized now. Only additional objects can be vandalized by guests and is then repaired by the janitor.
	/// </summary>
	[Serialized]
	[DontSerializeIfValue(false)]
	public bool hasBeenVandalized { get; private set; }

	/// <summary>
	/// Rotation captured in Initialize, used as the base for both states and as the rotation that
	/// gets saved, so a random tilt is never written out.
	/// </summary>
	Quaternion serializedRotation;

	public bool canBuildOnSlopes = false;
	public bool canBuildOnQueues = false;
	public bool canBuildAcrossPaths = false;

	public Mesh brokenModel;
	Mesh originalMesh;

	public override void Initialize()
	{
		base.Initialize();

		// Previews never take a path slot.
		if (!isPreview && path != null)
			path.addAttachment(this);
		
		// Captured before updateVandalizedState so a loaded vandalized object tilts from its saved
		// rotation.
		serializedRotation = transform.rotation;
		updateVandalizedState();
	}

	protected override void onKill()
	{
		base.onKill();

		if(path != null)
			path.onAttachmentRemoved(this);
	}

	public void attachToPath(Path path)
	{
		this.path = path;
	}

	public override SerializedMonoBehaviour getRootObject()
	{
		if (path == null)
			return null;

		return path.getRootObject();
	}

	public virtual int getFacingDirection()
	{
		return 1;
	}

	public virtual bool isVandalizable()
	{
		return true;
	}

	public virtual bool canBeVandalized()
	{
		return !hasBeenVandalized && isVandalizable ();
	}

	public virtual void vandalize()
	{
		if (hasBeenVandalized)
			return;

		hasBeenVandalized = true;
		updateVandalizedState();
		path.updatedVandalizedObjectsCount();
	}

	public virtual void repair()
	{
		if (!hasBeenVandalized)
			return;

		hasBeenVandalized = false;
		
		// The repair is charged at the object's real price as a construction expense.
		gameController.park.parkInfo.moneyTransaction(-getRealPrice(), MonthlyTransactions.Transaction.CONSTRUCTION); // repair at cost
		
		updateVandalizedState();
        path.updatedVandalizedObjectsCount();

        // visual effect to indicate 'repair'
        GameObject particlesGO = Instantiate(ScriptableSingleton<AssetManager>.Instance.pathAttachmentRepairParticlesGO) as GameObject;
        particlesGO.transform.parent = transform;
        particlesGO.transform.localPosition = Vector3.zero;
        particlesGO.transform.localRotation = Quaternion.identity;
        Destroy (particlesGO, 10f);
    }

	public virtual bool canBeUsed()
	{
		return !hasBeenVandalized;
	}

	protected virtual void updateVandalizedState()
	{
		MeshFilter filter = GetComponent<MeshFilter>();

		if (hasBeenVandalized)
		{
			transform.rotation = serializedRotation;
			// Tilts by 4 to 10 degrees on x and 4 to 8 on y, each with a random sign, and by -5 to
			// 5 on z.
			transform.Rotate(
				UnityEngine.Random.Range(4f, 10f) * (UnityEngine.Random.value > 0.5f ? 1 : -1),
				UnityEngine.Random.Range(4f, 8f) * (UnityEngine.Random.value > 0.5f ? 1 : -1),
				UnityEngine.Random.Range(-5f, 5f));

			if (brokenModel != null && filter != null)
			{
				// The original mesh is stored so repair can restore it.
				originalMesh = filter.sharedMesh;
				filter.sharedMesh = brokenModel;
			}
		}
		else
		{
			transform.rotation = serializedRotation;

			if (originalMesh != null)
			{
				filter.sharedMesh = originalMesh;
			}
		}
	}

	public override Quaternion getRotationForSerialization()
	{
		return serializedRotation;
	}

	public override Builder instantiateBuilder()
	{
		// The builder is given this object as the thing it places.
		var builder = Instantiate(ScriptableSingleton<AssetManager>.Instance.pathAttachmentBuilderGO) as Builder;
		builder.builtObjectGO = this;

		return builder;
	}
}
