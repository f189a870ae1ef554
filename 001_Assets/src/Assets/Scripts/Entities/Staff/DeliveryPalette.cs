using UnityEngine;

// The palette model under a deliveries pad's crate pile.
public class DeliveryPalette : MonoBehaviour {
}
