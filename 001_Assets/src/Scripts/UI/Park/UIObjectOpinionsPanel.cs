/*
 * Opinions tab bound to the current park when it wakes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkOpinionsPanel : ObjectOpinionsTab<Park> {

        void Awake()
        {
            setObject(GameController.Instance.park);
        }
    }
}
