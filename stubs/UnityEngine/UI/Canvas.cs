// Stand-in for Unity's Canvas, CanvasGroup and RectTransformUtility (UnityEngine): overlay canvases whose units are screen pixels.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }
    }

    public static class RectTransformUtility
    {
        // For an overlay canvas world units are screen pixels, so the screen point is taken into the
        // rect's local space (relative to its pivot); the camera is not needed.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
