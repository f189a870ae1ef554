/*
 * Runs the main-menu splash screen. Awake first sets up several global singletons: hotkeys,
 * content providers, translations, settings, the exception watcher and mods. It then subscribes to
 * locale changes and starts coroutines that fetch remote JSON for news and, when Steam is not
 * initialized, for a version notice. The public click handlers open windows or links, or start
 * loading a game. Loading continues through Loader and the windows' callbacks. OnDestroy removes
 * the locale subscription and saves the settings.
 */
using Parkitect.UI;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class AlphaSplash : MonoBehaviour
{
    public AudioClip regularMusic, spookyMusic;
    public CanvasGroup canvasGroup;
    public AudioSource backgroundMusicSource;
    public Text versionNameText;

    public Button continueButton;

    //Version Check
    public RectTransform newestAvailableVersionPanel;
    public Text newestAvailableVersionNameText;

    public Text newsText;

    public InputField emailField;

    public Button steamButton;
    /// <summary>
    /// The version panel is hidden here before checkVersion can show it. The Steam button is hidden
    /// when Steam is not initialized because clickSteamForums needs the Steam app ID.
    /// </summary>
    void Awake()
    {
        //hide panel at the start
        newestAvailableVersionPanel.gameObject.SetActive(false);

        versionNameText.text = "Alpha 10";
        emailField.text = "feedback@game-studio.example";
        HotkeyManager.setup();

        if (!SteamManager.Initialized)
        {
            steamButton.gameObject.SetActive(false);
        }


        // The local variable is never read; reading Instance is enough to make the singleton load.
        ContentProviderManager contentProviderManager = ContentProviderManager.Instance; //just to trigger a load of content providers
        I18N.GetInstance(); //to load translations before we need them

        Settings.Instance.canBeReferenced();

        ExceptionWatcher.Instance.start();

        ModManager.Instance.loadMods();

        // Paired with the removal in OnDestroy; without it the event would keep calling into a
        // destroyed splash.
        EventManager.Instance.OnLocaleChanged += onLocaleChanged;

        // Only builds without an initialized Steam client fetch and show the version notice; with
        // Steam the panel stays hidden.
        if (!SteamManager.Initialized)
        {
            StartCoroutine(checkVersion());
        }

        StartCoroutine(loadNews());

        // Uses local time; only the clip is replaced, so the regular clip assigned to the
        // AudioSource stays on every other day.
        DateTime now = System.DateTime.Now;
        if (now.Month == 10 && now.Day == 31)
        { //HalloweenTime! ;)
            backgroundMusicSource.clip = spookyMusic;
        }

        // Sent on every Awake of this component, recording the graphics API in use.
        Analytics.CustomEvent("gameStart", new Dictionary<string, object>
            {
                { "graphicsDeviceType", SystemInfo.graphicsDeviceType }
            });
    }

    void OnDestroy()
    {
        EventManager.Instance.OnLocaleChanged -= onLocaleChanged;
        // Settings are written whenever this object is destroyed, for example when a game or the
        // scene loads.
        Settings.Instance.save();
    }

    private void onLocaleChanged()
    {
        // Reloading the active scene by its build index destroys and recreates this splash, so
        // Awake runs again under the new locale.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void clickMail()
    {
        Utility.openURL("mailto:feedback@game-studio.example?subject=Pre-alpha%20feedback");
    }
    public void clickReddit()
    {
        Utility.openURL("http://www.reddit.com/r/ExampleGame");
    }

    public void clickHelpTranslate()
    {
        Utility.openURL("http://translate.game-studio.example/projects/game/strings/");
    }

    public void clickSteamForums()
    {
        // The app ID comes from the Steam API, which is why Awake hides this button when Steam is
        // not initialized.
        Utility.openURL("http://steamcommunity.com/app/" + Steamworks.SteamUtils.GetAppID() + "/discussions/");
    }

    public void clickStart()
    {
        NewGameWindow newGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.newGameWindowGO, null);
        newGameWindow.windowFrame.centerToScreen();
        newGameWindow.savegamePicker.setSavegameManager(SavegameManager.Scenarios);
        // The sandbox flag picks the game mode: true loads the chosen scenario as SANDBOX, false
        // as NORMAL.
        newGameWindow.OnStart += delegate (SavegameEntry selectedSavegameEntry, bool sandbox) {
            GameController.GameMode gameMode = (sandbox ? GameController.GameMode.SANDBOX : GameController.GameMode.NORMAL);
            Loader.Instance.loadSavegame(selectedSavegameEntry.savegameFile.path, gameMode, false);
        };
    }

    public void clickNewScenario()
    {
        Loader.Instance.load(GameController.GameMode.SCENARIO_EDITOR);

        // Stops further menu clicks while the scenario editor loads.
        canvasGroup.interactable = false;
    }

    public void clickSettings()
    {
        // The alpha is forced to 1 so the settings window's background is fully opaque over the
        // menu.
        SettingsWindow settingsWindow = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.settingsWindowGO);
        Color color = settingsWindow.background.color;
        color.a = 1f;
        settingsWindow.background.color = color;
    }

    public void clickQuit()
    {
        if (!Application.isEditor)
        {
            // Killing the process ends it at once, so OnDestroy and its settings save do not run;
            // in the editor the button does nothing.
            System.Diagnostics.Process.GetCurrentProcess().Kill(); // because, why not? this works
        }
    }

    public void clickContinue()
    {
        LoadGameWindow loadGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO, null);
        loadGameWindow.windowFrame.centerToScreen();
        loadGameWindow.savegamePicker.setSavegameManager(SavegameManager.Savegames);
        loadGameWindow.OnLoad += delegate (SavegameEntry selectedSavegameEntry)
        {
            // The third argument is true for any savegame whose content source is not BUILT_IN.
            Loader.Instance.loadSavegame(selectedSavegameEntry.savegameFile.path, GameController.GameMode.NO_OVERRIDE,
                selectedSavegameEntry.savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN);
        };
    }

    /// <summary>
    /// On a network error or unparsable JSON the coroutine stops and the panel stays hidden. A
    /// missing key falls back to 0 or "?", and a missing number always counts as up to date.
    /// </summary>
    IEnumerator checkVersion()
    {
        WWW www = new WWW("http://www.game-studio.example/version.json");

        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            yield break;
        }

        var values = (Dictionary<string, object>)Json.Deserialize(www.text);

        if (values == null)
        {
            yield break;
        }

        int versionNumber = 0;
        if (values.ContainsKey("newestVersionNumber"))
        {
            // MiniJSON returns integers as long, so the value is unboxed as long before narrowing
            // to int.
            versionNumber = (int)(long)values["newestVersionNumber"];
        }

        string versionName = "?";
        if (values.ContainsKey("newestVersionName"))
        {
            versionName = (string)values["newestVersionName"];
        }


        // With a number of 35 the "available" text is shown; with 34, 0 or a missing key the panel
        // turns grey with the up-to-date text.
        if (versionNumber > 34)
        {
            newestAvailableVersionNameText.text = I18N.GetString("{0} available!\n<size=9>Download it from the link you received after purchase</size>", versionName);
        }
        else
        {
            newestAvailableVersionNameText.text = I18N.GetString("Game is up to date");
            newestAvailableVersionPanel.GetComponent<Image>().color = new Color(0.6f, 0.6f, 0.6f);
        }

        newestAvailableVersionPanel.gameObject.SetActive(true);


        CanvasGroup panel = newestAvailableVersionPanel.GetComponent<CanvasGroup>();
        // Fades the panel in over about one second of unscaled time; Clamp01 makes the loop end
        // with alpha exactly 1.
        float t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
            panel.alpha = t;
            yield return null;
        }
    }

    /// <summary>
    /// Builds the news text from the first entries of the "news" array. An error or missing key
    /// leaves newsText unchanged.
    /// </summary>
    IEnumerator loadNews()
    {
        WWW www = new WWW("http://www.game-studio.example/news.json");

        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            yield break;
        }

        Dictionary<string, object> values = (Dictionary<string, object>)Json.Deserialize(www.text);

        if (values == null || !values.ContainsKey("news"))
        {
            Debug.LogWarning("Failed to load news.");
            yield break;
        }
        StringBuilder newsBuilder = new StringBuilder();
        List<object> news = (List<object>)values["news"];
        // Shows at most three entries: with five entries only indexes 0, 1 and 2 appear. Entries
        // after the first are preceded by two line breaks.
        for (int i = 0; i < news.Count && i < 3; i++)
        {
            var entry = (Dictionary<string, object>)news[i];

            if (i > 0)
            {
                newsBuilder.AppendLine();
                newsBuilder.AppendLine();
            }

            // Title and text are each optional; an entry with neither adds only the separator.
            if (entry.ContainsKey("title")) newsBuilder.AppendLine("<b><size=22>" + (string)entry["title"] + "</size></b>");
            if (entry.ContainsKey("text")) newsBuilder.AppendLine((string)entry["text"]);
        }

        newsText.text = newsBuilder.ToString();
    }
}
