// Stand-in for the Unity engine (not Unity itself): the cube and plane primitives (meshes of the
// engine's size and vertex count, a renderer with a blank material, a collider), a collider's own
// raycast, the static flag held as a value, the integer vector, layer names, and the Resources folders. The program's Resources art is
// not in the commit: each folder answers with blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class GameObject
    {
        public bool isStatic;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            if (type != PrimitiveType.Cube && type != PrimitiveType.Plane) throw new NotSupportedException("primitive " + type);
            var go = new GameObject(type.ToString());
            var mesh = go.AddComponent<MeshFilter>().mesh;
            var verts = new List<Vector3>();
            var tris = new List<int>();
            if (type == PrimitiveType.Cube)
            {
                // Six faces of four vertices each (24, as the engine's cube), seen from outside.
                foreach (var n in new[] { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.left, Vector3.right })
                {
                    Vector3 u = Math.Abs(n.y) > 0 ? Vector3.right : Vector3.up, v = Vector3.Cross(n, u);
                    Face(verts, tris, n * 0.5f, u * 0.5f, v * 0.5f);
                }
                go.AddComponent<BoxCollider>();
            }
            else
            {
                // A 10 x 10 plane facing up, in the XZ plane.
                Face(verts, tris, Vector3.zero, Vector3.forward * 5f, Vector3.right * 5f);
            }
            mesh.vertices = verts.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateBounds();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.material = renderer.sharedMaterial = new Material((Shader)null);
            if (type == PrimitiveType.Plane) go.AddComponent<MeshCollider>();
            return go;
        }

        static void Face(List<Vector3> verts, List<int> tris, Vector3 center, Vector3 u, Vector3 v)
        {
            int i = verts.Count;
            verts.AddRange(new[] { center - u - v, center + u - v, center + u + v, center - u + v });
            tris.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
        }
    }

    public partial class Collider
    {
        /// <summary>A ray against this collider only.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, maxDistance, out hitInfo); }
    }

    public partial struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    public partial struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>The built-in layers by name; the project's own layer names are not set up here, so they give -1.</summary>
        public static int NameToLayer(string layerName) { return layerName == "" ? -1 : Array.IndexOf(builtIn, layerName); }
    }

    public static partial class Resources
    {
        const int PlaceholdersPerFolder = 20;

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Enumerable.Range(0, PlaceholdersPerFolder).Select(i => Blank<T>(path + "/" + i)).ToArray();
        }

        static T Blank<T>(string name) where T : Object
        {
            var asset = typeof(T) == typeof(Material) ? new Material((Shader)null) : (Object)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return (T)asset;
        }
    }
}
