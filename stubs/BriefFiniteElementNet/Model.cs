// Replacement for the BriefFiniteElementNet library (not that library itself), written from the
// program's calls: a linear static model of nodes with six degrees of freedom (three translations,
// three rotations), frame bars and flat triangle shells, nodal loads and fixed supports, solved by
// conjugate gradients. This file: the model, its collections, the solve and its results.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriefFiniteElementNet
{
    /// <summary>
    /// Solves a linear static model: Model.Solve numbers each node's six degrees of freedom in list
    /// order, sums every element's global stiffness into sparse rows and adds the nodal loads into
    /// one force vector. A degree of freedom is held fixed when its constraint says so or when no
    /// element gives it positive diagonal stiffness. The free ones are packed into compressed rows
    /// and solved by Jacobi-preconditioned conjugate gradients, which stop at a residual of 1e-10
    /// of the load norm and throw after max(1000, 20n) steps. Each node then gets its displacement
    /// and, at fixed degrees of freedom, the reaction K·u − f, and each element gets its nodes'
    /// displacements. The solver type argument is not read.
    /// </summary>
    public enum BuiltInSolverType { ConjugateGradient }

    public enum DofConstraint { Released, Fixed }

    /// <summary>The one load case the program uses.</summary>
    public sealed class LoadCase
    {
        public static readonly LoadCase DefaultLoadCase = new LoadCase();
    }

    public static class Extensions
    {
        /// <summary>A plain reference test (no engine rules).</summary>
        public static bool IsNull<T>(T obj) { return obj == null; }
    }

    public class Model
    {
        public NodeCollection Nodes { get; } = new NodeCollection();
        public ElementCollection Elements { get; } = new ElementCollection();

        /// <summary>Assembles the stiffness of every element, solves K·u = f for the free degrees
        /// of freedom and keeps each node's displacement and support reaction.</summary>
        public void Solve(BuiltInSolverType solverType)
        {
            var index = new Dictionary<Node, int>();
            for (int i = 0; i < Nodes.Count; i++) index[Nodes[i]] = i;
            int n = Nodes.Count * 6;
            var rows = new Dictionary<int, double>[n];
            for (int i = 0; i < n; i++) rows[i] = new Dictionary<int, double>();
            foreach (var element in Elements)
            {
                double[,] k = element.GetGlobalStiffness();
                int[] map = element.Nodes.SelectMany(nd => Enumerable.Range(6 * index[nd], 6)).ToArray();
                for (int a = 0; a < map.Length; a++)
                    for (int b = 0; b < map.Length; b++)
                    {
                        if (k[a, b] == 0) continue;
                        rows[map[a]].TryGetValue(map[b], out double v);
                        rows[map[a]][map[b]] = v + k[a, b];
                    }
            }
            var f = new double[n];
            var fixedDof = new bool[n];
            for (int i = 0; i < Nodes.Count; i++)
            {
                foreach (var load in Nodes[i].Loads)
                {
                    double[] c = load.Force.ToArray();
                    for (int d = 0; d < 6; d++) f[6 * i + d] += c[d];
                }
                bool[] fix = Nodes[i].Constraints.ToArray();
                for (int d = 0; d < 6; d++)
                {
                    rows[6 * i + d].TryGetValue(6 * i + d, out double diag);
                    // A degree of freedom that no element stiffens stays where it is.
                    fixedDof[6 * i + d] = fix[d] || diag <= 0;
                }
            }
            int[] free = Enumerable.Range(0, n).Where(i => !fixedDof[i]).ToArray();
            var position = new int[n];
            for (int i = 0; i < n; i++) position[i] = -1;
            for (int i = 0; i < free.Length; i++) position[free[i]] = i;
            var start = new int[free.Length + 1];
            var cols = new List<int>();
            var vals = new List<double>();
            for (int i = 0; i < free.Length; i++)
            {
                foreach (var e in rows[free[i]])
                    if (position[e.Key] >= 0) { cols.Add(position[e.Key]); vals.Add(e.Value); }
                start[i + 1] = cols.Count;
            }
            double[] u = new double[n];
            double[] uf = ConjugateGradient.Solve(start, cols.ToArray(), vals.ToArray(), free.Select(i => f[i]).ToArray());
            for (int i = 0; i < free.Length; i++) u[free[i]] = uf[i];
            for (int i = 0; i < Nodes.Count; i++)
            {
                var r = new double[6];
                for (int d = 0; d < 6; d++)
                {
                    if (!fixedDof[6 * i + d]) continue;
                    double s = -f[6 * i + d];
                    foreach (var e in rows[6 * i + d]) s += e.Value * u[e.Key];
                    r[d] = s;
                }
                Nodes[i].displacement = new Displacement(u[6 * i], u[6 * i + 1], u[6 * i + 2], u[6 * i + 3], u[6 * i + 4], u[6 * i + 5]);
                Nodes[i].reaction = new Force(r[0], r[1], r[2], r[3], r[4], r[5]);
            }
            foreach (var element in Elements) element.globalDisplacements = element.Nodes.SelectMany(nd => nd.displacement.ToArray()).ToArray();
        }
    }

    public class NodeCollection : List<Node>
    {
        /// <summary>The node with this label; a label no node has throws.</summary>
        public Node this[string label]
        {
            get
            {
                foreach (var node in this) if (node.Label == label) return node;
                throw new KeyNotFoundException("No node labelled " + label);
            }
        }
    }

    public class ElementCollection : List<Element> { }

    /// <summary>Jacobi-preconditioned conjugate gradients for a symmetric positive definite
    /// matrix stored by rows (start, columns, values).</summary>
    internal static class ConjugateGradient
    {
        public static double[] Solve(int[] start, int[] cols, double[] vals, double[] b)
        {
            int n = b.Length;
            var x = new double[n];
            var inv = new double[n];
            for (int i = 0; i < n; i++)
                for (int k = start[i]; k < start[i + 1]; k++)
                    if (cols[k] == i) inv[i] = 1 / vals[k];
            double bNorm = Math.Sqrt(b.Sum(v => v * v));
            if (bNorm == 0) return x;
            var r = (double[])b.Clone();
            var z = new double[n];
            var q = new double[n];
            for (int i = 0; i < n; i++) z[i] = inv[i] * r[i];
            var p = (double[])z.Clone();
            double rz = Dot(r, z);
            int limit = Math.Max(1000, 20 * n);
            for (int it = 0; it < limit; it++)
            {
                for (int i = 0; i < n; i++)
                {
                    double s = 0;
                    for (int k = start[i]; k < start[i + 1]; k++) s += vals[k] * p[cols[k]];
                    q[i] = s;
                }
                double alpha = rz / Dot(p, q);
                for (int i = 0; i < n; i++) { x[i] += alpha * p[i]; r[i] -= alpha * q[i]; }
                if (Math.Sqrt(Dot(r, r)) <= 1e-10 * bNorm) return x;
                for (int i = 0; i < n; i++) z[i] = inv[i] * r[i];
                double rzNew = Dot(r, z);
                double beta = rzNew / rz;
                rz = rzNew;
                for (int i = 0; i < n; i++) p[i] = z[i] + beta * p[i];
            }
            throw new InvalidOperationException("The conjugate gradient solve did not converge: the model is not supported well enough.");
        }

        static double Dot(double[] a, double[] b)
        {
            double s = 0;
            for (int i = 0; i < a.Length; i++) s += a[i] * b[i];
            return s;
        }
    }
}
