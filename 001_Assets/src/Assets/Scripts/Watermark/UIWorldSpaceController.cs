/*
 * Owns the world-space UI container and exposes its RectTransform; Awake logs an error when an
 * instance already exists. The add and remove callbacks switch CameraContdormeNiaSpaceUI's object
 * on only while the container holds at least one element.
 */
namespace Parkitect.UI
{
    using UnityEngine;

    public class UIWorldSpaceController : MonoBehaviour
    {
        //singleton
        public static UIWorldSpaceController Instance;

        public RectTransform rectTransform { get; private set; }

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UIWorldSpaceController instance!");
            }
            // After logging, the newer component still replaces the earlier one.
            Instance = this;

            rectTransform = GetComponent<RectTransform>();
        }

       

        public void onAddWorldSpaceUI()
        {
            // Called after the new element has been parented, so any child count above 0 means an
            // element is present.
            CameraContdormeNiaSpaceUI.Instance.gameObject.SetActive(rectTransform.childCount > 0);
        }

        public void onRemoveWorldSpaceUI()
        {
            // The threshold of 1 treats the departing element as still counted, so the object
            // stays active only if another element remains.
            CameraContdormeNiaSpaceUI.Instance.gameObject.SetActive(rectTransform.childCount > 1);
        }
    }
}
