/*
 * Base for stat overlays: Start turns on the main camera's stats image effect, caches the tag,
 * calls initialize and then runs the subclass's update coroutine. OnDestroy turns the effect off
 * and calls onDestroy, except while the game is quitting.
 */
using System.Collections;
using UnityEngine;

public abstract class StatVisualizer : MonoBehaviour
{
	[System.NonSerialized]
	public Material material;

	protected bool recursive;

	protected string visualizerTag;

	public void Start()
	{
		Camera.main.GetComponent<StatsViewImageEffect>().enable();
		visualizerTag = getVisualizerTag();
		initialize();
		StartCoroutine(update());
	}

	private void OnDestroy()
	{
		if (!GameController.Instance.isQuittingGame)
		{
			Camera.main.GetComponent<StatsViewImageEffect>().disable();
			onDestroy();
		}
	}

	protected virtual string getVisualizerTag()
	{
		return GetType().Name;
	}

	protected abstract void onDestroy();

	protected abstract void initialize();

	public abstract IEnumerator update();
}
