/*
 * Fades the inherited canvasGroup from transparent to opaque over about one second of scaled time,
 * starting when the label wakes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace  Parkitect.UI
{
    public class CoasterStatLabel : UIWorldSpaceText
    {
	    public Text secondaryText;
	    
	    protected override void Awake()
	    {
		    base.Awake();
		    
		    StartCoroutine(animateFadeIn());
	    }

	    private IEnumerator animateFadeIn()
	    {
		    float t = 0;

		    while (t < 1)
		    {
			    t += Time.deltaTime;
			    canvasGroup.alpha = Mathf.Lerp(0, 1, t);

			    yield return null;
		    }

		    // The last step can leave t above 1, so alpha is pinned to exactly 1 at the end.
		    canvasGroup.alpha = 1;
	    }
    }
}
