/*
 * Serializable data for one key binding and for a named group of bindings; InputManager indexes
 * both by their identifier strings.
 */
using UnityEngine;

[System.Serializable]
public class KeyMapping
{
    public string keyName;
    [Multiline]
    public string keyDescription;
    public string keyIdentifier;
    public string keyGroupIdentifier;
    public KeyCode defaultKeyCode;
    /// <summary>
    /// InputManager checks this code in addition to the one stored in Settings for the same
    /// identifier.
    /// </summary>
    public KeyCode fixedKeyCode;

    /// <summary>
    /// Name, description and group identifier are left null here.
    /// </summary>
    public KeyMapping(string keyIdentifier,  KeyCode defaultKeyCode,  KeyCode fixedKeyCode)
    {
        this.keyIdentifier = keyIdentifier;
        this.defaultKeyCode = defaultKeyCode;
        this.fixedKeyCode = fixedKeyCode;
    }
}

[System.Serializable]
public class KeyGroup
{
    public string keyGroupName;
    public string keyGroupIdentifier;

    public KeyGroup(string keyGroupIdentifier)
    {
        this.keyGroupIdentifier = keyGroupIdentifier;
    }
}
