/*
 * A toggle that edits a CustomSize through a popup SizeChangerWindow. Turning it on opens the
 * window with the size's minimum, maximum and current value, and each change from the window is
 * written back to the CustomSize, shown on the label and passed on through onSizeChanged. Closing
 * the window turns the toggle group off again. setCustomSize has to be called first, or selecting
 * only closes any open window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class UISizeChangerButton : MonoBehaviour
    {
        [SerializeField]
        private Text currentSizeText;

        public delegate void OnSizeChangedHandler(float newSize);

        public event OnSizeChangedHandler onSizeChanged;

        private CustomSize customSize;

        void Awake()
        {
            GetComponent<Toggle>().onValueChanged.AddListener(delegate(bool selected)
            {
                // Runs on every change, on or off, so any window already open is closed before a
                // new one can open.
                UIItemEntrySettingsWindowSingleton<SizeChangerWindow>.closeOpenInstance();

                if (selected && customSize != null)
                {
                    var window = SizeChangerWindow.launch(customSize.minSize, customSize.maxSize, customSize.getValue());
                    window.onClose += onSizeChangerClosed;

                    var pos = transform.position;
                    pos.x += GetComponent<RectTransform>().sizeDelta.x / 2;
                    window.transform.position = pos;

                    window.onSizeChanged += delegate(float newSize)
                    {
                        customSize.setValue(newSize);

                        // F2 keeps two decimals, so 1.5 shows as "1.50".
                        currentSizeText.text = newSize.ToString("F2");

                        if (onSizeChanged != null)
                        {
                            onSizeChanged(newSize);
                        }
                    };
                }
            });
        }

        public void setCustomSize(CustomSize customSize)
        {
            this.customSize = customSize;
            currentSizeText.text = customSize.getValue().ToString("F2");
        }

        private void onSizeChangerClosed()
        {
            bool prevState = gameObject.activeSelf;
            // Activated first so this toggle is included when its group turns all toggles off,
            // then its earlier active state is restored.
            gameObject.SetActive(true);
            GetComponent<Toggle>().group.SetAllTogglesOff();
            gameObject.SetActive(prevState);
        }
    }
}
