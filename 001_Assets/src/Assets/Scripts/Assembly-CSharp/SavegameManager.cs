/*
 * Keeps a cache of savegame or scenario files found on disk, with one manager per kind. Built-in
 * files are scanned once and user files on every scan. registerFile reads each file's header and
 * keeps the result in a path lookup and an ordered list, skipping the read when size and write
 * time are unchanged; unregisterFile drops entries. OnSavegameChanged tells listeners about each
 * file added, refreshed or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class SavegameManager
{
	public delegate void OnSavegameChangedHandler(SavegameFile savegameFile, bool deleted);

	private static SavegameManager __savegamesInstance;

	private static SavegameManager __scenariosInstance;

	private bool loadedBuiltInFiles;

	private readonly string userPath;

	private readonly string builtInPath;

	public static SavegameManager Savegames
	{
		get
		{
			// Created on first access. Savegames accept .park and .txt files, and fileExtension
			// returns the first of these.
			return __savegamesInstance ?? (__savegamesInstance = new SavegameManager(SavegameFile.SavegameType.SAVEGAME, GameController.savegamesPath, GameController.builtInSavegamesPath, ".park", ".txt"));
		}
	}

	public static SavegameManager Scenarios
	{
		get
		{
			return __scenariosInstance ?? (__scenariosInstance = new SavegameManager(SavegameFile.SavegameType.SAVEGAME, GameController.scenariosPath, GameController.builtInScenariosPath, ".scenario"));
		}
	}

	private Dictionary<string, SavegameFile> fileAssoc = new Dictionary<string, SavegameFile>();

	private List<SavegameFile> files = new List<SavegameFile>();

	public SavegameFile.SavegameType type { get; private set; }

	public string[] acceptedExtensions { get; private set; }

	public string fileExtension
	{
		get
		{
			return acceptedExtensions.First();
		}
	}

	public event OnSavegameChangedHandler OnSavegameChanged;

	private SavegameManager(SavegameFile.SavegameType type, string userPath, string builtInPath, params string[] acceptedExtensions)
	{
		this.type = type;
		this.userPath = userPath;
		this.builtInPath = builtInPath;
		this.acceptedExtensions = acceptedExtensions;
	}

	public static SavegameManager getManager(SavegameFile.SavegameType type)
	{
		return (type == SavegameFile.SavegameType.SAVEGAME) ? Savegames : Scenarios;
	}

	public void updateCache()
	{
		// Drains the coroutine synchronously so the whole scan finishes before the check for
		// missing files.
		float startTime = Time.realtimeSinceStartup;
		IEnumerator enumerator = loadFilesAsync();
		while (enumerator.MoveNext())
		{
		}
		// The keys are copied first because unregisterFile changes the dictionary during this
		// loop.
		List<string> paths = fileAssoc.Keys.ToList();
		foreach (string path in paths)
		{
			if (!File.Exists(path))
			{
				unregisterFile(path);
			}
		}
		Debug.Log("Updated savegame cache in " + (Time.realtimeSinceStartup - startTime) * 1000f);
	}

	public IEnumerator loadFilesAsync()
	{
		if (!loadedBuiltInFiles)
		{
			// Lowercases file names before matching, so the accepted extensions must be lowercase.
			foreach (string filePath in Directory.GetFiles(builtInPath, "*.*", SearchOption.AllDirectories).Where((string file) => acceptedExtensions.Any((string ext) => file.ToLower().EndsWith(ext))))
			{
				registerFile(filePath, AbstractGameContent.ContentSource.BUILT_IN);
				// Yields after each file so a caller can spread the scan over several frames.
				yield return null;
			}
			loadedBuiltInFiles = true;
		}
		foreach (string filePath in Directory.GetFiles(userPath, "*.*", SearchOption.AllDirectories).Where((string file) => acceptedExtensions.Any((string ext) => file.ToLower().EndsWith(ext))))
		{
			registerFile(filePath, AbstractGameContent.ContentSource.USER_CREATED);
			yield return null;
		}
	}

	public IList<SavegameFile> getFiles()
	{
		return files.AsReadOnly();
	}

	public SavegameFile registerFile(string filePath, AbstractGameContent.ContentSource contentSource)
	{
		SavegameFile savegameFile = null;
		// Reuses an existing entry so its identity in files and for listeners stays the same.
		if (fileAssoc.ContainsKey(filePath))
		{
			savegameFile = fileAssoc[filePath];
		}
		else
		{
			savegameFile = new SavegameFile();
			savegameFile.path = filePath;
			savegameFile.contentSource = contentSource;
		}
		FileInfo fileInfo = new FileInfo(filePath);
		if (fileInfo.Length <= 0)
		{
			// Empty files give null.
			return null;
		}
		// Unchanged size and write time mean the cached header is still current, so the file is
		// not read again.
		if (fileInfo.Length == savegameFile.diskSize && fileInfo.LastWriteTime.CompareTo(savegameFile.writeTime) == 0)
		{
			return savegameFile;
		}
		savegameFile.diskSize = fileInfo.Length;
		savegameFile.writeTime = fileInfo.LastWriteTime;
		// The old preview came from the old header, so it is dropped.
		savegameFile.unloadPreviewImage();
		// The entry is recorded here, before the header is read. If reading fails below, the path
		// stays in fileAssoc but is not added to files.
		if (fileAssoc.ContainsKey(filePath))
		{
			fileAssoc[filePath] = savegameFile;
		}
		else
		{
			fileAssoc.Add(filePath, savegameFile);
		}
		using (SavegameDeserializer savegameDeserializer = SavegameHeader.tryDeserialize(filePath))
		{
			if (savegameDeserializer == null)
			{
				return null;
			}
			SavegameHeader savegameHeader = savegameDeserializer.serializationContext.header as SavegameHeader;
			if (savegameHeader == null)
			{
				return null;
			}
			if (type == SavegameFile.SavegameType.SCENARIO && !savegameHeader.isScenario)
			{
				return null;
			}
			savegameFile.savegameHeader = savegameHeader;
		}
		// Only files whose header was read successfully reach the list.
		if (!files.Contains(savegameFile))
		{
			files.Add(savegameFile);
		}
		// Fires with deleted set to false for both new and refreshed files.
		if (this.OnSavegameChanged != null)
		{
			this.OnSavegameChanged(savegameFile, false);
		}
		return savegameFile;
	}

	public void unregisterFile(string filePath)
	{
		if (fileAssoc.ContainsKey(filePath))
		{
			SavegameFile savegameFile = fileAssoc[filePath];
			// Removes the entry from both collections, then notifies listeners with deleted set to
			// true.
			files.Remove(savegameFile);
			fileAssoc.Remove(filePath);
			if (this.OnSavegameChanged != null)
			{
				this.OnSavegameChanged(savegameFile, true);
			}
		}
	}

	public SavegameFile getSavegameAtPath(string path)
	{
		// Gives null for paths that were never registered.
		return fileAssoc.ContainsKey(path) ? fileAssoc[path] : null;
	}
}
