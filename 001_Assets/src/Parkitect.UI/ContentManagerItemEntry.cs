/*
 * setGameContent fills the entry from one content item: its name, its preview image or the
 * no-image texture, the delete button's target and the list of providers it has been shared to.
 * share opens a share window for the same item. When that window closes, the shared-to list is
 * rebuilt so it shows the providers after sharing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // One of the player's files in the content manager: where it has been shared to, a share and a delete button.
    public class ContentManagerItemEntry : MonoBehaviour
    {
        [SerializeField] private Text nameText;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private Button shareButton;
        [SerializeField] private DeleteGameContentButton deleteButton;
        [SerializeField] private RectTransform sharedToContainer;

        private AbstractGameContent gameContent;

        private void Awake()
        {
            shareButton.onClick.AddListener(share);
            // Deleting the content removes this entry from the list.
            deleteButton.OnDeleted += () => Destroy(gameObject);
        }

        public void setGameContent(AbstractGameContent gameContent)
        {
            this.gameContent = gameContent;

            nameText.text = gameContent.getName();
            Texture2D previewImage = gameContent.getPreviewImage();
            iconImage.texture = previewImage != null ? previewImage : UIAssetManager.Instance.noImageTexture;
            deleteButton.setGameContent(gameContent);

            updateSharedTo();
        }

        private void updateSharedTo()
        {
            // Old provider entries are destroyed before new ones are added, so a refresh doesn't
            // repeat them.
            foreach (Transform child in sharedToContainer)
            {
                Destroy(child.gameObject);
            }

            foreach (IContentProvider contentProvider in gameContent.getContentProviders())
            {
                ContentManagerSharedToEntry entry = Instantiate(UIAssetManager.Instance.contentManagerSharedToEntryGO);
                entry.transform.SetParent(sharedToContainer, false);
                entry.setContentProvider(contentProvider);
            }
        }

        private void share()
        {
            ShareItemWindow window = UIWindowsController.Instance.spawnWindowFromPrefab(UIAssetManager.Instance.shareItemWindowGO, gameContent);
            ContentProviderItem item = new ContentProviderItem();
            item.gameContent = gameContent;
            window.setItem(item);
            window.windowFrame.onClose += frame =>
            {
                // The entry can be destroyed, for example by deleting, while the share window is
                // open. Unity's null check on a destroyed object then skips the refresh.
                if (this != null)
                    updateSharedTo();
            };
        }
    }
}
