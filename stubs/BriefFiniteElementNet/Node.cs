// Replacement for the BriefFiniteElementNet library (not that library itself): nodes, their
// supports and loads, and the small value types of forces and displacements.
using System.Collections.Generic;
using System.Linq;

namespace BriefFiniteElementNet
{
    public class Node
    {
        internal Displacement displacement;
        internal Force reaction;

        public Node(double x, double y, double z) { Location = new Point(x, y, z); }

        public string Label { get; set; }
        public Point Location { get; set; }
        /// <summary>Free in all six degrees of freedom unless set.</summary>
        public Constraint Constraints { get; set; }
        public global::BriefFiniteElementNet.Loads.NodalLoadCollection Loads { get; } = new global::BriefFiniteElementNet.Loads.NodalLoadCollection();

        /// <summary>The displacement found by the last Solve.</summary>
        public Displacement GetNodalDisplacement() { return displacement; }

        /// <summary>The force the supports put on this node in the last Solve (zero on free
        /// degrees of freedom).</summary>
        public Force GetSupportReaction() { return reaction; }
    }

    public struct Point
    {
        public Point(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public struct Vector
    {
        public Vector(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Vector operator *(double k, Vector v) { return new Vector(k * v.X, k * v.Y, k * v.Z); }
    }

    public struct Displacement
    {
        public Displacement(double dx, double dy, double dz, double rx, double ry, double rz)
        {
            Displacements = new Vector(dx, dy, dz);
            Rotations = new Vector(rx, ry, rz);
        }
        public Vector Displacements { get; }
        public Vector Rotations { get; }
        internal double[] ToArray() { return new[] { Displacements.X, Displacements.Y, Displacements.Z, Rotations.X, Rotations.Y, Rotations.Z }; }
    }

    public struct Force
    {
        public Force(double fx, double fy, double fz, double mx, double my, double mz)
        {
            Fx = fx; Fy = fy; Fz = fz; Mx = mx; My = my; Mz = mz;
        }
        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }
        public double Mx { get; set; }
        public double My { get; set; }
        public double Mz { get; set; }
        internal double[] ToArray() { return new[] { Fx, Fy, Fz, Mx, My, Mz }; }
    }

    public struct Constraint
    {
        public Constraint(DofConstraint dx, DofConstraint dy, DofConstraint dz, DofConstraint rx, DofConstraint ry, DofConstraint rz)
        {
            DX = dx; DY = dy; DZ = dz; RX = rx; RY = ry; RZ = rz;
        }
        public DofConstraint DX { get; set; }
        public DofConstraint DY { get; set; }
        public DofConstraint DZ { get; set; }
        public DofConstraint RX { get; set; }
        public DofConstraint RY { get; set; }
        public DofConstraint RZ { get; set; }
        internal bool[] ToArray()
        {
            return new[] { DX, DY, DZ, RX, RY, RZ }.Select(d => d == DofConstraint.Fixed).ToArray();
        }
    }

    /// <summary>A concentrated force and moment on a node.</summary>
    public class NodalLoad
    {
        public NodalLoad(Force force) { Force = force; }
        public Force Force { get; set; }
        public LoadCase Case { get; set; } = LoadCase.DefaultLoadCase;
    }
}

namespace BriefFiniteElementNet.Loads
{
    /// <summary>The loads on one node.</summary>
    public class NodalLoadCollection : List<NodalLoad> { }
}
