/*
 * Save-file header holding version numbers, a name, a date and the mods whose objects were saved,
 * each listed once by identifier. addSerializedObject runs per saved object, asks AssetManager
 * which mod owns it and appends a new entry when that identifier is not yet listed. The other
 * methods only read the list.
 */
using ICSharpCode.SharpZipLib.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;
using Object = System.Object;

public class FileHeader : SerializedRawObject
{
	/// <summary>
	/// Fields marked Serialized are the ones written into and read from the header.
	/// </summary>
	[Serialized]
	public int savegameVersion;
	
	[Serialized]
	public int gameVersion;
	
	[Serialized] 
	public string gameVersionName;
	
	[Serialized]
	public string name;
	
	[Serialized]
	public long date;

    [Serialized]
    private List<ActiveModEntry> activeMods = new List<ActiveModEntry>();

    public class ActiveModEntry : SerializedRawObject
    {
        [Serialized]
        public string identifier;

        [Serialized]
        public string name;
    }

    public virtual void addSerializedObject(SerializedMonoBehaviour smb)
    {
        ModManager.ModEntry modEntry = ScriptableSingleton<AssetManager>.Instance.getModForSerializedMonoBehaviour(smb);

        // Objects owned by no mod add nothing; a mod already listed by identifier is skipped,
        // keeping entries unique.
        if(modEntry != null && !containsMod(modEntry.mod.Identifier))
        {
            ActiveModEntry newModEntry = new ActiveModEntry();

            newModEntry.identifier = modEntry.mod.Identifier;
            newModEntry.name = modEntry.mod.Name;

            activeMods.Add(newModEntry);
        }
    }

	public bool containsMod(string modIdentifier) {
        // Linear scan, so each added object costs time proportional to the number of listed mods.
        for (int i = 0; i < activeMods.Count; i++)
        {
            if (activeMods[i].identifier == modIdentifier)
                return true;
        }

        return false;
	}

    public bool containsMods()
    {
        return activeMods.Count > 0;
    }

    public ReadOnlyCollection<ActiveModEntry> getContainedMods()
    {
        // A read-only view over the live list, so entries added later still appear through it.
        return activeMods.AsReadOnly();
    }
}
