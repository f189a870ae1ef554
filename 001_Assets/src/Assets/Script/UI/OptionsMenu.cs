/*
 * Pause menu kept as a single live instance, since launch instantiates the prefab only when none
 * exists. Awake parents it under the windows controller, takes a game input lock, and disables
 * Save in the scenario editor when the save check fails, then shows it. Showing registers hide
 * with the escape hierarchy, freezes Time.timeScale and fades the menu and blur in. Hiding
 * restores the speed and fades out, then destroys the object and clears instance; OnDestroy
 * releases the input lock. Save and Load windows take the menu off the escape stack while open and
 * put it back when they close.
 */
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Parkitect.UI
{
    public class OptionsMenu : MonoBehaviour
    {
        public static OptionsMenu instance { get; private set; }

        public Button quitButton;
        public Button saveButton;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;

        private float gameSpeed;

        public static OptionsMenu launch()
        {
            if (instance == null)
            {
                // Instantiate runs Awake at once, and Awake already shows the menu.
                instance = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.optionsMenuGO);
            }
            return instance;
        }

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();

            GameController.Instance.pushGameInputLock();

            rectTransform.SetParent(UIWindowsController.Instance.transform, false);

            if (GameController.Instance.isInScenarioEditor)
            {
                var result = ScenarioSaveChecker.check();
                if (!result.canSave)
                {
                    saveButton.interactable = false;
                    var tooltip = saveButton.gameObject.AddComponent<UITooltip>();
                    // The save check's error becomes the tooltip, explaining why Save is greyed
                    // out.
                    tooltip.text = result.error;
                }
            }

            show();
        }

        private void OnDestroy()
        {
            EscapeHierarchy.Instance.remove(hide);

            GameController.Instance.popGameInputLock();
        }

        private void show()
        {
            EscapeHierarchy.Instance.push(hide);

            StopAllCoroutines();
            StartCoroutine(animateShow());

            // The prior speed is kept so hide can restore it. For example, at a time scale of 2,
            // hide sets it back to 2.
            gameSpeed = Time.timeScale;
            Time.timeScale = 0;
        }

        public void hide()
        {
            EscapeHierarchy.Instance.remove(hide);

            // instance stays set until the fade finishes, so a launch during the fade returns this
            // closing menu.
            StartCoroutine(animateHide());

            Time.timeScale = gameSpeed;
        }

        public void onSave()
        {
            EscapeHierarchy.Instance.remove(hide);

            var saveGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>
                .Instance.saveGameWindowGO);
            saveGameWindow.windowFrame.centerToScreen();

            // Runs when the save window closes, so Escape closes the menu again.
            saveGameWindow.windowFrame.onClose += (window) => { EscapeHierarchy.Instance.push(hide); };
        }

        public void onLoad()
        {
            EscapeHierarchy.Instance.remove(hide);

            var loadGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>
                .Instance.loadGameWindowGO);
            loadGameWindow.windowFrame.centerToScreen();

            // In the scenario editor the picker lists scenario files; otherwise it lists regular
            // savegames.
            var manager = GameController.Instance.isInScenarioEditor
                ? SavegameManager.Scenarios
                : SavegameManager.Savegames;
            loadGameWindow.savegamePicker.setSavegameManager(manager);

            loadGameWindow.OnLoad += savegameEntry =>
            {
                var mode = GameController.Instance.isInScenarioEditor
                    ? GameController.GameMode.SCENARIO_EDITOR
                    : GameController.GameMode.SANDBOX;
                // The third argument is true for any savegame whose content source is not
                // built-in.
                Loader.Instance.loadSavegame(savegameEntry.savegameFile.path, mode,
                    savegameEntry.savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN);
            };

            loadGameWindow.windowFrame.onClose += (window) => { EscapeHierarchy.Instance.push(hide); };
        }

        public void openSettings()
        {
            Instantiate(ScriptableSingleton<UIAssetManager>.Instance.settingsWindowGO);
        }

        public void onOpenContentManager()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance
                .contentManagerWindowGO);
            hide();
        }

        public void onQuit()
        {
            // Quitting waits for confirmation in a bubble anchored at the quit button.
            ConfirmationBubble.launch(quitButton.transform as RectTransform, delegate
            {
                GameController.Instance.quitGame();
                SceneManager.LoadScene("alphaSplashScene");
            });
        }

        private IEnumerator animateShow()
        {
            var blur = Camera.main.gameObject.GetComponent<BlurOptimized>();
            blur.enabled = true;

            var windows = UIWindowsController.Instance.getWindows();

            float t = 0;
            while (t < 1)
            {
                // Unscaled time is used because timeScale is 0 while the menu is open. At rate 5
                // the fade lasts about 0.2 s, so at 60 fps t steps by about 0.083 per frame.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
                canvasGroup.alpha = t;
                for (int i = 0; i < windows.Count; i++)
                {
                    var window = windows[i];
                    // Other windows fade out inversely, and never brighten above their current
                    // alpha.
                    window.canvasGroup.alpha = Mathf.Min(window.canvasGroup.alpha, 1 - t);
                }

                blur.blurSize = t * 3f;
                yield return null;
            }
        }

        private IEnumerator animateHide()
        {
            var blur = Camera.main.gameObject.GetComponent<BlurOptimized>();
            var windows = UIWindowsController.Instance.getWindows();

            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
                canvasGroup.alpha = 1 - t;
                for (int i = 0; i < windows.Count; i++)
                {
                    var window = windows[i];
                    // Windows fade back toward their target alpha, and never drop below what they
                    // already show.
                    window.canvasGroup.alpha = Mathf.Min(window.getTargetAlpha(),
                        Mathf.Max(t, window.canvasGroup.alpha));
                }

                blur.blurSize = 3f - 3f * t;
                yield return null;
            }

            // A final pass sets each window exactly to its target alpha after the loop.
            for (int i = 0; i < windows.Count; i++)
            {
                var window = windows[i];
                window.canvasGroup.alpha = window.getTargetAlpha();
            }

            blur.enabled = false;
            Destroy(gameObject);

            instance = null;
        }
    }
}
