using System.Collections.Generic;
using UnityEngine;

///<summary>
///A file the player can pick and share: a savegame, scenario or blueprint.
///</summary>
public abstract class AbstractGameContent {

	public enum ContentSource {
		BUILT_IN,
		USER_CREATED
	}

	public string path;

	public ContentSource contentSource;

	public long diskSize;

	public System.DateTime writeTime;

	public abstract string getName();

	public abstract Texture2D getPreviewImage();

	public IList<IContentProvider> getContentProviders() {
		return ContentProviderManager.Instance.getContentProvidersFor(path);
	}
}
