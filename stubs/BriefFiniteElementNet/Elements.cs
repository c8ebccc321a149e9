// Replacement for the BriefFiniteElementNet library (not that library itself): the elements (a
// 3D frame bar and a flat triangle shell: constant-strain membrane plus discrete-Kirchhoff plate
// bending), their material and sections, the stress tensor and the local-to-global transform.
using System;
using BriefFiniteElementNet.Common;
using BriefFiniteElementNet.CommonTypes;
using BriefFiniteElementNet.Materials;
using BriefFiniteElementNet.Sections;

namespace BriefFiniteElementNet
{
    public abstract class Element
    {
        internal double[] globalDisplacements;

        public string Label { get; set; }
        public Node[] Nodes { get; protected set; }

        /// <summary>Stiffness in global axes, six degrees of freedom per node in node order.</summary>
        internal abstract double[,] GetGlobalStiffness();

        /// <summary>Local axes (rows) in global coordinates.</summary>
        internal abstract double[,] GetLambda();

        internal static double[] Sub(Point a, Point b) { return new[] { a.X - b.X, a.Y - b.Y, a.Z - b.Z }; }
        internal static double[] Cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
        internal static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
        internal static double Norm(double[] a) { return Math.Sqrt(Dot(a, a)); }
        internal static double[] Unit(double[] a) { double l = Norm(a); return new[] { a[0] / l, a[1] / l, a[2] / l }; }

        /// <summary>Tᵀ·k·T, where T rotates every triple of the element's vector by lambda.</summary>
        internal static double[,] ToGlobal(double[,] k, double[,] lambda)
        {
            int n = k.GetLength(0);
            var t = new double[n, n];
            for (int b = 0; b < n; b += 3)
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++) t[b + i, b + j] = lambda[i, j];
            var kt = new double[n, n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    double s = 0;
                    for (int m = 0; m < n; m++) s += k[i, m] * t[m, j];
                    kt[i, j] = s;
                }
            var g = new double[n, n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    double s = 0;
                    for (int m = 0; m < n; m++) s += t[m, i] * kt[m, j];
                    g[i, j] = s;
                }
            return g;
        }

        /// <summary>The element's displacements of the last solve in its local axes.</summary>
        internal double[] LocalDisplacements()
        {
            double[,] l = GetLambda();
            var u = new double[globalDisplacements.Length];
            for (int b = 0; b < u.Length; b += 3)
                for (int i = 0; i < 3; i++)
                    u[b + i] = l[i, 0] * globalDisplacements[b] + l[i, 1] * globalDisplacements[b + 1] + l[i, 2] * globalDisplacements[b + 2];
            return u;
        }
    }
}

namespace BriefFiniteElementNet.Elements
{
    /// <summary>A straight 3D frame bar between two nodes: axial, torsion and bending about both
    /// section axes (Euler-Bernoulli).</summary>
    public class BarElement : Element
    {
        public BarElement(Node start, Node end) { Nodes = new[] { start, end }; }

        public UniformIsotropicMaterial Material { get; set; }
        public UniformParametric1DSection Section { get; set; }

        double Length { get { return Norm(Sub(Nodes[1].Location, Nodes[0].Location)); } }

        internal override double[,] GetLambda()
        {
            double[] x = Unit(Sub(Nodes[1].Location, Nodes[0].Location));
            // The local y axis is the horizontal normal of the bar, or global Y for a vertical bar.
            double[] y = Math.Abs(x[2]) > 0.999 ? Unit(new[] { -x[0] * x[1], 1 - x[1] * x[1], -x[2] * x[1] }) : Unit(Cross(new double[] { 0, 0, 1 }, x));
            double[] z = Cross(x, y);
            return new[,] { { x[0], x[1], x[2] }, { y[0], y[1], y[2] }, { z[0], z[1], z[2] } };
        }

