/*
 * Keeps a single rig of four speaker transforms at the corners of a square and moves it with the
 * listener's position and rotation in each late update.
 */
using UnityEngine;

// Rig of four speaker points (front/rear, left/right) that follows the listener; ambiences play their clips from it.
public class TatAmbRigController : MonoBehaviour
{
    public static TatAmbRigController Instance { get; private set; }

    public Transform FL, FR, RL, RR;
    public float distance = 2f;

    public static void EnsureSetup()
    {
        // The rig is created only once; later calls return at once.
        if (Instance != null) return;

        GameObject prefab = TatManager.Instance != null ? TatManager.Instance.config._ambRigPrefab : null;
        // The configured rig prefab is used when there is one, otherwise an empty object, and the
        // controller is added if it is missing.
        GameObject rig = prefab != null ? Instantiate(prefab) : new GameObject("TatAmbRig");
        Instance = rig.GetComponent<TatAmbRigController>();
        if (Instance == null) Instance = rig.AddComponent<TatAmbRigController>();

        // Speakers already assigned are kept. Missing ones are made at ±distance on x and z, so FL
        // sits at (−2, 0, 2) with the default distance of 2.
        Instance.FL = Instance.Speaker(Instance.FL, "FL", -1f, 1f);
        Instance.FR = Instance.Speaker(Instance.FR, "FR", 1f, 1f);
        Instance.RL = Instance.Speaker(Instance.RL, "RL", -1f, -1f);
        Instance.RR = Instance.Speaker(Instance.RR, "RR", 1f, -1f);
        // The rig survives scene loads, so it is only set up once per run.
        DontDestroyOnLoad(rig);

        if (TatManager.Instance != null) TatManager.Instance._ambRig = Instance;
    }

    private Transform Speaker(Transform speaker, string label, float x, float z)
    {
        if (speaker != null) return speaker;
        speaker = new GameObject(label).transform;
        speaker.parent = transform;
        speaker.localPosition = new Vector3(x, 0f, z) * distance;
        return speaker;
    }

    private void LateUpdate()
    {
        if (TatListener.Transform != null)
        {
            transform.position = TatListener.Transform.position;
            transform.rotation = TatListener.Transform.rotation;
        }
    }
}
