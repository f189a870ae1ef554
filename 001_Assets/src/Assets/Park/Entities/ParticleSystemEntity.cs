using UnityEngine;

/// <summary>
/// Destroys the object when all particles have expired and the particle system itself is dead.
/// </summary>
public class ParticleSystemEntity : Entity
{
    public bool destroyParent;

	ParticleSystem particleSystemInstance;

	void Awake()
	{
		particleSystemInstance = GetComponent<ParticleSystem>();
	}

	void Update()
	{
		if (!particleSystemInstance.IsAlive())
		{
		    var target = gameObject;
		    if (destroyParent)
		        target = (gameObject.transform.parent).gameObject;

            target.Recycle();
		}
	}
}
