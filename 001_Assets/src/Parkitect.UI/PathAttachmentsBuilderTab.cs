/*
 * Fills a themed builder tab with each path attachment from the asset manager that reports itself
 * available and is not excluded by the theme filter bar.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PathAttachmentsBuilderTab : ThemedBuilderTab {
     
        protected override void addItems()
        {
            foreach (PathAttachment attachment in ScriptableSingleton<AssetManager>.Instance.getPathAttachmentObjects())
            {
                if(!attachment.isAvailable() || themeFiltersBar.isFilteredOut(attachment))
                    continue;
                
                addItem(attachment);
            }
        }
    }
}
