/*
 * Window for uploading a content item to a content provider. setItem fills the dropdown with only
 * the providers the item has not been uploaded to yet and picks the first as current. It also
 * fills the name, preview image and description and shows the current provider's own info panel.
 * onShare copies the description into the item and asks the provider to store it. The callback
 * registers the content with the manager on success and shows the result message in a bubble at
 * the upload button. Changing the dropdown swaps the provider and its panel.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Parkitect.UI;

namespace Parkitect.UI
{
    public class ShareItemWindow : UIWindow
    {
        [SerializeField] private Text nameText;
        [SerializeField] private InputField descriptionInputField;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private Button uploadButton;
        [SerializeField] private ProgressIcon progressIcon;
        [SerializeField] private RectTransform providerSpecificContent;
        [SerializeField] private Dropdown providerSelectionDropdown;
        
        private ContentProviderItem contentProviderItem;
        private IContentProvider contentProvider;
        private RectTransform providerSpecificContentInstance;
        /// <summary>
        /// This is the filtered list the dropdown options were built from, so dropdown index i maps
        /// to entry i.
        /// </summary>
        private IList<IContentProvider> availableContentProviders;
        
        public void setItem(ContentProviderItem contentProviderItem)
        {
            this.contentProviderItem = contentProviderItem;

            // Clearing first means a second setItem does not append to the old options.
            providerSelectionDropdown.ClearOptions();
            
            IList<IContentProvider> alreadyUploadedProviders = contentProviderItem.gameContent.getContentProviders();
            // Copied into a new list so the removals below leave the manager's list unchanged.
            IList<IContentProvider> potentialProviders = new List<IContentProvider>(ContentProviderManager.Instance.getContentProviders());
            // Walking backwards means RemoveAt does not shift entries still to be checked. For
            // example, with providers A, B, C and B already used, index 1 is removed and A stays
            // at index 0.
            for (int i = potentialProviders.Count - 1; i >= 0; i--)
            {
                if (alreadyUploadedProviders.Contains(potentialProviders[i]))
                    potentialProviders.RemoveAt(i);
            }
            availableContentProviders = potentialProviders;
            
            // With no provider left to choose, uploading is disabled.
            if (potentialProviders.Count > 0)
            {
                for (int i = 0; i < potentialProviders.Count; i++)
                {
                    providerSelectionDropdown.options.Add(new Dropdown.OptionData(potentialProviders[i].getProviderName()));
                }
                
                // Options were added to the list directly, so the dropdown caption must be
                // refreshed by hand.
                providerSelectionDropdown.RefreshShownValue();

                contentProvider = potentialProviders[0];
            }
            else
            {
                uploadButton.interactable = false;
            }
            
            nameText.text = contentProviderItem.gameContent.getName();
            Texture2D previewImage = contentProviderItem.gameContent.getPreviewImage();
            if (previewImage != null)
            {
                iconImage.texture = previewImage;
            }
            else
            {
                iconImage.texture = UIAssetManager.Instance.noImageTexture;
            }
            
            if (contentProviderItem.description != null)
            {
                descriptionInputField.text = contentProviderItem.description;
            }
            
            updateContentProviderSpecificInfo();
        }

        private void updateContentProviderSpecificInfo()
        {
            // The previous provider's panel is destroyed before a new one is requested, so panels
            // do not pile up.
            if (providerSpecificContentInstance != null)
            {
                Destroy(providerSpecificContentInstance.gameObject);
            }

            if (contentProvider == null)
            {
                return;
            }
            
            providerSpecificContentInstance = contentProvider.getProviderSpecificInfoPanel();

            // A provider may return no panel, in which case the area stays empty.
            if (providerSpecificContentInstance != null)
            {
                providerSpecificContentInstance.SetParent(providerSpecificContent, false);
            }
        }
        
        public void onShare()
        {
            contentProviderItem.description = descriptionInputField.text;
            // Disabled during the upload to prevent a second store call; it is enabled again only
            // on failure.
            uploadButton.interactable = false;
            
            progressIcon.setState(ProgressIcon.State.WORKING);
            
            contentProvider.store(contentProviderItem, onResult);
        }

        private void onResult(IContentProvider contentProvider, AbstractGameContent gameContent, bool success, string resultMessage)
        {
            if (success)
            {
                // On success, the uploaded content is registered with the manager under this
                // provider.
                ContentProviderManager.Instance.addGameContent(contentProvider, gameContent.path, false);
            }
            
            updateUIShareResult(success, resultMessage);
        }

        private void updateUIShareResult(bool success, string resultMessage)
        {
            if (gameObject == null)
                return;
            
            MessageBubble messageBubble = MessageBubble.launch(uploadButton.GetComponent<RectTransform>(), resultMessage);
            
            if (!success)
            {
                progressIcon.setState(ProgressIcon.State.FAILURE);
                messageBubble.setBackgroundColor(UIAssetManager.Instance.colorMessageBubbleBackgroundError);
                uploadButton.interactable = true;
            }
            else
            {
                progressIcon.setState(ProgressIcon.State.SUCCESS);
            }
        }
        
        public void onChangeSelectedContentProvider(int index)
        {
            // Falls back to the full provider list when setItem has not run yet.
            IList<IContentProvider> contentProviders = availableContentProviders ?? ContentProviderManager.Instance.getContentProviders();
            IContentProvider selectedContentProvider = contentProviders[index];
            
            // Reselecting the current provider keeps its panel instead of rebuilding it.
            if (selectedContentProvider == contentProvider)
                return;

            contentProvider = selectedContentProvider;
            updateContentProviderSpecificInfo();
        }
    }
}
