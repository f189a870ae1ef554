/*
 * Switches a GameObject's layer temporarily. Kill restores the layer captured in Awake and removes
 * this component.
 */
using UnityEngine;

public class TemporaryLayerReplacement : MonoBehaviour

    {
        private int oldLayer;

        private void Awake()
        {
            oldLayer = gameObject.layer;
        }

        public void setLayer(int layer)
        {
            gameObject.layer = layer;
        }

		public void Kill() {
			gameObject.layer = oldLayer;
			Destroy(this);
        }
    }
