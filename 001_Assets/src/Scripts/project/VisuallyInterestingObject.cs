/*
 * VisuallyInterestingObject registers itself with the manager on Awake and removes itself on
 * destroy, except while the game is quitting. That exception keeps Instance from creating a new
 * manager object during shutdown.
 */
using UnityEngine;

public class VisuallyInterestingObject : MonoBehaviour
{
    public float value;

    private void Awake()
    {
        VisuallyInterestingObjectsManager.Instance.addObject(this);
    }

    private void OnDestroy()
    {
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }
        VisuallyInterestingObjectsManager.Instance.removeObject(this);
    }
}
