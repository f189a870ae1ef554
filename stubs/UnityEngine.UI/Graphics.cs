// Stand-in for the Unity engine (UnityEngine.UI): Graphic, Image, RawImage and Text hold what they would draw.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        CanvasRenderer cr;
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (cr == null) cr = GetComponent<CanvasRenderer>();
                if (cr == null) cr = gameObject.AddComponent<CanvasRenderer>();
                return cr;
            }
        }

        // No tween: the renderer's tint takes the target at once, as a cross-fade would end.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha) targetColor.a = canvasRenderer.GetAlpha();
            canvasRenderer.SetColor(targetColor);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string t = ""; // a copy keeps its text, as Unity serializes it
        public virtual string text { get { return t; } set { t = value ?? ""; } }
    }
}
