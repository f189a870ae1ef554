using UnityEngine;

// Makes the small park of StreamingAssets/Scenarios/Sandbox small.scenario in the scenario editor with the game's own
// code: the park size window, land ownership, a road with a guest spawn leading to the park entrance, a path inside, the janitors' trash
// dump beside it; GameController.saveGame writes it.
public static class ScenarioMaker
{
    public const int Size = 30, EntranceX = 15, EntranceZ = 6;

    // the new scenario's park size window, once shown: 30x30 and done, confirmed in its bubble; false until it is shown
    public static bool Resize()
    {
        var window = Object.FindObjectOfType<Parkitect.UI.ParkSizeSettingsWindow>();
        if (window == null || window.widthText.text == "") return false;
        window.widthText.text = window.lengthText.text = Size.ToString();
        window.onDone();
        Object.FindObjectOfType<Parkitect.UI.ConfirmationBubble>().confirm();
        return true;
    }

    public static void Build(Park park)
    {
        park.setParkName("Sandbox small");
        park.isSandbox = true;
        for (int x = 0; x < Size; x++)
            for (int z = EntranceZ; z < Size; z++) park.getTerrain(x, z).Ownership = LandPatch.OwnershipState.OWNED;
        int y = park.landHeight;
        for (int z = 0; z < EntranceZ - 1; z++) Place<Path>(Prefabs.Path, new Vector3(EntranceX + 0.5f, y, z + 0.5f));
        Place<Spawn>(Prefabs.Spawn, new Vector3(EntranceX + 0.5f, y, 0.5f));
        Place<ParkEntrance>(Prefabs.ParkEntrance, new Vector3(EntranceX + 0.5f, y, EntranceZ));
        for (int z = EntranceZ + 1; z < EntranceZ + 8; z++) Place<Path>(Prefabs.Path, new Vector3(EntranceX + 0.5f, y, z + 0.5f));
        for (int x = EntranceX - 4; x <= EntranceX + 4; x++)
            if (x != EntranceX) Place<Path>(Prefabs.Path, new Vector3(x + 0.5f, y, EntranceZ + 7.5f));
        Place<TrashDump>(Prefabs.TrashDumpStandalone, new Vector3(EntranceX - 0.5f, y, EntranceZ + 1.5f));
    }

    static T Place<T>(Prefabs prefab, Vector3 position) where T : SerializedMonoBehaviour
    {
        var o = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<T>(prefab, position, Quaternion.identity);
        o.Initialize();
        return o;
    }
}
