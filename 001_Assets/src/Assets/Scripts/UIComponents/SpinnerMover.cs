using UnityEngine;

public class SpinnerMover : MonoBehaviour
{
    private RectTransform rectTransform;

	// Use this for initialization
	void Awake ()
	{
	    rectTransform = GetComponent<RectTransform>();
	}

	// Update is called once per frame
	void Update ()
	{
	    // Unscaled time keeps the spinner turning at 10 degrees per second even when timeScale is
	    // 0.
	    rectTransform.Rotate(0, 0, Time.unscaledDeltaTime * 10f);
	}
}
