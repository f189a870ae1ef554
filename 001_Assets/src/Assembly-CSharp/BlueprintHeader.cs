/*
 * Serialized as the first record of a blueprint file, this header lists, without duplicates, the
 * reference names of the tracked rides, flat rides and deco the blueprint contains. When saving,
 * each object passes through addSerializedObject, which sorts it into one of the three lists. When
 * loading, tryDeserialize reads the first record and checks its version, and deserialize maps the
 * older single types list onto tracked rides.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;
using System.Linq;
using ICSharpCode.SharpZipLib.GZip;
using System.Security.Cryptography;
using System.Linq.Expressions;

public class BlueprintHeader : FileHeader {
	[Serialized]public float approximateCost;
    [Serialized]public string manufacturerName;
    /// <summary>
    /// Read from files older than savegameVersion 12, where deserialize treats it as the tracked
    /// ride list.
    /// </summary>
    [Serialized]private List<string> types = new List<string>();
    [Serialized]private List<string> trackedRideTypes = new List<string>();
    [Serialized]private List<string> flatRideTypes = new List<string>();
    [Serialized]private List<string> decoTypes = new List<string>();

    private IList<string> allTypes;

    public BlueprintHeader() {
        
    }
	
	/// <summary>
	/// Returns the deserializer only when its first object is a BlueprintHeader with
	/// savegameVersion from 0 to 23. A throwing constructor, a file with no objects, a different
	/// first object or a version such as 24 all give null.
	/// </summary>
	public static SavegameDeserializer tryDeserialize(string filePath) {
        SavegameDeserializer savegameDeserializer = null;
        try {
            savegameDeserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Blueprint));
        } catch (Exception e) {
            Debug.LogWarning("Failed instantiating deserializer for " + filePath + ": " + e);
            return null;
        }

        ISerialized serializedHeader = null;
        // Only the first yielded object is taken, which is the header line getSerialized writes
        // before any object.
        using (IEnumerator<ISerialized> e = savegameDeserializer.loadNextObject().GetEnumerator()) {
            if (e.MoveNext()) {
                serializedHeader = e.Current;
            }
        }
        BlueprintHeader header = serializedHeader as BlueprintHeader;

        if (header == null || header.savegameVersion < 0 || header.savegameVersion > 23) {
            return null;
        }

        return savegameDeserializer;
    }

    public override void addSerializedObject(SerializedMonoBehaviour smb) {
        base.addSerializedObject(smb);

        addTypeFor(smb);
    }

    /// <summary>
    /// Objects that are none of the three kinds add no type.
    /// </summary>
    private void addTypeFor(SerializedMonoBehaviour smb) {
        if (smb is TrackedRide) {
            addTrackedRideType(smb.getReferenceName());
        } else if (smb is FlatRide) {
            addFlatRideType(smb.getReferenceName());
        } else if (smb is Deco) {
            addDecoType(smb.getReferenceName());
        }
    }

	private void addTrackedRideType(string type) {
        if (trackedRideTypes.Contains(type)) {
            return;
        }

        trackedRideTypes.Add(type);
    }

    private void addFlatRideType(string type) {
        if (flatRideTypes.Contains(type)) {
            return;
        }

        flatRideTypes.Add(type);
    }

    private void addDecoType(string type) {
        if (decoTypes.Contains(type)) {
            return;
        }

        decoTypes.Add(type);
    }

    /// <summary>
    /// Built on the first call and cached, so types added afterwards do not appear in the returned
    /// list. Order is tracked rides, then flat rides, then deco.
    /// </summary>
    public IList<string> getAllTypes() {
        if (allTypes == null) {
            List<string> copy = new List<string>();
            copy.AddRange(trackedRideTypes);
            copy.AddRange(flatRideTypes);
            copy.AddRange(decoTypes);

            allTypes = copy.AsReadOnly();
        }
        return allTypes;
    }

    public IList<string> getTrackedRideTypes() {
        return trackedRideTypes.AsReadOnly();
    }

    public IList<string> getFlatRideTypes() {
        return flatRideTypes.AsReadOnly();
    }

    public IList<string> getDecoTypes() {
        return decoTypes.AsReadOnly();
    }

    public bool containsTrackedRides() {
        return trackedRideTypes.Count > 0;
    }

    public bool containsFlatRides() {
        return flatRideTypes.Count > 0;
    }

    public bool containsDeco() {
        return decoTypes.Count > 0;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);

        // handle blueprints older than savegameVersion 12
        if (savegameVersion < 12) {
            // Older files kept every type in one list, which becomes the tracked ride list here.
            trackedRideTypes = types;
        }
    }
}
