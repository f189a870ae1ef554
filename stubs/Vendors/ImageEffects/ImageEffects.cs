// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): camera post effects of the
// renderer; here plain components that keep the settings the game sets, and the effect material made from its shader.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;
        private Material m_Material;

        protected Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(shader);
                    m_Material.hideFlags = HideFlags.HideAndDontSave;
                }
                return m_Material;
            }
        }

        protected virtual void OnDisable()
        {
            if (m_Material != null)
            {
                DestroyImmediate(m_Material);
            }
        }
    }

    public class BlurOptimized : MonoBehaviour
    {
        public float blurSize = 3f;
    }

    public class ColorCorrectionCurves : MonoBehaviour
    {
    }
}
