/*
 * Button handler that toggles the options menu: it opens the menu when no instance exists,
 * otherwise starts hiding the current one.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class OptionsMenuButton : MonoBehaviour
    {
        public void onOpenOptionsMenu()
        {
            if (OptionsMenu.instance == null)
            {
                OptionsMenu.launch();
            }
            else
            {
                OptionsMenu.instance.hide();
            }
        }
    }
}
