// Replacement for the ProceduralPrimitives asset (not that asset itself): a factory that makes an
// object with a mesh filter, a renderer and the primitive's component, and the Cylinder and Torus
// components, which rebuild their mesh whenever one of their sizes is set. Only the members the
// program calls; it renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProceduralPrimitivesUtil
{
    public enum ProceduralPrimitiveType { Sphere, Cylinder, Torus }

    public static class PrimitiveFactory
    {
        /// <summary>A new object named after the type, its mesh built from the primitive's default sizes.</summary>
        public static GameObject CreatePrimitive(ProceduralPrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Default-Material" };
            if (type == ProceduralPrimitiveType.Cylinder) go.AddComponent<Cylinder>().Apply();
            else if (type == ProceduralPrimitiveType.Torus) go.AddComponent<Torus>().Apply();
            else go.AddComponent<Sphere>().Apply();
            return go;
        }

        /// <summary>The same factory under the other name the program calls it by.</summary>
        public static GameObject dsg(ProceduralPrimitiveType type) { return CreatePrimitive(type); }
    }

    public abstract class ProceduralPrimitive : MonoBehaviour
    {
        /// <summary>The (distance from the Y axis, height) points of the outline that is turned around the axis.</summary>
        protected abstract List<Vector2> Profile();
        protected virtual bool ClosedProfile { get { return false; } }
        protected virtual int Steps { get { return 16; } }
        protected virtual float FromDegrees { get { return 0f; } }
        protected virtual float ToDegrees { get { return 360f; } }
        protected virtual bool Smooth { get { return true; } }

        /// <summary>Turns the profile around the Y axis from FromDegrees to ToDegrees in Steps steps and
        /// puts the mesh in this object's filter; flat-shaded meshes get their own vertices per face.</summary>
        internal void Apply()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter == null) return;
            List<Vector2> p = Profile();
            int steps = Math.Max(Steps, 3), rows = p.Count, cols = p.Count + (ClosedProfile ? 1 : 0);
            var v = new List<Vector3>();
            var t = new List<int>();
            for (int s = 0; s <= steps; s++)
            {
                double a = (FromDegrees + (ToDegrees - FromDegrees) * s / steps) * Math.PI / 180.0;
                foreach (var q in p) v.Add(new Vector3(q.x * (float)Math.Cos(a), q.y, q.x * (float)Math.Sin(a)));
            }
            for (int s = 0; s < steps; s++)
                for (int r = 0; r + 1 < cols; r++)
                {
                    int a = s * rows + r, b = s * rows + (r + 1) % rows, c = a + rows, d = b + rows;
                    t.AddRange(new[] { a, b, c, b, d, c });
                }
            if (!Smooth)
            {
                v = t.Select(i => v[i]).ToList();
                t = Enumerable.Range(0, v.Count).ToList();
            }
            var mesh = new Mesh { name = GetType().Name, vertices = v.ToArray(), triangles = t.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            filter.sharedMesh = mesh;
        }
    }

    /// <summary>A sphere of radius 0.5 round the object's centre.</summary>
    public class Sphere : ProceduralPrimitive
    {
        protected override List<Vector2> Profile()
        {
            return Enumerable.Range(0, 9).Select(i => { double a = Math.PI * (i / 8.0 - 0.5); return new Vector2(0.5f * (float)Math.Cos(a), 0.5f * (float)Math.Sin(a)); }).ToList();
        }
    }

    /// <summary>A closed cylinder along Y, centred on the object: radius, height and the number of sides.</summary>
    public class Cylinder : ProceduralPrimitive
    {
        float radiusValue = 0.5f, heightValue = 1f;
        int sidesValue = 20;

        public float radius { get { return radiusValue; } set { radiusValue = value; Apply(); } }
        public float height { get { return heightValue; } set { heightValue = value; Apply(); } }
        public int sides { get { return sidesValue; } set { sidesValue = value; Apply(); } }

        protected override int Steps { get { return sidesValue; } }
        protected override List<Vector2> Profile()
        {
            float h = heightValue / 2f;
            return new List<Vector2> { new Vector2(0f, -h), new Vector2(radiusValue, -h), new Vector2(radiusValue, h), new Vector2(0f, h) };
        }
    }

    /// <summary>A ring round the Y axis: radius1 to the middle of the tube, radius2 of the tube, segments
    /// along the ring and sides round the tube; with sliceOn only the arc from sliceFrom to sliceTo
    /// (degrees) is built; smooth off gives flat faces.</summary>
    public class Torus : ProceduralPrimitive
    {
        float radius1Value = 0.5f, radius2Value = 0.1f, sliceFromValue, sliceToValue = 360f;
        int sidesValue = 8, segmentsValue = 24;
        bool sliceOnValue, smoothValue = true;

        public float radius1 { get { return radius1Value; } set { radius1Value = value; Apply(); } }
        public float radius2 { get { return radius2Value; } set { radius2Value = value; Apply(); } }
        public bool sliceOn { get { return sliceOnValue; } set { sliceOnValue = value; Apply(); } }
        public float sliceFrom { get { return sliceFromValue; } set { sliceFromValue = value; Apply(); } }
        public float sliceTo { get { return sliceToValue; } set { sliceToValue = value; Apply(); } }
        public int sides { get { return sidesValue; } set { sidesValue = value; Apply(); } }
        public int segments { get { return segmentsValue; } set { segmentsValue = value; Apply(); } }
        public bool smooth { get { return smoothValue; } set { smoothValue = value; Apply(); } }

        protected override bool ClosedProfile { get { return true; } }
        protected override int Steps { get { return segmentsValue; } }
        protected override float FromDegrees { get { return sliceOnValue ? sliceFromValue : 0f; } }
        protected override float ToDegrees { get { return sliceOnValue ? sliceToValue : 360f; } }
        protected override bool Smooth { get { return smoothValue; } }
        protected override List<Vector2> Profile()
        {
            int n = Math.Max(sidesValue, 3);
            return Enumerable.Range(0, n).Select(i => { double a = 2 * Math.PI * i / n; return new Vector2(radius1Value + radius2Value * (float)Math.Cos(a), radius2Value * (float)Math.Sin(a)); }).ToList();
        }
    }
}