        double[,] LocalStiffness()
        {
            double l = Length, e = Material.E, g = e / (2 * (1 + Material.Nu));
            var k = new double[12, 12];
            void Put(int i, int j, double v) { k[i, j] += v; if (i != j) k[j, i] += v; }
            double ax = e * Section.A / l, tor = g * Section.J / l;
            Put(0, 0, ax); Put(6, 6, ax); Put(0, 6, -ax);
            Put(3, 3, tor); Put(9, 9, tor); Put(3, 9, -tor);
            // Bending in the local x-y plane (v, rotation about z).
            double iz = Section.Iz, a = 12 * e * iz / (l * l * l), b = 6 * e * iz / (l * l), c = 4 * e * iz / l, d = 2 * e * iz / l;
            Put(1, 1, a); Put(1, 5, b); Put(1, 7, -a); Put(1, 11, b);
            Put(5, 5, c); Put(5, 7, -b); Put(5, 11, d);
            Put(7, 7, a); Put(7, 11, -b); Put(11, 11, c);
            // Bending in the local x-z plane (w, rotation about y).
            double iy = Section.Iy;
            a = 12 * e * iy / (l * l * l); b = 6 * e * iy / (l * l); c = 4 * e * iy / l; d = 2 * e * iy / l;
            Put(2, 2, a); Put(2, 4, -b); Put(2, 8, -a); Put(2, 10, -b);
            Put(4, 4, c); Put(4, 8, b); Put(4, 10, d);
            Put(8, 8, a); Put(8, 10, b); Put(10, 10, c);
            return k;
        }

        internal override double[,] GetGlobalStiffness() { return ToGlobal(LocalStiffness(), GetLambda()); }

