// Stand-in for the Unity engine (UnityEngine): Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (real rect math).
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// The body is empty here, whereas Unity rebuilds pending canvas layout and geometry.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }

    public class CanvasRenderer : Component
    {
        Material material;
        Color color = Color.white;
        public Mesh mesh { get; private set; }

        /// <summary>
        /// The texture argument is ignored here; Unity also applies it to the renderer.
        /// </summary>
        public void SetMaterial(Material material, Texture texture) { this.material = material; }
        public Material GetMaterial() { return material; }
        public void SetMesh(Mesh mesh) { this.mesh = mesh; }
        public void SetColor(Color color) { this.color = color; }
        public void SetAlpha(float alpha) { color.a = alpha; }
        public float GetAlpha() { return color.a; }
    }

    public static class RectTransformUtility
    {
        // Where the screen point's ray meets the rect's plane. Without a camera the screen is the canvas (overlay).
        static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f), direction = Vector3.forward;
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / denom;
            if (cam != null && distance < 0f) return false;
            worldPoint = origin + direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
    }
}
