/*
 * Moves the game from one set of scenes to another behind a loading screen. load starts a new game
 * and loadSavegame a saved one, and both run loadAsync on a Loader that persists across scene
 * loads. The coroutine shows the loading screen, quits the current game, loads the audio scene
 * alone and main on top of it. It then optionally loads a save while driving the progress slider,
 * and adds the scenario editor scene when asked. Finally it unloads unused assets and fades the
 * loading screen out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loader : MonoBehaviour
{

    private static Loader __instance;

    /// <summary>
    /// Created on first use on its own GameObject; Awake runs during AddComponent, so it is already
    /// marked to survive scene loads.
    /// </summary>
    public static Loader Instance
    {
        get
        {
            if (__instance == null)
            {
                GameObject container = new GameObject("Loader");
                __instance = container.AddComponent<Loader>();
            }

            return __instance;
        }
    }

    void Awake()
    {
        // Needed because loadAsync replaces the scenes midway; a Loader in an old scene would be
        // destroyed and its coroutine stopped.
        DontDestroyOnLoad(this);
    }

    public void load(GameController.GameMode gameMode)
    {
        StartCoroutine(loadAsync(null, gameMode, false));
    }

    public void loadSavegame(string filePath, GameController.GameMode gameMode, bool rememberFilePath)
    {
        StartCoroutine(loadAsync(filePath, gameMode, rememberFilePath));
    }

	private IEnumerator loadAsync(string filePath, GameController.GameMode gameMode, bool rememberFilePath)
    {
        GameController gameController = GameController.Instance;

        Debug.Log("Switching into park...");

        AsyncOperation async = SceneManager.LoadSceneAsync("loadingScreen", LoadSceneMode.Additive);
        yield return async;

        GameObject loadingScreen =  GameObject.FindGameObjectWithTag("LoadingScreen");
        // The loading screen must outlive the single-mode load of the audio scene below.
        DontDestroyOnLoad(loadingScreen);

        LoadingScreenAnimationController loadingScreenAnimationController = loadingScreen.GetComponentInChildren<LoadingScreenAnimationController>();
        Slider loadingProgressSlider = loadingScreen.GetComponentInChildren<Slider>();

        yield return StartCoroutine(loadingScreenAnimationController.animateIn());

        if (gameController != null)
        {
            gameController.quitGame();
        }

        // No mode given means Single, so every scene object not kept by DontDestroyOnLoad is
        // unloaded here.
        async = SceneManager.LoadSceneAsync("audio");
        yield return async;

        Debug.Log("Audio loaded...");

        async = SceneManager.LoadSceneAsync("main", LoadSceneMode.Additive);
        yield return async;

        // Made active so objects created while setting up the game land in main rather than audio.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("main"));
        Debug.Log("Main scene loaded...");
        GameController.Instance.isInScenarioEditor = gameMode == GameController.GameMode.SCENARIO_EDITOR;

        if (filePath != null) // if load was called with actual file
        {
            Coroutine loadingGameCoroutine = GameController.Instance.loadGameFromFile(filePath, rememberFilePath, gameMode);

            // Polls the load's progress each frame for the slider, then yields the coroutine
            // itself so its last steps finish.
            while (GameController.Instance.isLoadingGame)
            {
                loadingProgressSlider.value = GameController.Instance.loadingProgress;
                yield return null;
            }

            yield return loadingGameCoroutine;
        }

        if (gameMode == GameController.GameMode.SCENARIO_EDITOR)
        {
            async = SceneManager.LoadSceneAsync("scenarioEditor", LoadSceneMode.Additive);
            yield return async;

            Debug.Log("Scenario editor scene loaded...");
        }

        if (gameMode != GameController.GameMode.SCENARIO_EDITOR && GameController.Instance.isInScenarioEditor)
        {
            GameController.Instance.isInScenarioEditor = false;
        }

        async = Resources.UnloadUnusedAssets();
        yield return async;
        Debug.Log("Unloaded unused assets...");

        // Four frames are rendered under the loading screen before it starts fading out.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        loadingScreenAnimationController.Kill();

        Debug.Log("Done switching.");
    }
}
