// Stand-in for the Unity engine (not Unity itself): camera projection, colliders and raycasts
// against their geometry, meshes, renderers and materials. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                return EngineLoop.Scene.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == "MainCamera")
                    .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        float HalfHeightAt(float depth) { return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f); }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeightAt(local.z);
            return new Vector3((local.x / (hh * aspect) + 1f) * 0.5f * Screen.width, (local.y / hh + 1f) * 0.5f * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / Screen.width * 2f - 1f, ny = pos.y / Screen.height * 2f - 1f;
            var rot = transform.rotation;
            if (orthographic)
                return new Ray(transform.position + rot * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0f), rot * Vector3.forward);
            float hh = HalfHeightAt(1f);
            return new Ray(transform.position, rot * new Vector3(nx * hh * aspect, ny * hh, 1f));
        }
    }

    public partial struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public partial class Collider : Component
    {
        public bool enabled = true;
        /// <summary>
        /// A collider type that does not override this is never hit by this stub's Physics.Raycast.
        /// Unity hits every enabled collider shape.
        /// </summary>
        internal virtual bool Raycast(Ray ray, float max, out RaycastHit hit) { hit = new RaycastHit(); return false; }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Raycast(Ray ray, float max, out RaycastHit hit)
        {
            hit = new RaycastHit();
            var toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin) - center, d = toLocal.MultiplyVector(ray.direction);
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] / 2f;
                if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < -half || o[i] > half) return false; continue; }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Math.Min(tMax, t2);
            }
            if (tMin > tMax || tMin < 0) return false;
            float tl = tMin >= 0 ? tMin : tMax;
            var localPoint = o + d * tl + center;
            hit.point = transform.TransformPoint(localPoint);
            hit.distance = Vector3.Distance(ray.origin, hit.point);
            var n = Vector3.zero; n[axis] = d[axis] > 0 ? -1f : 1f;
            hit.normal = transform.TransformDirection(n);
            hit.collider = this;
            return hit.distance <= max;
        }
    }

    public static partial class Physics
    {
        /// <summary>
        /// No layer is filtered here. Unity's default layer mask skips colliders on the Ignore
        /// Raycast layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (var c in EngineLoop.Scene.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).ToList())
            {
                RaycastHit h;
                if (c.enabled && c.Raycast(ray, maxDistance, out h) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
            }
            return found;
        }
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// This gives the shared mesh itself, so edits reach every user of it. Unity's mesh getter
        /// first replaces the shared mesh with this filter's own copy.
        /// </summary>
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public partial class Shader : Object { }
    public partial class Material : Object
    {
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Only color and shader are copied in this stub. Unity's copy constructor copies all of
        /// the source material's properties.
        /// </summary>
        public Material(Material source) { color = source.color; shader = source.shader; }
    }

    public partial class Renderer : Component
    {
        public bool enabled = true;

        /// <summary>World-space box around the mesh of this object's MeshFilter.</summary>
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null || filter.sharedMesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix;
                var verts = filter.sharedMesh.vertices;
                var b = new Bounds(m.MultiplyPoint3x4(verts[0]), Vector3.zero);
                foreach (var v in verts) b.Encapsulate(m.MultiplyPoint3x4(v));
                return b;
            }
        }
    }
    public partial class MeshRenderer : Renderer { }
}
