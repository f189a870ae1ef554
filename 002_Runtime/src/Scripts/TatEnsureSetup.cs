/*
 * Sets up the manager and the pool host from an assigned prefab on Awake, and logs an error when
 * no prefab is assigned.
 */
using UnityEngine;

public class TatEnsureSetup : MonoBehaviour
{
    public GameObject TatPoolHostPrefab;

    void Awake()
    {
        if (TatPoolHostPrefab != null)
        {
            TatManager.EnsureSetup(TatPoolHostPrefab);
            TatPoolHostController.EnsureSetup();
        }
        else
        {
            Debug.LogError("The TatSetup Script at (" + gameObject.name + ") does not have a Prefab assigned.");
        }
    }
}
