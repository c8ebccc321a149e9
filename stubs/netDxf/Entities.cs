// Replacement for the netDxf library (not netDxf itself): the drawing entities the program writes and
// reads, each writing its own DXF groups.
using System.Collections.Generic;
using System.Linq;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = new Layer("0");
        /// <summary>Null draws the entity in its layer's colour.</summary>
        public AciColor Color { get; set; }

        internal abstract void Write(DxfWriter w, string owner);

        /// <summary>The groups every entity starts with; returns the entity's handle.</summary>
        internal string Head(DxfWriter w, string type, string owner, string subclass)
        {
            string handle = w.NextHandle();
            w.Pair(0, type).Pair(5, handle).Pair(330, owner).Pair(100, "AcDbEntity").Pair(8, w.LayerName(Layer));
            if (Color != null)
            {
                w.Pair(62, Color.Index);
                if (Color.TrueColor.HasValue && w.TrueColors) w.Pair(420, Color.TrueColor.Value);
            }
            w.Pair(100, subclass);
            return handle;
        }
    }

    public class Line : EntityObject
    {
        public Line(Vector3 startPoint, Vector3 endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }

        internal override void Write(DxfWriter w, string owner)
        {
            Head(w, "LINE", owner, "AcDbLine");
            w.Point(10, StartPoint).Point(11, EndPoint);
        }
    }

    public class Circle : EntityObject
    {
        public Circle(Vector3 center, double radius) { Center = center; Radius = radius; }
        public Vector3 Center { get; set; }
        public double Radius { get; set; }

        internal override void Write(DxfWriter w, string owner)
        {
            Head(w, "CIRCLE", owner, "AcDbCircle");
            // No thickness or normal is written, so the circle lies flat at Center's Z; netDxf's
            // Circle also has Thickness and Normal.
            w.Point(10, Center).Pair(40, Radius);
        }
    }

    public class Text : EntityObject
    {
        public Text(string text, Vector2 position, double height) : this(text, new Vector3(position.X, position.Y, 0), height) { }
        public Text(string text, Vector3 position, double height) { Value = text; Position = position; Height = height; }
        public string Value { get; set; }
        public Vector3 Position { get; set; }
        public double Height { get; set; }
        /// <summary>Degrees, counter-clockwise.</summary>
        public double Rotation { get; set; }

        internal override void Write(DxfWriter w, string owner)
        {
            Head(w, "TEXT", owner, "AcDbText");
            // No style, width factor or alignment groups are written, so the text takes the DXF
            // defaults for them; netDxf's Text has properties for each of these.
            w.Point(10, Position).Pair(40, Height).Pair(1, w.Escape(Value)).Pair(50, Rotation).Pair(100, "AcDbText");
        }
    }

    /// <summary>A 3D polyline through the given points.</summary>
    public class Polyline : EntityObject
    {
        public Polyline(IEnumerable<Vector3> vertexes) { Vertexes = vertexes.ToList(); }
        public List<Vector3> Vertexes { get; private set; }

        internal override void Write(DxfWriter w, string owner)
        {
            string handle = Head(w, "POLYLINE", owner, "AcDb3dPolyline");
            w.Pair(66, 1).Point(10, new Vector3()).Pair(70, 8);
            foreach (var v in Vertexes)
            {
                new Vertex(Layer).Head(w, "VERTEX", handle, "AcDbVertex");
                w.Pair(100, "AcDb3dPolylineVertex").Point(10, v).Pair(70, 32);
            }
            w.SeqEnd(handle, Layer);
        }
    }

    /// <summary>A flat face of three or four corners; three corners repeat the third as the fourth.</summary>
    public class Face3d : EntityObject
    {
        readonly Vector3[] corners;
        public Face3d(Vector3 firstVertex, Vector3 secondVertex, Vector3 thirdVertex) : this(firstVertex, secondVertex, thirdVertex, thirdVertex) { }
        public Face3d(Vector3 firstVertex, Vector3 secondVertex, Vector3 thirdVertex, Vector3 fourthVertex)
        {
            corners = new[] { firstVertex, secondVertex, thirdVertex, fourthVertex };
        }

        internal override void Write(DxfWriter w, string owner)
        {
            Head(w, "3DFACE", owner, "AcDbFace");
            // No edge-flag group follows the corners, so no edge is hidden; netDxf's Face3d
            // carries EdgeFlags for this.
            for (int i = 0; i < 4; i++) w.Point(10 + i, corners[i]);
        }
    }

    public class PolyfaceMeshVertex
    {
        public PolyfaceMeshVertex(double x, double y, double z) { Position = new Vector3(x, y, z); }
        public Vector3 Position { get; set; }
    }

    /// <summary>A face of a polyface mesh: 1-based vertex indices, three or four; a negative index hides the edge that starts there.</summary>
    public class PolyfaceMeshFace
    {
        public PolyfaceMeshFace(short[] vertexIndexes) { VertexIndexes = vertexIndexes; }
        public short[] VertexIndexes { get; private set; }
    }

    public class PolyfaceMesh : EntityObject
    {
        public PolyfaceMesh(IEnumerable<PolyfaceMeshVertex> vertexes, IEnumerable<PolyfaceMeshFace> faces)
        {
            Vertexes = vertexes.ToList();
            Faces = faces.ToList();
        }
        public List<PolyfaceMeshVertex> Vertexes { get; private set; }
        public List<PolyfaceMeshFace> Faces { get; private set; }

        internal override void Write(DxfWriter w, string owner)
        {
            string handle = Head(w, "POLYLINE", owner, "AcDbPolyFaceMesh");
            w.Pair(66, 1).Point(10, new Vector3()).Pair(70, 64).Pair(71, Vertexes.Count).Pair(72, Faces.Count);
            foreach (var v in Vertexes)
            {
                new Vertex(Layer).Head(w, "VERTEX", handle, "AcDbVertex");
                w.Pair(100, "AcDbPolyFaceMeshVertex").Point(10, v.Position).Pair(70, 192);
            }
            foreach (var f in Faces)
            {
                new Vertex(Layer).Head(w, "VERTEX", handle, "AcDbFaceRecord");
                w.Point(10, new Vector3()).Pair(70, 128);
                for (int i = 0; i < f.VertexIndexes.Length && i < 4; i++) w.Pair(71 + i, f.VertexIndexes[i]);
            }
            w.SeqEnd(handle, Layer);
        }
    }

    /// <summary>The VERTEX records that follow a POLYLINE, on its layer.</summary>
    sealed class Vertex : EntityObject
    {
        public Vertex(Layer layer) { Layer = layer; }
        internal override void Write(DxfWriter w, string owner) { }
    }
}
