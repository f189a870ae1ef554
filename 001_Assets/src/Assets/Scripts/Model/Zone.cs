/*
 * Named, coloured group of land patches keyed by patch ID. Employee path blocks standing on its
 * tiles are attached to the zone. Adding or removing a tile checks every height of that tile's
 * column for EmployeePath blocks, and removing the last tile asks the park to remove the zone. The
 * tile set is saved as protobuf-encoded coordinates in base64 and resolved back into patches in a
 * handler run after deserialization.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using ProtoBuf;
using System.IO;

public class Zone : SerializedRawObject {
    private string __name;
    private Color __color;

    private Dictionary<int, LandPatch> tileIDLandPatchAssoc = new Dictionary<int, LandPatch>();

    public delegate void OnNameChangedHandler();
    public event OnNameChangedHandler OnNameChanged;

    public delegate void OnColorChangedHandler();
    public event OnColorChangedHandler OnColorChanged;

    public delegate void OnRemoveHandler();
    public event OnRemoveHandler OnRemove;

    [Serialized]
    public string Name {
        get {
            return __name;
        }
        set {
            __name = value;
            // The park's zone-change notice below fires even when this event has no listeners.
            if(OnNameChanged != null)
                OnNameChanged();

            GameController.Instance.park.triggerOnZonesChanged();
        }
    }

    [Serialized]
    public Color Color {
        get {
            return __color;
        }
        set {
            __color = value;
            if(OnColorChanged != null)
                OnColorChanged();
        }
    }

    public void addLandPatch(LandPatch landPatch) {
        int id = landPatch.getID();
        // A duplicate ID is not stored again, but the paths in its column are still attached.
        if(!tileIDLandPatchAssoc.ContainsKey(id)) {
            tileIDLandPatchAssoc.Add(id, landPatch);
        }

        for(int y = 0; y < GameController.Instance.park.ySize; y++) {
            EmployeePath path = GameController.Instance.park.blockData.getBlock(landPatch.x, y, landPatch.z) as EmployeePath;
            if(path != null) {
                path.attachToZone(this);
            }
        }
    }

    public void removeLandPatch(LandPatch landPatch) {
        // Removing the last tile removes the zone from the park. An unknown tile leaves the set as
        // it is, but the paths in its column are still detached.
        if(tileIDLandPatchAssoc.Remove(landPatch.getID()) && tileIDLandPatchAssoc.Values.Count <= 0) {
            GameController.Instance.park.removeZone(this);
        }

        for(int y = 0; y < GameController.Instance.park.ySize; y++) {
            EmployeePath path = GameController.Instance.park.blockData.getBlock(landPatch.x, y, landPatch.z) as EmployeePath;
            if(path != null) {
                path.attachToZone(null);
            }
        }
    }

    public bool contains(Vector3 position) {
        // Flooring maps a world position to the tile that contains it; for example, (3.7, y, 1.2)
        // maps to tile (3, 1).
        return contains(LandPatch.getLandPatchID(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z)));
    }

    public bool contains(LandPatch landPatch) {
        return contains(landPatch.getID());
    }

    private bool contains(int landPatchID) {
        return tileIDLandPatchAssoc.ContainsKey(landPatchID);
    }

    public void remove() {
        List<LandPatch> patches = getLandPatches();

        // Clears each tile's Zone and detaches the paths in its column; this loop does not change
        // the zone's own dictionary.
        for(int i = patches.Count - 1; i >= 0; i--) {
            patches[i].Zone = null;

            for(int y = 0; y < GameController.Instance.park.ySize; y++) {
                EmployeePath path = GameController.Instance.park.blockData.getBlock(patches[i].x, y, patches[i].z) as EmployeePath;
                if(path != null) {
                    path.attachToZone(null);
                }
            }
        }
    }

    public void triggerOnRemoveHandlers() {
        if(OnRemove != null) {
            OnRemove();
        }
    }

    public List<LandPatch> getLandPatches() {
        return new List<LandPatch>(tileIDLandPatchAssoc.Values);
    }

    public Vector3 getCenterPoint() {
        Vector3 center = Vector3.zero;

        foreach(LandPatch landPatch in tileIDLandPatchAssoc.Values) {
            // Each tile counts at its centre: tiles (0, 0) and (2, 0) give x 1.5 and z 0.5.
            center.x += landPatch.x + 0.5f;
            center.z += landPatch.z + 0.5f;
        }

        // With no tiles this divides zero by zero, and the centre becomes NaN.
        center.x /= tileIDLandPatchAssoc.Values.Count;
        center.z /= tileIDLandPatchAssoc.Values.Count;
        center.y = GameController.Instance.park.getHeightAt(center);

        return center;
    }

    public override bool canBeReferenced() {
        return true;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values) {
        // The base fields are written first; the tiles are then added under the "tiles" key.
        base.serialize(context, values);

        List<TileCoordinate> tiles = new List<TileCoordinate>();
        foreach(LandPatch patch in tileIDLandPatchAssoc.Values) {
            TileCoordinate tileCoordinate = new TileCoordinate();
            tileCoordinate.x = patch.x;
            tileCoordinate.z = patch.z;
            tiles.Add(tileCoordinate);
        }

        string serializedTiles;
        using(MemoryStream ms = new MemoryStream()) {
            Serializer.Serialize(ms, tiles);
            ms.Flush();
            ms.Position = 0;
            // Base64 lets the binary protobuf data be stored as a string value.
            serializedTiles = Convert.ToBase64String(ms.ToArray());
        }

        values.Add("tiles", serializedTiles);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);

        List<TileCoordinate> tileCoordinates = new List<TileCoordinate>();
        // A missing key leaves an empty list, so the zone comes back with no tiles.
        if(values.ContainsKey("tiles")) {
            byte[] serializedTiles = Convert.FromBase64String((string) values["tiles"]);
            using(MemoryStream ms = new MemoryStream(serializedTiles)) {
                ms.Seek(0, SeekOrigin.Begin);
                tileCoordinates = Serializer.Deserialize<List<TileCoordinate>>(ms);
            }
        }

        // Tiles are resolved in a handler that runs after deserialization. For each one the
        // patch's Zone is set and then addLandPatch stores it and attaches its paths.
        Deserializer.Instance.addAfterDeserializationHandler(delegate {
            foreach(TileCoordinate coordinate in tileCoordinates) {
                LandPatch patch = GameController.Instance.park.getTerrain(coordinate.x, coordinate.z);
                patch.Zone = this;
                addLandPatch(patch);
            }
        });
    }
}
