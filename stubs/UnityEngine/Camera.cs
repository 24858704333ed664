// Stand-in for UnityEngine.Camera (Unity engine): projection math between screen, viewport and world; nothing is rendered.
// A camera starts orthographic (the app's games are 2D); Camera.main is the enabled camera tagged "MainCamera".
using System;

namespace UnityEngine
{
    /// <summary>
    /// aspect here is read-only and is always Screen.width / Screen.height, while in Unity it can
    /// be set and otherwise follows the camera's viewport rect.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                foreach (Object o in StandIn.Engine.FindAll(typeof(Camera), false))
                {
                    var cam = (Camera)o;
                    if (cam.enabled && cam.gameObject.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }

        float HalfHeight(float distance) => orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z), hw = hh * aspect;
            var local = new Vector3((position.x / Screen.width * 2f - 1f) * hw, (position.y / Screen.height * 2f - 1f) * hh, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(local.z), hw = hh * aspect;
            if (hh == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3((local.x / hw + 1f) * 0.5f, (local.y / hh + 1f) * 0.5f, local.z);
        }
    }
}
