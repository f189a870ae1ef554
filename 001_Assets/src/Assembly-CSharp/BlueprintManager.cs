/*
 * Keeps the in-memory catalogue of blueprint PNGs from the built-in and user folders, indexed by
 * path, in a flat list and by contained type. Loading walks the folders and registers each file; a
 * file is reparsed only when its size or write time changed. updateCache then drops entries whose
 * files are gone. registerFile and unregisterFile keep the three collections in step and raise
 * OnBlueprintChanged with the deleted flag.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;
using System.Collections.ObjectModel;
using UnityEngine;

public class BlueprintManager {

	/// <summary>
	/// Raised with deleted false after a file is parsed and registered, and with true when its path
	/// is removed from the map.
	/// </summary>
	public delegate void OnBlueprintChangedHandler(BlueprintFile blueprintFile, bool deleted);

	private static BlueprintManager __instance;

    public event OnBlueprintChangedHandler OnBlueprintChanged;

	private bool loadedBuiltInFiles;

	private Dictionary<string, BlueprintFile> pathBlueprintFileAssoc = new Dictionary<string, BlueprintFile>();
	/// <summary>
	/// Maps a reference name to every blueprint containing that type; keys are only ever added, and
	/// their lists are emptied by unregisterFile.
	/// </summary>
	private Dictionary<string, List<BlueprintFile>> typeBlueprintFilesAssoc = new Dictionary<string, List<BlueprintFile>>();
	private List<BlueprintFile> blueprintFiles = new List<BlueprintFile>();

	private readonly ReadOnlyCollection<BlueprintFile> emptyBlueprintsCollection = new List<BlueprintFile>().AsReadOnly();

	private BlueprintManager(bool loadFiles) {
        if (loadFiles) {
            updateCache();
        }
    }

    /// <summary>
    /// Whichever of Instance or InstanceNotInitialized runs first decides whether the folders are
    /// scanned on creation; later calls return that same object.
    /// </summary>
    public static BlueprintManager Instance {
        get {
            if (__instance == null) {
                __instance = new BlueprintManager(true);
            }

            return __instance;
        }
    }

    public static BlueprintManager InstanceNotInitialized {
        get {
            if (__instance == null) {
                __instance = new BlueprintManager(false);
            }

            return __instance;
        }
    }

	public void updateCache() {
        float start = Time.realtimeSinceStartup;

        IEnumerator e = loadFilesAsync();
        // Drains the enumerator at once, so every file is registered synchronously within this
        // call.
        while (e.MoveNext()) { }

        // Keys are copied first because unregisterFile removes entries from the dictionary being
        // walked.
        List<string> keys = pathBlueprintFileAssoc.Keys.ToList();
        for (int i = 0; i < keys.Count; i++) {
            string key = keys[i];
            if (!File.Exists(key)) {
                unregisterFile(key);
            }
        }
        
        Debug.Log("Updated blueprint cache in " + (Time.realtimeSinceStartup - start) * 1000);
    }

    /// <summary>
    /// Yields once per file so a coroutine can spread registration over frames. Built-in files are
    /// scanned only on the first run and user files on every run. A file matches when its
    /// lowercased full path ends in png.
    /// </summary>
    public IEnumerator loadFilesAsync() {
        if (!loadedBuiltInFiles) {
            IEnumerable<string> filteredBuiltInFiles = Directory.GetFiles(GameController.builtInBlueprintsPath, "*.*", SearchOption.AllDirectories).Where(file => file.ToLower().EndsWith("png"));
            foreach (string filePath in filteredBuiltInFiles) {
                registerFile(filePath, AbstractGameContent.ContentSource.BUILT_IN);
                yield return null;
            }

            loadedBuiltInFiles = true;
        }

        IEnumerable<string> filteredFiles = Directory.GetFiles(GameController.blueprintsPath, "*.*", SearchOption.AllDirectories).Where(file => file.ToLower().EndsWith("png"));
        foreach (string filePath in filteredFiles) {
            registerFile(filePath, AbstractGameContent.ContentSource.USER_CREATED);
            yield return null;
        }
    }

    public IList<BlueprintFile> getBlueprintsFor(string type) {
        if (typeBlueprintFilesAssoc.ContainsKey(type)) {
            return typeBlueprintFilesAssoc[type].AsReadOnly();
        }

        return emptyBlueprintsCollection;
    }

    public IList<BlueprintFile> getAllBlueprints() {
        return blueprintFiles.AsReadOnly();
    }

    /// <summary>
    /// Returns the cached entry untouched when length and write time match the last registration.
    /// Returns null for empty files and for files that fail to parse.
    /// </summary>
    public BlueprintFile registerFile(string filePath, AbstractGameContent.ContentSource contentSource) {
        BlueprintFile f = null;
        if (pathBlueprintFileAssoc.ContainsKey(filePath)) {
            f = pathBlueprintFileAssoc[filePath];
        } else {
            f = new BlueprintFile();
            f.path = filePath;
            f.contentSource = contentSource;
        }

        FileInfo fi = new FileInfo(filePath);
        // Zero-length files are rejected before anything is stored.
        if (fi.Length <= 0L) {
            return null;
        }

        if (fi.Length == f.diskSize) {
            if (fi.LastWriteTime.CompareTo(f.writeTime) == 0) {
                return f;
            }
        }

        f.diskSize = fi.Length;
        f.writeTime = fi.LastWriteTime;

        // don't leave old texture stored in memory
        f.unloadPreviewImage();

        // The path entry is stored before parsing, so a file that fails to parse stays in the path
        // map but is not added to the list or type index by this call.
        if (pathBlueprintFileAssoc.ContainsKey(filePath)) {
            pathBlueprintFileAssoc[filePath] = f;
        } else {
            pathBlueprintFileAssoc.Add(filePath, f);
        }

        using (SavegameDeserializer sd = BlueprintHeader.tryDeserialize(filePath)) {
            if (sd == null) {
                return null;
            }

            BlueprintHeader bh = sd.serializationContext.header as BlueprintHeader; 
            if (bh == null) {
                return null;
            }
            f.setHeader(bh);
        }

        // Contains prevents a second list entry when a changed file is parsed again.
        if (!blueprintFiles.Contains(f)) {
            blueprintFiles.Add(f);
        }

        IList<string> l = f.blueprintHeader.getAllTypes();
        for (int i = 0; i < l.Count; i++) {
            string s = l[i];
            
            if (!typeBlueprintFilesAssoc.ContainsKey(s)) {
                typeBlueprintFilesAssoc.Add(s, new List<BlueprintFile>());
            }

            List<BlueprintFile> blueprintFilesForType = typeBlueprintFilesAssoc[s];

            if (!blueprintFilesForType.Contains(f)) {
                blueprintFilesForType.Add(f);
            }
        }

        if (OnBlueprintChanged != null) {
            OnBlueprintChanged(f, false);
        }

        return f;
    }

    public void unregisterFile(string filePath) {
        if (pathBlueprintFileAssoc.ContainsKey(filePath)) {
            BlueprintFile f = pathBlueprintFileAssoc[filePath];
            blueprintFiles.Remove(f);
            pathBlueprintFileAssoc.Remove(filePath);
            if (OnBlueprintChanged != null) {
                OnBlueprintChanged(f, true);
            }
        }

        // Type lists are cleaned by comparing paths, which runs whether or not the path was in the
        // map.
        foreach (List<BlueprintFile> blueprintFilesForType in typeBlueprintFilesAssoc.Values) {
            for (int i = blueprintFilesForType.Count - 1; i >= 0; i--) {
                if (blueprintFilesForType[i].path.Equals(filePath)) {
                    blueprintFilesForType.RemoveAt(i);
                }
            }
        }
    }

    public BlueprintFile getBlueprintAtPath(string path) {
        if (pathBlueprintFileAssoc.ContainsKey(path)) {
            return pathBlueprintFileAssoc[path];
        }

        return null;
    }
}
