/*
 * Keeps the game's key bindings and their groups in lookup tables and answers per-frame key
 * queries for them. OnEnable registers the serialized default mappings and groups through the same
 * public register methods other callers use. While modContext is set, a mapping registered without
 * a group is filed under a group built from that mod's identifier and name. The static getKey,
 * getKeyDown, getKeyUp and getAxisRaw calls resolve an identifier to two key codes, the one held
 * in Settings and the mapping's fixedKeyCode, and report true when either one matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputManager : ScriptableSingleton<InputManager>, IExtractString
{
    [System.NonSerialized]
    public ModManager.ModEntry modContext;
    
    [SerializeField]
    private List<KeyMapping> defaultKeyMappings = new List<KeyMapping>();
    [SerializeField]
    private List<KeyGroup> defaultKeyGroups = new List<KeyGroup>();
    
    [System.NonSerialized]
    private Dictionary<string, KeyMapping> keyIdentifierKeyMappingAssoc = new Dictionary<string, KeyMapping>();
    [System.NonSerialized]
    private List<KeyMapping> registeredKeyMappings = new List<KeyMapping>();
    
    [System.NonSerialized]
    private Dictionary<string, KeyGroup> keyGroupIdentifierKeyGroupAssoc = new Dictionary<string, KeyGroup>();
    [System.NonSerialized]
    private List<KeyGroup> registeredKeyGroups = new List<KeyGroup>();
    

    public void OnEnable()
    {
        foreach (KeyMapping defaultKeyMapping in defaultKeyMappings)
            registerKeyMapping(defaultKeyMapping);
        
        foreach (KeyGroup defaultKeyGroup in defaultKeyGroups)
            registerKeyGroup(defaultKeyGroup);
    }

    public void registerKeyMapping(KeyMapping keyMapping)
    {
        // Re-registering an identifier replaces the earlier mapping: the old one is removed from
        // both collections first, so the list never holds two mappings with the same identifier.
        if (keyIdentifierKeyMappingAssoc.ContainsKey(keyMapping.keyIdentifier))
            unregisterKeyMapping(keyMapping.keyIdentifier);
        
        keyIdentifierKeyMappingAssoc[keyMapping.keyIdentifier] = keyMapping;
        registeredKeyMappings.Add(keyMapping);

        // This runs after the mapping is stored, so mappings registered while modContext is null
        // keep their empty group identifier.
        if (string.IsNullOrEmpty(keyMapping.keyGroupIdentifier) && modContext != null)
        {
            var modKeyGroup = new KeyGroup(modContext.mod.Identifier);
            modKeyGroup.keyGroupName = modContext.mod.Name;
            
            // registerKeyGroup replaces any group already stored under the mod's identifier, so a
            // mod with several group-less mappings ends up with a single group entry, the latest
            // one created.
            registerKeyGroup(modKeyGroup);
            
            keyMapping.keyGroupIdentifier = modKeyGroup.keyGroupIdentifier;
        }
    }
    
    private void unregisterKeyMapping(string keyIdentifier)
    {
        // The indexer throws for an unknown identifier; the only caller checks ContainsKey first.
        unregisterKeyMapping(keyIdentifierKeyMappingAssoc[keyIdentifier]);
    }
    
    public void unregisterKeyMapping(KeyMapping keyMapping)
    {
        // The table entry is dropped only when this exact instance was in the list, so passing a
        // different mapping that shares an identifier leaves the registered one in place.
        if (registeredKeyMappings.Remove(keyMapping))
            keyIdentifierKeyMappingAssoc.Remove(keyMapping.keyIdentifier);
    }

    public IList<KeyMapping> getRegisteredKeyMappings()
    {
        // A read-only view of the live list: later registrations show through it, but callers
        // cannot add or remove entries.
        return registeredKeyMappings.AsReadOnly();
    }

    public void registerKeyGroup(KeyGroup keyGroup)
    {
        if (keyGroupIdentifierKeyGroupAssoc.ContainsKey(keyGroup.keyGroupIdentifier))
            unregisterKeyGroup(keyGroup.keyGroupIdentifier);
        
        keyGroupIdentifierKeyGroupAssoc[keyGroup.keyGroupIdentifier] = keyGroup;
        registeredKeyGroups.Add(keyGroup);
    }
    
    private void unregisterKeyGroup(string keyGroupIdentifier)
    {
        unregisterKeyGroup(keyGroupIdentifierKeyGroupAssoc[keyGroupIdentifier]);
    }
    
    public void unregisterKeyGroup(KeyGroup keyGroup)
    {
        if (registeredKeyGroups.Remove(keyGroup))
            keyGroupIdentifierKeyGroupAssoc.Remove(keyGroup.keyGroupIdentifier);
    }

    public IList<KeyGroup> getKeyGroups()
    {
        return registeredKeyGroups.AsReadOnly();
    }

    public KeyMapping getKeyMapping(string keyIdentifier)
    {
        // Unknown identifiers give null rather than an exception.
        if (keyIdentifierKeyMappingAssoc.ContainsKey(keyIdentifier))
            return keyIdentifierKeyMappingAssoc[keyIdentifier];
        
        return null;
    }
    
    private static KeyCode getMappedKeyCode(string keyIdentifier)
    {
        // The first of the two key codes checked per identifier comes from Settings;
        // getFixedKeyCode supplies the second.
        return Settings.Instance.getKeyMapping(keyIdentifier);
    }

    private static KeyCode getFixedKeyCode(string keyIdentifier)
    {
        var instance = Instance;
        KeyMapping keyMapping;
        // An unregistered identifier yields KeyCode.None, so only the Settings code can match it.
        if (instance.keyIdentifierKeyMappingAssoc.TryGetValue(keyIdentifier, out keyMapping))
            return keyMapping.fixedKeyCode; 
        
        return KeyCode.None; 
    }

    public static bool getKey(string keyIdentifier)
    {
        return Input.GetKey(getMappedKeyCode(keyIdentifier)) || Input.GetKey(getFixedKeyCode(keyIdentifier));
    }

    /// <summary>
    /// True as soon as any listed identifier matches; an empty list gives false. A call with a
    /// single string binds to the non-params overload above.
    /// </summary>
    public static bool getKey(params string[] keyIdentifier)
    {
        for (int i = 0; i < keyIdentifier.Length; i++)
            if (Input.GetKey(getMappedKeyCode(keyIdentifier[i])) || Input.GetKey(getFixedKeyCode(keyIdentifier[i])))
                return true;
        
        return false;
    }
    
    public static bool getKeyDown(string keyIdentifier)
    {
        return Input.GetKeyDown(getMappedKeyCode(keyIdentifier)) || Input.GetKeyDown(getFixedKeyCode(keyIdentifier));
    }

    public static bool getKeyDown(params string[] keyIdentifier)
    {
        for (int i = 0; i < keyIdentifier.Length; i++)
            if (Input.GetKeyDown(getMappedKeyCode(keyIdentifier[i])) || Input.GetKeyDown(getFixedKeyCode(keyIdentifier[i])))
                return true;
        
        return false;
    }

    public static bool getKeyUp(string keyIdentifier)
    {
        return Input.GetKeyUp(getMappedKeyCode(keyIdentifier)) || Input.GetKeyUp(getFixedKeyCode(keyIdentifier));
    }

    public static bool getKeyUp(params string[] keyIdentifier)
    {
        for (int i = 0; i < keyIdentifier.Length; i++)
            if (Input.GetKeyUp(getMappedKeyCode(keyIdentifier[i])) || Input.GetKeyUp(getFixedKeyCode(keyIdentifier[i])))
                return true;
        
        return false;
    }

    /// <summary>
    /// Gives -1, 0 or 1: only the negative key held gives -1, only the positive gives 1, and both
    /// or neither held cancel to 0.
    /// </summary>
    public static int getAxisRaw(string negativeAxisKeyIdentifier, string positiveAxisKeyIdentifier)
    {
        int retVal = 0;

        if (getKey(negativeAxisKeyIdentifier))
            retVal -= 1;
        if (getKey(positiveAxisKeyIdentifier))
            retVal += 1;

        return retVal;
    }

    /// <summary>
    /// Yields only the serialized defaults, name then description for each mapping, then each group
    /// name; mappings and groups registered later are not included.
    /// </summary>
    public IEnumerable<string> extractString()
    {
        foreach(var mapping in defaultKeyMappings)
        {
            yield return mapping.keyName;
            yield return mapping.keyDescription;
        }
            
        foreach (var keyGroup in defaultKeyGroups)
            yield return keyGroup.keyGroupName;
    }
}
