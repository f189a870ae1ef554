/*
 * Holds a serialized array of songs, which OnEnable indexes by reference name, so a song can be
 * found by name or by array position. Both lookups return null for a null, unknown or out-of-range
 * key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class Jukebox : ScriptableObject
{
	[SerializeField]
	private Song[] songs;

	private Dictionary<string, Song> songReferenceNameSongAssoc = new Dictionary<string, Song>();

	public void OnEnable()
	{
		Song[] array = songs;
		foreach (Song song in array)
		{
			// Dictionary.Add throws on a duplicate or null reference name, so every song needs a
			// unique name.
			songReferenceNameSongAssoc.Add(song.getReferenceName(), song);
		}
	}

	public Song getSong(string referenceName)
	{
		if (referenceName == null || !songReferenceNameSongAssoc.ContainsKey(referenceName))
		{
			return null;
		}
		return songReferenceNameSongAssoc[referenceName];
	}

	public Song getSong(int songIndex)
	{
		if (songIndex < 0 || songIndex >= songs.Length)
		{
			return null;
		}
		return songs[songIndex];
	}

	public ReadOnlyCollection<Song> getSongs()
	{
		return System.Array.AsReadOnly(songs);
	}

	[System.Serializable]
	public class Song : NameReferenceableEntity
	{
		public string title;

		[SerializeField]
		private string referenceName;

		public FabricEvent songEvent;

		public string getReferenceName()
		{
			return referenceName;
		}
	}
}
