// Stand-in for the Lutify image effect (colour grading by lookup texture): a plain camera component; the game only
// holds a reference to it (GameController.rainImageEffect).
using UnityEngine;

public class Lutify : MonoBehaviour
{
}
