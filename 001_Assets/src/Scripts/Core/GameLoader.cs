/*
 * Runs the startup sequence from a single coroutine. It checks that the save folders can be
 * written to and sets up the required directories, then fills the savegame, scenario and blueprint
 * caches. It then loads the game and UI assets, loads the title scene beside the loader's own
 * scene, and fades the loading canvas out. Finally it unloads the loader scene and destroys
 * itself. Every failure shows an error window, calls onFailedLoading and ends the coroutine, so no
 * later stage runs after one fails.
 */
using System;
using System.Collections;
using System.IO;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/**
 * This scripts manages the loading of the current resources and starts with a coroutine loading the scenes.
 */
public class GameLoader : MonoBehaviour
{
    public GameObject loadingSpinner;
    public Text loadingStateText;
    public GameObject eventSystemObject;

    public CanvasGroup canvasGroup;

	/// <summary>
	/// Set by a field initializer, so the localized text is fetched once, when the component is
	/// created, and reused by every stacktrace window below.
	/// </summary>
	private string genericLoadingErrorMessage = I18N.GetString("There was an error when loading the game.");

    public float fadeDuration = 1f;

    private void Awake()
    {
	    // Keeps this object alive through scene changes, so the coroutine can keep running after
	    // the title scene loads; this is also why the end of loadAsync has to destroy it itself.
	    DontDestroyOnLoad(this);
        load();
    }

    public void load()
    {
        StartCoroutine(loadAsync());
    }

    private IEnumerator loadAsync()
    {
		// This check runs before setupRequiredDirectories, so it tests the base folder on its own;
		// testDirectoryPermissions creates the folder if it is missing.
		if (!testDirectoryPermissions(FilePaths.getFolderPath(string.Empty)))
		{
			ErrorWindow.launch(I18N.GetString("You do not have sufficient permissions to write to your saves folder."));
			onFailedLoading();
		    yield break;
		}

	    // A yield break cannot come after a failure without ending the whole sequence, so
	    // directory setup is wrapped here and any exception stops loading before the per-folder
	    // checks.
	    try
	    {
		    Debug.Log("Setting up required directories...");
		    GameController.setupRequiredDirectories();

		    Debug.Log("Starting to load " + Game.VERSION_NAME + " (v" + Game.VERSION + ")...");
	    }
	    catch (Exception e)
	    {
		    StacktraceErrorWindow.launch(genericLoadingErrorMessage, e.ToString(), "Failed setting up required game directories.");
		    onFailedLoading();
		    yield break;
	    }


		Debug.Log("Testing permissions for " + GameController.savegamesPath);
		if (!testDirectoryPermissions(GameController.savegamesPath))
		{
			ErrorWindow.launch(I18N.GetString("You do not have sufficient permissions to write to your savegames folder."));
			onFailedLoading();
		    yield break;
		}

		Debug.Log("Testing permissions for " + GameController.scenariosPath);
		if (!testDirectoryPermissions(GameController.scenariosPath))
		{
			ErrorWindow.launch(I18N.GetString("You do not have sufficient permissions to write to your scenarios folder."));
			onFailedLoading();
		    yield break;
		}

		Debug.Log("Testing permissions for " + GameController.blueprintsPath);
		if (!testDirectoryPermissions(GameController.blueprintsPath))
		{
			ErrorWindow.launch(I18N.GetString("You do not have sufficient permissions to write to your blueprints folder."));
			onFailedLoading();
		    yield break;
		}

		Debug.Log("Loading savegames...");
        loadingStateText.text = I18N.GetString("Loading savegames...");

	    // Each cache loader is an enumerator that this method steps by hand, calling MoveNext once
	    // per frame. A C# iterator may not yield inside a try block that has a catch clause, so
	    // only the MoveNext call sits in the try and the yield comes after it.
	    IEnumerator fileEnumerator = SavegameManager.Savegames.loadFilesAsync();

	    bool finishedLoadingFiles = false;

        while(!finishedLoadingFiles)
	    {
		    try
		    {
			    // MoveNext returns false once the cache loader has no more steps, which ends the
			    // loop; an exception from any step stops the whole startup.
			    finishedLoadingFiles = !fileEnumerator.MoveNext();
		    }
		    catch (Exception e)
		    {
			    StacktraceErrorWindow.launch(genericLoadingErrorMessage, e.ToString(), "Failed loading savegame cache.");
			    onFailedLoading();
			    yield break;
		    }
		    yield return null;
        }

		// Waits until the end of the frame before the next stage starts and its status text is
		// set.
		yield return new WaitForEndOfFrame();

	    Debug.Log("Loading scenarios...");
	    loadingStateText.text = I18N.GetString("Loading scenarios...");

	    fileEnumerator = SavegameManager.Scenarios.loadFilesAsync();

	    finishedLoadingFiles = false;

	    while(!finishedLoadingFiles)
	    {
		    try
		    {
			    finishedLoadingFiles = !fileEnumerator.MoveNext();
		    }
		    catch (Exception e)
		    {
			    StacktraceErrorWindow.launch(genericLoadingErrorMessage, e.ToString(), "Failed loading savegame cache.");
			    onFailedLoading();
			    yield break;
		    }
		    yield return null;
	    }

	    yield return new WaitForEndOfFrame();


		Debug.Log("Loading blueprints...");
        loadingStateText.text = I18N.GetString("Loading blueprints...");

		fileEnumerator = BlueprintManager.InstanceNotInitialized.loadFilesAsync();

		finishedLoadingFiles = false;

	    while(!finishedLoadingFiles)
	    {
		    try
		    {
			    finishedLoadingFiles = !fileEnumerator.MoveNext();
		    }
		    catch (Exception e)
		    {
			    StacktraceErrorWindow.launch(genericLoadingErrorMessage, e.ToString(), "Failed loading blueprint cache.");
			    onFailedLoading();
			    yield break;
		    }
		    yield return null;
	    }

	    yield return new WaitForEndOfFrame();


        loadingStateText.text = I18N.GetString("Loading assets...");
        Debug.Log("Loading assets...");
        // Start time in seconds; the log below subtracts it and multiplies by 1000 to report
        // milliseconds.
        float k = Time.realtimeSinceStartup;

        yield return AssetManager.LoadAsync();
        Debug.Log("Loaded assets in " + ((Time.realtimeSinceStartup - k) * 1000f));

        loadingStateText.text = I18N.GetString("Loading UI...");
        Debug.Log("Loading UI assets...");
        k = Time.realtimeSinceStartup;

        yield return UIAssetManager.LoadAsync();
        Debug.Log("Loaded UI assets in " + ((Time.realtimeSinceStartup - k) * 1000f));


        // Removed before the title scene is loaded additively beside the loader scene.
        Destroy(eventSystemObject);


        loadingStateText.text = I18N.GetString("Loading title screen...");

        Debug.Log("Load title screen...");
		// Build index 1 is loaded additively, so scene 0, which holds this loader and its canvas,
		// stays open during the fade below.
		AsyncOperation operation = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);