        /// <summary>Internal forces in local axes at the iso coordinate xi (-1 start, +1 end):
        /// what the part beyond the section puts on the part before it, so tension is a positive
        /// Fx.</summary>
        public Force GetExactInternalForceAt(double xi)
        {
            double[,] k = LocalStiffness();
            double[] u = LocalDisplacements();
            var f = new double[6];
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < 12; j++) f[i] += k[i, j] * u[j];
            double x = (xi + 1) / 2 * Length;
            return new Force(-f[0], -f[1], -f[2], -f[3], -f[4] - x * f[2], -f[5] + x * f[1]);
        }
    }

    /// <summary>A flat three-node shell: constant-strain membrane, discrete-Kirchhoff (DKT) plate
    /// bending and a small drilling stiffness. Local x runs from node 0 to node 1, local z along
    /// the normal of nodes 0-1-2 taken anticlockwise.</summary>
    public class TriangleElement : Element
    {
        public TriangleElement() { Nodes = new Node[3]; }

        public UniformIsotropicMaterial Material { get; set; }
        public UniformParametric2DSection Section { get; set; }

        internal override double[,] GetLambda()
        {
            double[] x = Unit(Sub(Nodes[1].Location, Nodes[0].Location));
            double[] z = Unit(Cross(Sub(Nodes[1].Location, Nodes[0].Location), Sub(Nodes[2].Location, Nodes[0].Location)));
            double[] y = Cross(z, x);
            return new[,] { { x[0], x[1], x[2] }, { y[0], y[1], y[2] }, { z[0], z[1], z[2] } };
        }

        public TransformManagerL2G GetTransformationManager() { return new TransformManagerL2G(GetLambda()); }

        void LocalCoordinates(out double[] x, out double[] y)
        {
            double[,] l = GetLambda();
            x = new double[3]; y = new double[3];
            for (int i = 0; i < 3; i++)
            {
                double[] d = Sub(Nodes[i].Location, Nodes[0].Location);
                x[i] = l[0, 0] * d[0] + l[0, 1] * d[1] + l[0, 2] * d[2];
                y[i] = l[1, 0] * d[0] + l[1, 1] * d[1] + l[1, 2] * d[2];
            }
        }

        double[,] PlaneStress()
        {
            double e = Material.E / (1 - Material.Nu * Material.Nu), nu = Material.Nu;
            return new[,] { { e, e * nu, 0 }, { e * nu, e, 0 }, { 0, 0, e * (1 - nu) / 2 } };
        }

        /// <summary>Membrane strains from (u, v) of the three nodes.</summary>
        static double[,] MembraneB(double[] x, double[] y)
        {
            double det = (x[1] - x[0]) * (y[2] - y[0]) - (x[2] - x[0]) * (y[1] - y[0]);
            double[] b = { y[1] - y[2], y[2] - y[0], y[0] - y[1] };
            double[] c = { x[2] - x[1], x[0] - x[2], x[1] - x[0] };
            var m = new double[3, 6];
            for (int i = 0; i < 3; i++)
            {
                m[0, 2 * i] = b[i] / det;
                m[1, 2 * i + 1] = c[i] / det;
                m[2, 2 * i] = c[i] / det;
                m[2, 2 * i + 1] = b[i] / det;
            }
            return m;
        }

        /// <summary>Curvatures (w,xx, w,yy, 2 w,xy) at (xi, eta) from (w, w,x, w,y) of the three
        /// nodes: the slopes vary quadratically, equal the nodal slopes at the corners, and at the
        /// mid-sides follow the cubic edge deflection along the edge and the mean of the corners
        /// across it.</summary>
        static double[,] BendingB(double[] x, double[] y, double xi, double eta)
        {
            double l1 = 1 - xi - eta, l2 = xi, l3 = eta;
            double[] dXi = { 1 - 4 * l1, 4 * l2 - 1, 0, 4 * l3, -4 * l3, 4 * (l1 - l2) };
            double[] dEta = { 1 - 4 * l1, 0, 4 * l3 - 1, 4 * l2, 4 * (l1 - l3), -4 * l2 };
            double x21 = x[1] - x[0], y21 = y[1] - y[0], x31 = x[2] - x[0], y31 = y[2] - y[0];
            double det = x21 * y31 - x31 * y21;
            var t = new double[6][,];
            for (int a = 0; a < 3; a++)
            {
                t[a] = new double[2, 9];
                t[a][0, 3 * a + 1] = 1;
                t[a][1, 3 * a + 2] = 1;
            }
            int[,] edges = { { 1, 2 }, { 2, 0 }, { 0, 1 } };
            for (int m = 0; m < 3; m++)
            {
                int i = edges[m, 0], j = edges[m, 1];
                double dx = x[j] - x[i], dy = y[j] - y[i], len = Math.Sqrt(dx * dx + dy * dy), c = dx / len, s = dy / len;
                var tm = t[3 + m] = new double[2, 9];
                // slope along the edge: 3/(2l)(wj - wi) - (slope_i + slope_j)/4; across it: the mean.
                tm[0, 3 * i] = -1.5 * c / len; tm[0, 3 * j] = 1.5 * c / len;
                tm[1, 3 * i] = -1.5 * s / len; tm[1, 3 * j] = 1.5 * s / len;
                foreach (int k in new[] { i, j })
                {
                    tm[0, 3 * k + 1] = -c * c / 4 + s * s / 2;
                    tm[0, 3 * k + 2] = -c * s / 4 - s * c / 2;
                    tm[1, 3 * k + 1] = -s * c / 4 - c * s / 2;
                    tm[1, 3 * k + 2] = -s * s / 4 + c * c / 2;
                }
            }
            var bm = new double[3, 9];
            for (int a = 0; a < 6; a++)
            {
                double nx = (y31 * dXi[a] - y21 * dEta[a]) / det, ny = (-x31 * dXi[a] + x21 * dEta[a]) / det;
                for (int q = 0; q < 9; q++)
                {
                    bm[0, q] += nx * t[a][0, q];
                    bm[1, q] += ny * t[a][1, q];
                    bm[2, q] += ny * t[a][0, q] + nx * t[a][1, q];
                }
            }
            return bm;
        }

        /// <summary>Column of the local degree of freedom for each bending unknown (w, w,x = -θy,
        /// w,y = θx) and its sign.</summary>
        static void BendingDof(int q, out int dof, out double sign)
        {
            int node = q / 3, part = q % 3;
            dof = 6 * node + (part == 0 ? 2 : part == 1 ? 4 : 3);
            sign = part == 1 ? -1 : 1;
        }

        internal override double[,] GetGlobalStiffness()
        {
            LocalCoordinates(out double[] x, out double[] y);
            double det = (x[1] - x[0]) * (y[2] - y[0]) - (x[2] - x[0]) * (y[1] - y[0]);
            double t = Section.T;
            double[,] d = PlaneStress();
            var k = new double[18, 18];
            double[,] bm = MembraneB(x, y);
            for (int a = 0; a < 6; a++)
                for (int b = 0; b < 6; b++)
                {
                    double s = 0;
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j < 3; j++) s += bm[i, a] * d[i, j] * bm[j, b];
                    k[6 * (a / 2) + a % 2, 6 * (b / 2) + b % 2] += s * t * det / 2;
                }
            double bendFactor = t * t * t / 12;
            double[,] gauss = { { 1.0 / 6, 1.0 / 6 }, { 2.0 / 3, 1.0 / 6 }, { 1.0 / 6, 2.0 / 3 } };
            for (int g = 0; g < 3; g++)
            {
                double[,] bb = BendingB(x, y, gauss[g, 0], gauss[g, 1]);
                for (int a = 0; a < 9; a++)
                    for (int b = 0; b < 9; b++)
                    {
                        double s = 0;
                        for (int i = 0; i < 3; i++)
                            for (int j = 0; j < 3; j++) s += bb[i, a] * d[i, j] * bb[j, b];
                        BendingDof(a, out int da, out double sa);
                        BendingDof(b, out int db, out double sb);
                        k[da, db] += sa * sb * s * bendFactor * det / 6;
                    }
            }
            // A small stiffness about the normal keeps the drilling rotation of a flat mesh defined.
            double drill = 1e-3 * d[0, 0] * bendFactor;
            for (int i = 0; i < 3; i++) k[6 * i + 5, 6 * i + 5] += drill;
            return ToGlobal(k, GetLambda());
        }

        /// <summary>Stress in local axes at (xi, eta) of the triangle and zeta through the
        /// thickness (-1 the face opposite the normal, +1 the face on it).</summary>
        public CauchyStressTensor GetLocalInternalStress(LoadCase loadCase, params double[] isoCoords)
        {
            LocalCoordinates(out double[] x, out double[] y);
            double[] u = LocalDisplacements();
            double[,] d = PlaneStress();
            double[,] bm = MembraneB(x, y);
            double[,] bb = BendingB(x, y, isoCoords[0], isoCoords[1]);
            var strain = new double[3];
            for (int i = 0; i < 3; i++)
            {
                for (int a = 0; a < 6; a++) strain[i] += bm[i, a] * u[6 * (a / 2) + a % 2];
                double curvature = 0;
                for (int q = 0; q < 9; q++)
                {
                    BendingDof(q, out int dof, out double sign);
                    curvature += bb[i, q] * sign * u[dof];
                }
                strain[i] -= isoCoords[2] * Section.T / 2 * curvature;
            }
            var s = new double[3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) s[i] += d[i, j] * strain[j];
            return new CauchyStressTensor { S11 = s[0], S22 = s[1], S12 = s[2] };
        }
    }
}

