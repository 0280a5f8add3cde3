// Stands in for the Unity engine: Camera rays, Physics raycasts against box colliders made from
// their objects' transforms, and scene loading by build index.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first active, enabled camera in object creation order, whatever its tag;
        /// Unity returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects)
                    foreach (Component c in go.components)
                        if (c is Camera cam && cam.isActiveAndEnabled) return cam;
                return null;
            }
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        /// <summary>
        /// Renders nothing and always returns true; Unity renders the scene into the cubemap and
        /// returns false if rendering fails.
        /// </summary>
        public bool RenderToCubemap(RenderTexture cubemap) { return true; }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float vx = (pos.x - rect.x * Screen.width) / pixelWidth * 2 - 1;
            float vy = (pos.y - rect.y * Screen.height) / pixelHeight * 2 - 1;
            Transform t = transform;
            if (orthographic)
                return new Ray(t.position + t.right * (vx * orthographicSize * aspect) + t.up * (vy * orthographicSize), t.forward);
            float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Ray(t.position, t.forward + t.right * (vx * tan * aspect) + t.up * (vy * tan));
        }
    }

    public class Collider : Component
    {
        // A unit box around the object's position, turned and scaled by its transform.
        internal bool Hit(Ray ray, out float distance)
        {
            Transform t = transform;
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 s3 = t.lossyScale, o3 = inv * (ray.origin - t.position), d3 = inv * ray.direction;
            float[] s = { s3.x, s3.y, s3.z }, o = { o3.x, o3.y, o3.z }, d = { d3.x, d3.y, d3.z };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float half = Mathf.Abs(s[i]) / 2;
                if (Mathf.Abs(d[i]) < 1e-8f) { if (Mathf.Abs(o[i]) > half) { distance = 0; return false; } continue; }
                float a = (-half - o[i]) / d[i], b = (half - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(a, b));
                far = Mathf.Min(far, Mathf.Max(a, b));
            }
            distance = Mathf.Max(near, 0);
            return near <= far && far >= 0;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            RaycastHit[] hits = RaycastAll(ray, float.PositiveInfinity);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in Engine.objects)
                if (go.activeInHierarchy)
                    foreach (Collider c in go.components.OfType<Collider>())
                        if (c.Hit(ray, out float d) && d <= maxDistance) hits.Add(new RaycastHit { collider = c, distance = d });
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        /// <summary>
        /// Built from the build index; Unity gives the scene asset's name.
        /// </summary>
        public string name { get { return "Scene" + buildIndex; } }
    }

    public class SceneManager
    {
        /// <summary>
        /// Fixed at 60; Unity counts the scenes in the build settings.
        /// </summary>
        public static int sceneCountInBuildSettings { get { return 60; } }
        public static Scene GetActiveScene() { return new Scene { buildIndex = Engine.activeScene }; }
        public static void LoadScene(int sceneBuildIndex) { Engine.sceneToLoad = sceneBuildIndex; }
    }
}