        yield return operation;

        Debug.Log("Title screen loaded.");
        loadingStateText.text = I18N.GetString("Done!");


        // Four end-of-frame waits pass before the fade starts.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();





        // Each frame t grows by unscaled delta over fadeDuration and alpha is 1 - t. With
        // fadeDuration 1 at 60 frames per second, t grows by about 0.0167 per frame, so the fade
        // takes about 60 frames. Clamp01 makes t reach exactly 1, which ends the loop.
        float t = 0;
        while(t<1 )
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime/fadeDuration);
            canvasGroup.alpha = 1f-t;
            yield return null;
        }


        // Removes the loader scene now that the title scene is showing.
        SceneManager.UnloadScene(0);

        // DontDestroyOnLoad kept this object out of the scene unload, so it has to be destroyed
        // explicitly.
        Destroy(gameObject);
    }

    /// <summary>
    /// Only changes the loading UI: the spinner is hidden and the failure text is shown. The loader
    /// object and its scene stay in place.
    /// </summary>
    private void onFailedLoading()
    {
        Debug.Log("Failed to load.");

        loadingSpinner.SetActive(false);
        loadingStateText.text = I18N.GetString("Failed to load!");
    }

	/// <summary>
	/// Creates the folder if it is missing, then writes and deletes a one-byte file named
	/// tempfile.tmp to prove that the folder can be written to. Only the two caught exception types
	/// give false; any other exception leaves the method and reaches the caller.
	/// </summary>
	private bool testDirectoryPermissions(string path)
	{
		try
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			string tempfilePath = System.IO.Path.Combine(path, "tempfile.tmp");

			File.WriteAllBytes(tempfilePath, new byte[1]);
			File.Delete(tempfilePath);

			return true;
		}
		catch (DirectoryNotFoundException e)
		{
			Debug.LogError(e);
			return false;
		}
		catch (UnauthorizedAccessException e)
		{
			Debug.LogError(e);
			return false;
		}
	}
}