namespace BriefFiniteElementNet.Materials
{
    public class UniformIsotropicMaterial
    {
        public double E { get; set; }
        public double Nu { get; set; }
        public static UniformIsotropicMaterial CreateFromYoungPoisson(double e, double nu) { return new UniformIsotropicMaterial { E = e, Nu = nu }; }
    }
}

namespace BriefFiniteElementNet.Sections
{
    /// <summary>A bar section: area and second moments about the local y and z axes; the torsion
    /// constant is taken as their sum.</summary>
    public class UniformParametric1DSection
    {
        public UniformParametric1DSection(double a, double iy, double iz) { A = a; Iy = iy; Iz = iz; J = iy + iz; }
        public double A { get; set; }
        public double Iy { get; set; }
        public double Iz { get; set; }
        public double J { get; set; }
    }

    /// <summary>A shell of uniform thickness.</summary>
    public class UniformParametric2DSection
    {
        public UniformParametric2DSection(double t) { T = t; }
        public double T { get; set; }
    }
}

namespace BriefFiniteElementNet.CommonTypes
{
    /// <summary>A symmetric 3x3 stress tensor.</summary>
    public class CauchyStressTensor
    {
        public double S11 { get; set; }
        public double S22 { get; set; }
        public double S33 { get; set; }
        public double S12 { get; set; }
        public double S23 { get; set; }
        public double S31 { get; set; }
    }
}

namespace BriefFiniteElementNet.Common
{
    /// <summary>Turns an element's local tensors into global axes.</summary>
    public class TransformManagerL2G
    {
        readonly double[,] lambda;

        public TransformManagerL2G(double[,] lambda) { this.lambda = lambda; }

        /// <summary>σ_global = λᵀ·σ_local·λ.</summary>
        public CauchyStressTensor TransformLocalToGlobal(CauchyStressTensor local)
        {
            double[,] s = { { local.S11, local.S12, local.S31 }, { local.S12, local.S22, local.S23 }, { local.S31, local.S23, local.S33 } };
            var g = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int a = 0; a < 3; a++)
                        for (int b = 0; b < 3; b++) g[i, j] += lambda[a, i] * s[a, b] * lambda[b, j];
            return new CauchyStressTensor { S11 = g[0, 0], S22 = g[1, 1], S33 = g[2, 2], S12 = g[0, 1], S23 = g[1, 2], S31 = g[2, 0] };
        }
    }
}
