/*
 * Waits the given seconds of real time, ignoring Time.timeScale, by checking once per frame.
 */
using System.Collections;
using UnityEngine;

public abstract class CoroutineUtility {

	public static IEnumerator WaitForSecondsUnscaled( float time ) {
		float start = Time.realtimeSinceStartup;
		while( Time.realtimeSinceStartup < start + time ) {
			yield return null;
		}
	}
	
}
