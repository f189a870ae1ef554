/*
 * Spawns three to six Fly copies as children and moves itself under the park's unclassified parent
 * at (5, 3, 5). Kill runs once, marks every fly killed and destroys the swarm, along with any
 * remaining flies, 20 seconds later.
 */
using UnityEngine;

public class FlySwarm : MonoBehaviour {

    public Fly flyGO;
    private Fly[] flies;

    private bool killed;

    // Use this for initialization
    void Awake()
    {
        // The integer Range excludes its upper bound, giving 3 to 6 flies.
        flies = new Fly[UnityEngine.Random.Range(3, 7)];

        for (int i = 0; i < flies.Length; i++)
        {
            Fly fly = Instantiate(this.flyGO);
            fly.transform.parent = this.transform;
            flies[i] = fly;
        }

        // Requires the park to exist when the swarm awakes.
        this.transform.parent = GameController.Instance.park.unclassifiedParent.transform;
        this.transform.position = new Vector3(5, 3, 5);
    }

    public void Kill()
    {
        if (killed)
            return;

        killed = true;

        foreach (Fly fly in flies)
        {
            fly.Kill();
        }

        Destroy(this.gameObject, 20);
    }
}
