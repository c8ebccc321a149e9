// Stand-in for the Unity engine (not Unity itself): GameObject.CreatePrimitive. The object gets a
// MeshFilter with the primitive's mesh (a cube of size 1, a cylinder 1 wide and 2 tall, a sphere of
// diameter 1; others as the cube) and a MeshRenderer with a blank material. No collider is added.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = go.AddComponent<MeshFilter>().mesh;
            if (type == PrimitiveType.Cylinder) Revolve(mesh, new[] { new Vector2(0, -1), new Vector2(0.5f, -1), new Vector2(0.5f, 1), new Vector2(0, 1) });
            else if (type == PrimitiveType.Sphere || type == PrimitiveType.Capsule)
            {
                var profile = new List<Vector2>();
                for (int i = 0; i <= 8; i++) profile.Add(new Vector2(0.5f * Mathf.Sin(i * Mathf.PI / 8), -0.5f * Mathf.Cos(i * Mathf.PI / 8)));
                Revolve(mesh, profile.ToArray());
            }
            else
            {
                mesh.vertices = new[] { new Vector3(.5f, -.5f, .5f), new Vector3(-.5f, -.5f, .5f), new Vector3(.5f, .5f, .5f), new Vector3(-.5f, .5f, .5f),
                    new Vector3(.5f, .5f, -.5f), new Vector3(-.5f, .5f, -.5f), new Vector3(.5f, -.5f, -.5f), new Vector3(-.5f, -.5f, -.5f) };
                mesh.triangles = new[] { 0, 2, 3, 0, 3, 1, 2, 4, 5, 2, 5, 3, 4, 6, 7, 4, 7, 5, 6, 0, 1, 6, 1, 7, 1, 3, 5, 1, 5, 7, 6, 4, 2, 6, 2, 0 };
            }
            mesh.RecalculateBounds();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.material = renderer.sharedMaterial = new Material((Shader)null);
            return go;
        }

        // A solid of revolution about Y: the profile (radius, height) turned in 16 steps.
        static void Revolve(Mesh mesh, Vector2[] profile)
        {
            const int steps = 16;
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (int s = 0; s < steps; s++)
            {
                float a = s * 2 * Mathf.PI / steps;
                foreach (var p in profile) verts.Add(new Vector3(p.x * Mathf.Cos(a), p.y, p.x * Mathf.Sin(a)));
            }
            int n = profile.Length;
            for (int s = 0; s < steps; s++)
                for (int i = 0; i < n - 1; i++)
                {
                    int a = s * n + i, b = (s + 1) % steps * n + i;
                    tris.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            mesh.vertices = verts.ToArray();
            mesh.triangles = tris.ToArray();
        }
    }
}
