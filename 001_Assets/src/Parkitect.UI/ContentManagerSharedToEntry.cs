using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // Names a content provider a file of the player's has been shared to.
    public class ContentManagerSharedToEntry : MonoBehaviour
    {
        [SerializeField] private Text providerNameText;

        public void setContentProvider(IContentProvider contentProvider)
        {
            // Reads the name once; later changes to it aren't shown.
            providerNameText.text = contentProvider.getProviderName();
        }
    }
}
