// Stand-in for Unity's Camera and Screen: Camera.main, pinhole projection between screen pixels and world rays; a settable screen size.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect => Screen.height > 0 ? Screen.width / (float)Screen.height : 1f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.CompareTag("MainCamera"))
                        return camera;
                return null;
            }
        }

        // Screen pixel to camera-space point on the plane at depth z (vertical field of view, like Unity).
        Vector3 ScreenToCameraSpace(Vector3 p, float z)
        {
            float nx = 2f * p.x / Screen.width - 1f, ny = 2f * p.y / Screen.height - 1f;
            float halfHeight = orthographic ? orthographicSize : z * System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(nx * halfHeight * aspect, ny * halfHeight, z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var rotation = transform.rotation;
            var near = ScreenToCameraSpace(position, nearClipPlane);
            var direction = orthographic ? Vector3.forward : near;
            return new Ray(transform.position + rotation * near, rotation * direction);
        }

        // World point to screen pixels; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : local.z * System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Mathf.Abs(halfHeight) < 1e-6f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
            return new Vector3((local.x / (halfHeight * aspect) + 1f) * 0.5f * Screen.width, (local.y / halfHeight + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public static class Screen
    {
        static Screen()
        {
            UnityStub.Engine.OnReset += () => SetResolution(1080, 1920, true);
        }

        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
