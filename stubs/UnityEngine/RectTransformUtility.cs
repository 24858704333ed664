// Stand-in for UnityEngine.RectTransformUtility (Unity engine): screen <-> rect conversions through the camera
// (no camera: screen space is world space, as for an overlay canvas).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = screenPoint;
            if (cam != null)
            {
                // Onto the rect's plane: the depth of the rect in front of the camera.
                float depth = (Quaternion.Inverse(cam.transform.rotation) * (rect.position - cam.transform.position)).z;
                world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth));
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
