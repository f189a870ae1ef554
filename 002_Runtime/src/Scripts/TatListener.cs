/*
 * Publishes the most recently started listener and its transform through static fields.
 */
using UnityEngine;

public class TatListener : MonoBehaviour
{
    public static Transform Transform;

    public static TatListener _instance = null;
    public static TatListener Instance
    {
        get
        {
            return _instance;
        }
    }

    void Start()
	{
		_instance = this;		
		Transform = gameObject.transform;		
	}
}
