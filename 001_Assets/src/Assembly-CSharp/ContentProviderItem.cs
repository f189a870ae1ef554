/// <summary>
/// Bundles a content file with its description for IContentProvider.store.
/// </summary>
public class ContentProviderItem {

	public AbstractGameContent gameContent;

	public string description;

}
