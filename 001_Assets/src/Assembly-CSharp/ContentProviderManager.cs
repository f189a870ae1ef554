/*
 * Creates one manager on first access and keeps a list of providers plus a map from content path
 * to the providers that content was shared to. addGameContent records an association, and
 * getContentProvidersFor reads it back as a read-only view, which
 * AbstractGameContent.getContentProviders calls with its own path.
 */
using System.Collections.Generic;

///<summary>
///Knows the content providers this build has (none without Steam) and which content file has been shared to which of them.
///</summary>
public class ContentProviderManager {

	public delegate void OnStoreResultHandler(IContentProvider contentProvider, AbstractGameContent gameContent, bool success, string resultMessage);

	private static ContentProviderManager instance;

	private List<IContentProvider> contentProviders = new List<IContentProvider>();
	/// <summary>
	/// Keys are file paths compared as plain strings; each list holds a given provider at most once
	/// because addGameContent checks Contains first.
	/// </summary>
	private Dictionary<string, List<IContentProvider>> pathProvidersAssoc = new Dictionary<string, List<IContentProvider>>();

	public static ContentProviderManager Instance {
		get {
			if (instance == null) {
				instance = new ContentProviderManager();
			}
			return instance;
		}
	}

	public IList<IContentProvider> getContentProviders() {
		return contentProviders.AsReadOnly();
	}

	public void addGameContent(IContentProvider contentProvider, string path, bool isDownloaded) {
		List<IContentProvider> providers;
		if (!pathProvidersAssoc.TryGetValue(path, out providers)) {
			providers = new List<IContentProvider>();
			pathProvidersAssoc[path] = providers;
		}
		if (!providers.Contains(contentProvider)) {
			providers.Add(contentProvider);
		}
	}

	public IList<IContentProvider> getContentProvidersFor(string path) {
		List<IContentProvider> providers;
		// A null path, or a path that was never shared, gives an empty read-only list rather than
		// null.
		if (path == null || !pathProvidersAssoc.TryGetValue(path, out providers)) {
			return new List<IContentProvider>().AsReadOnly();
		}
		return providers.AsReadOnly();
	}
}
