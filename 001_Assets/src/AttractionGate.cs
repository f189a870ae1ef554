/*
 * Keeps a count of open requests on a ride gate. The open sound and animation play only on the
 * first open, and the close sound and animation only when the count drops from one to zero.
 */
using Fabric;
using UnityEngine;

public class AttractionGate : MonoBehaviour
{
	private Animator animator;

	private int openCount;

	private float lastOpenedTime;

	public bool opened => openCount > 0;

	protected void Awake()
	{
		animator = GetComponent<Animator>();
	}

	public void open()
	{
		if (!opened)
		{
			EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.rideGateOpen.name, base.gameObject);
			animator.Play("Open");
			lastOpenedTime = Time.time;
		}
		openCount++;
	}

	public void close()
	{
		// If the gate has been open for more than 60 seconds, the count is cut to 1, so this close
		// call shuts it no matter how many opens are still counted.
		if (opened && Time.time - lastOpenedTime > 60f)
		{
			openCount = 1;
		}
		if (openCount == 1)
		{
			EventManager.Instance.PostEvent(ScriptableSingleton<SoundAssetManager>.Instance.rideGateClose.name, base.gameObject);
			animator.Play("Close");
		}
		// The guard keeps the count from going below zero when close is called more often than
		// open.
		if (openCount > 0)
		{
			openCount--;
		}
	}
}
