using UnityEngine;

// Marks a tunnel GameObject generated for a track segment, so the segment can find and rebuild its tunnels.
public class TrackTunnel : MonoBehaviour {
}
