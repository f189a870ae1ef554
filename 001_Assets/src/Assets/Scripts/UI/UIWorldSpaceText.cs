/*
 * Text placed in the world-space UI container. On Awake it reparents itself under
 * UIWorldSpaceController's RectTransform and reports that it was added. Every frame it sets its y
 * rotation to the main camera's y angle minus the settings snap angle. Unless the game is
 * quitting, it reports its removal when destroyed.
 */
namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class UIWorldSpaceText : MonoBehaviour
    {
        //references
        public Text text;
        protected CanvasGroup canvasGroup;

        protected virtual void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            // Passing false keeps the local position, rotation and scale under the new parent.
            transform.SetParent(UIWorldSpaceController.Instance.rectTransform, false);


            // Runs after reparenting, so the container's child count already includes this
            // element.
            UIWorldSpaceController.Instance.onAddWorldSpaceUI();
            updatePosition();
        }

        protected virtual void OnDestroy()
        {
            // While the game is quitting, the controller is not notified.
            if (GameController.Instance.isQuittingGame)
                return;

            UIWorldSpaceController.Instance.onRemoveWorldSpaceUI();
        }

        protected virtual void Update()
        {
            updatePosition();
        }

        protected virtual void updatePosition()
        {
            Vector3 rot = transform.eulerAngles;
            // Only the y angle is replaced; x and z keep their current values.
            rot.y = Camera.main.transform.eulerAngles.y - Settings.Instance.cameraRotationSnapAngle;
            transform.eulerAngles = rot;
        }
    }
}
