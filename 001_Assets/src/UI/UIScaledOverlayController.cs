/*
 * Registers this overlay object as the static Instance and caches its RectTransform; a second
 * instance logs an error but still replaces Instance with itself.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class UIScaledOverlayController : MonoBehaviour
    {
        public static UIScaledOverlayController Instance;

        public RectTransform rectTransform { get; private set; }

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UIScaledOverlayController instance!");
            }

            Instance = this;
            rectTransform = GetComponent<RectTransform>();
        }
    }
}
