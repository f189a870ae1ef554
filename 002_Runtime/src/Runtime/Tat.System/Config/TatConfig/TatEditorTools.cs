using UnityEngine;

/// <summary>
/// External object that can hold editor-datastructures.
/// This can be attached to the TatConfig object.
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "TatEditorTools", menuName = "Tat/TatEditorTools", order = 2)]
public class TatEditorTools : ScriptableObject
    {
    }
