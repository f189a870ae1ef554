using UnityEngine;

///<summary>
///A place game content can be shared to (e.g. the Steam workshop).
///</summary>
public interface IContentProvider {

	string getProviderName();

	RectTransform getProviderSpecificInfoPanel();

	void store(ContentProviderItem item, ContentProviderManager.OnStoreResultHandler onResult);

}
