/*
 * Shows one child object per progress state, hiding whichever was shown before.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ProgressIcon : MonoBehaviour
    {
        public enum State
        {
            NONE, WORKING, SUCCESS, FAILURE
        }

        [SerializeField]
        private GameObject[] stateObjects;

        private GameObject activeStateObject;

        public void setState(State state)
        {
            if (activeStateObject != null)
            {
                activeStateObject.SetActive(false);
            }

            // NONE maps to -1 and shows nothing; WORKING, SUCCESS and FAILURE map to stateObjects
            // indices 0, 1 and 2, in that order.
            int stateIndex = ((int)state) - 1;

            if (stateIndex < 0)
            {
                activeStateObject = null;
            }
            else
            {
                activeStateObject = stateObjects[stateIndex];
                activeStateObject.SetActive(true);
            }
        }
    }
}
