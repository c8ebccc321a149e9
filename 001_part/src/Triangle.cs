using System.Drawing;

/// <summary>
/// Three-point Polygon, so it reuses ContainsPoint and the winding tests.
/// </summary>
public class Triangle : Polygon
{
    //enter three points that define a triangle
    public Triangle(PointF p1, PointF p2, PointF p3)
    {
        Points = new PointF[] { p1, p2, p3 };
    }
}
