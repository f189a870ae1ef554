/*
 * Initialize adds the object to the GameController's saved objects, and Kill or OnDestroy takes it
 * out again. Kill runs once: first onKill, then every OnKillListener on the object or its
 * children, then OnKilled, then removal and Destroy of the whole GameObject. serialize writes
 * position and rotation as lists of doubles under the keys pos and rot, and deserialize reads them
 * back. getId asks Serializer.nextId for an id the first time one is needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

///<summary>
///Base of every object of the park that goes into savegames and blueprints: its [Serialized] members, position and
///rotation are written by the Serializer, it registers itself with the GameController's saved objects.
///</summary>
public class SerializedMonoBehaviour : MonoBehaviour, ISerialized {

	public delegate void OnStartedHandler();
	public event OnStartedHandler OnStarted;

	public delegate void OnKilledHandler();
	public event OnKilledHandler OnKilled;

	[NonSerialized] public bool isPreview;
	[NonSerialized] public bool isBlueprint;
	[NonSerialized] public bool dontSerialize;

	/// <summary>
	/// Set in Initialize only for objects not loaded from a save, so loaded objects keep their
	/// stored time; setIsDeserialized(true) must be called before Initialize for that to work.
	/// </summary>
	[Serialized] public int spawnedAtTime { get; private set; }

	[SerializeField] private string referenceName;
	/// <summary>
	/// The empty string marks an id not yet assigned; calling setId(string.Empty) makes the next
	/// getId draw a new one.
	/// </summary>
	[NonSerialized] private string id = string.Empty;
	[NonSerialized] private bool __canBeDestroyed = true;
	[NonSerialized] private bool isKilled;
	[NonSerialized] private int debugLoadedFromLineNumber = -1;

	public bool hasBeenInitialized { get; private set; }

	public bool isDeserialized { get; private set; }

	protected SerializationContext deserializedFromContext { get; private set; }

	public GameController gameController {
		get { return GameController.Instance; }
	}

	protected virtual void Awake() {
	}

	public virtual void Start() {
		if (OnStarted != null) {
			OnStarted();
		}
	}

	protected virtual void Reset() {
	}

	protected virtual void OnDestroy() {
		if (GameController.Instance != null) { // one destroyed unkilled (a catalog preview's car, registered before it was marked a preview) leaves the saved objects too
			GameController.Instance.removeSerializedObject(this);
		}
	}

	public virtual void Initialize() {
		hasBeenInitialized = true;
		if (!isDeserialized) {
			spawnedAtTime = ParkInfo.ParkTime;
		}
		if (GameController.Instance != null) {
			GameController.Instance.addSerializedObject(this);
		}
	}

	public bool canBeSerialized() {
		// Previews and objects flagged dontSerialize stay out of savegames and blueprints.
		return !dontSerialize && !isPreview;
	}

	public virtual bool canBeReferenced() {
		return true;
	}

	public virtual string getReferenceName() {
		if (string.IsNullOrEmpty(referenceName)) {
			// Example: an instance named "Bench(Clone) " gets "Bench"; the result is cached in
			// referenceName.
			referenceName = name.Replace("(Clone)", string.Empty).Trim();
		}
		return referenceName;
	}

	public virtual string getId() {
		if (id == string.Empty) {
			id = Serializer.nextId(this);
		}
		return id;
	}

	public virtual void setId(string id) {
		this.id = id;
	}

	public void setIsDeserialized(bool value) {
		isDeserialized = value;
	}

	public virtual void serialize(SerializationContext context, Dictionary<string, object> values) {
		Vector3 position = transform.position;
		Quaternion rotation = getRotationForSerialization();
		// Components are widened to double for the JSON writer; the rotation comes from
		// getRotationForSerialization, which subclasses may override.
		values["pos"] = new List<object> { (double)position.x, (double)position.y, (double)position.z };
		values["rot"] = new List<object> { (double)rotation.x, (double)rotation.y, (double)rotation.z, (double)rotation.w };
	}

	public virtual void deserialize(SerializationContext context, Dictionary<string, object> values) {
		deserializedFromContext = context;
		object value;
		// A missing key leaves the transform as it is; Convert.ToSingle accepts whatever numeric
		// type the parsed JSON holds.
		if (values.TryGetValue("pos", out value)) {
			List<object> p = (List<object>)value;
			transform.position = new Vector3(Convert.ToSingle(p[0]), Convert.ToSingle(p[1]), Convert.ToSingle(p[2]));
		}
		if (values.TryGetValue("rot", out value)) {
			List<object> r = (List<object>)value;
			transform.rotation = new Quaternion(Convert.ToSingle(r[0]), Convert.ToSingle(r[1]), Convert.ToSingle(r[2]), Convert.ToSingle(r[3]));
		}
	}

	public string getJSONString(SerializationContext context) {
		return MiniJSON.Json.Serialize(Serializer.serialize(context, this));
	}

	public virtual Quaternion getRotationForSerialization() {
		return transform.rotation;
	}

	public virtual void upgradeSavegame(SerializationContext context) {
	}

	public virtual SerializedMonoBehaviour getRootObject() {
		return this;
	}

	public virtual void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis) {
		// The Contains check keeps an object from being listed twice when several owners collect
		// it.
		if (!objectsBelongingToThis.Contains(this)) {
			objectsBelongingToThis.Add(this);
		}
	}

	public virtual bool canBeDestroyed() {
		return __canBeDestroyed;
	}

	public void setCanBeDestroyed(bool canBeDestroyed) {
		__canBeDestroyed = canBeDestroyed;
	}

	public virtual bool requiresDestroyConfirmation() {
		return false;
	}

	public virtual bool canBeSelected() {
		return true;
	}

	public virtual bool TryKill() {
		if (!canBeDestroyed()) {
			return false;
		}
		Kill();
		return true;
	}

	public virtual void Kill() {
		// The flag makes repeated or re-entrant Kill calls, such as one made from a listener,
		// return at once.
		if (isKilled) {
			return;
		}
		isKilled = true;
		onKill();
		// GetComponentsInChildren also finds listeners on this object's own GameObject.
		foreach (OnKillListener listener in GetComponentsInChildren<OnKillListener>()) {
			listener.onKill();
		}
		if (OnKilled != null) {
			OnKilled();
		}
		if (GameController.Instance != null) {
			GameController.Instance.removeSerializedObject(this);
		}
		Destroy(gameObject);
	}

	protected virtual void onKill() {
	}

	public virtual Builder instantiateBuilder() {
		return null;
	}

	public virtual string getName() {
		return getReferenceName();
	}

	public virtual string getDescription() {
		return string.Empty;
	}

	public virtual void onOpenInfoWindow() {
	}

	public void attachMaterialManagerByObject(string tag, Material material) {
		// Only the material is passed, with no property block.
		Utility.attachMaterialManagerByObject(this, tag, material, null);
	}

	public void destroyMaterialManagerByObject(string tag) {
		Utility.destroyMaterialManagerByObject(this, tag);
	}

	public void setDebugLoadedFromLineNumber(int lineNumber) {
		debugLoadedFromLineNumber = lineNumber;
	}

	public string getDebugData() {
		// Reads the id field directly, so an object never given an id shows an empty one, e.g.
		// "Bench # at (1.0, 0.0, 2.0)".
		string data = getReferenceName() + " #" + id + " at " + transform.position;
		// Only objects given a line number through setDebugLoadedFromLineNumber report it; -1
		// means none was set.
		if (debugLoadedFromLineNumber >= 0) {
			data += ", savegame line " + debugLoadedFromLineNumber;
		}
		return data;
	}
}
