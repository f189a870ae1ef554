/*
 * Holds the Text label of one category row in the finances label column.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CategoryColumnCategory : MonoBehaviour
    {
        public Text text;
    }
}
