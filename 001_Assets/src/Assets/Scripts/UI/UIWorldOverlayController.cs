/*
 * Holds the overlay controller in a static Instance and exposes its RectTransform; Awake logs an
 * error when an instance already exists.
 */
namespace Parkitect.UI
{
    using UnityEngine;
    public class UIWorldOverlayController : MonoBehaviour
    {
        //static
        public static UIWorldOverlayController Instance;

        public RectTransform rectTransform { get; private set; }
        
        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UIWorldOverlayController instance!");
            }
            // After logging, the newer component still replaces the earlier one.
            Instance = this;

            rectTransform = GetComponent<RectTransform>();
        }


    }
}
