using UnityEngine;

// Lets a freshly built support grow out of the ground: after the delay it pops out at its bottom with a puff of dust
// and stretches up to its full height, then removes itself.
public class SupportScaleAnimator : MonoBehaviour
{
	public Vector3 bottom;
	public float delay;
	public GameObject plopParticlesGO;
	public float duration = 0.3f;

	private Vector3 targetPosition;
	private Vector3 targetScale;
	private float t;

	void Start()
	{
		targetPosition = transform.position;
		targetScale = transform.localScale;
		apply(0f);
	}

	void Update()
	{
		float dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);
		if (delay > 0f)
		{
			delay -= dt;
			return;
		}

		if (t == 0f && plopParticlesGO != null)
		{
			GameObject plop = Instantiate(plopParticlesGO);
			plop.transform.position = bottom;
		}

		t = Mathf.Min(1f, t + dt / duration);
		apply(Mathfx.Hermite(0f, 1f, t));

		if (t >= 1f)
		{
			Destroy(this);
		}
	}

	private void apply(float s)
	{
		transform.position = bottom + (targetPosition - bottom) * s;
		transform.localScale = new Vector3(targetScale.x, targetScale.y * s, targetScale.z);
	}
}
