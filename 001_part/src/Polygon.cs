using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// Simple polygon held as a point array; triangulation works by ear clipping on a copy, so Points
/// itself is left as given.
/// </summary>
public class Polygon
{
    //make a public variable for your point layout
    public PointF[] Points;


    //constructor sets our Points PointF array
    public Polygon(PointF[] points)
    {
        // The array is kept by reference, not copied, so later changes by the caller show through
        // here.
        Points = points;
    }

    public Polygon()
    {
    }

    // this routine will walk our points from the front (array index 0)
    // and find the first three consecutive points that form an ear
    void GetTopMostTriangle(ref int firstPointIndex, ref int secondPointIndex, ref int thirdPointIndex)
    {
        // With zero points the loop never runs and all three indices stay at the values passed in.
        var len = Points.Length;

        // If no ear is found, the indices are left at the last corner tried, and that corner is
        // clipped anyway.
        for (firstPointIndex = 0; firstPointIndex < len; firstPointIndex++)
        {
            //first index + 1 - wrapping around to 0 for 2nd point index
            secondPointIndex = (firstPointIndex + 1) % len;
            //wrapping around to 0,1 for 3rd point index
            thirdPointIndex = (secondPointIndex + 1) % len;

            //If we find what we are looking for
            //we exit
            if (IsEar(Points, firstPointIndex, secondPointIndex, thirdPointIndex))
                return;
        }

    }

    //Reverses the order of our points when they are not arranged clockwise
    public void EnsureCounterClockwise()
    {
        // Area is negative for clockwise order, so this reverses points that are counter-clockwise
        // and leaves clockwise ones as they are.
        if (!IsClockwise())
            Array.Reverse(Points);
    }

    //if Area() < 0 then these points are arranged in a clockwise order
    public bool IsClockwise()
    {
        return Area() < 0;
    }
    
    //The Area function is used to determine whether the points are arranged
    //clockwise or counter-clockwise.
    float Area()
    {
        // Shoelace sum over edges; for the square (0,0),(0,1),(1,1),(1,0) the edge terms are 0, 1,
        // 0, 0, giving 1.
        int n = Points.Length;
        float A = 0.0f; //our 'answer'

        //Expects n+1: we add in our first PointF after the initial n over again 
        PointF[] pts = new PointF[Points.Length + 1]; 
        Points.CopyTo(pts, 0); //copy our points so we can grab the first index for our area calculation
        // Closing the ring this way lets the loop read p+1 without a modulo.
        pts[n] = Points[0]; //this is the n+1 index with the zero element added in

        //Sum our points together
        for (int p = 0; p < n; p++)
            A += (pts[p + 1].X - pts[p].X) * (pts[p + 1].Y + pts[p].Y) / 2;

        //This is our answer. When less than zero, we know the points are in clockwise order. 
        return A;

    }

    /// <summary>
    /// A polygon with n points yields n-2 triangles, one per clipped ear plus the last three
    /// points; fewer than three points throws on the final triangle.
    /// </summary>
    public List<Triangle> Triangulate()
    {
        //Work on a copy so our own points stay untouched
        PointF[] copy = new PointF[Points.Length];
        Array.Copy(Points, copy, Points.Length);
        var polygon = new Polygon(copy);
        // IsEar rejects corners with a positive angle, so the working copy must be in the winding
        // that gives ears a non-positive angle.
        polygon.EnsureCounterClockwise();

        var tris = new List<Triangle>();
        //While there are more than three points to look at
        while (polygon.Points.Length > 3)
        {
            //find an "Ear", store its triangle and drop its middle point
            polygon.RemoveEar(tris);
        }

        //Handle final triangle
        tris.Add(new Triangle(polygon.Points[0], polygon.Points[1], polygon.Points[2])); 


        return tris;
    }

    void RemoveEar(List<Triangle> tris)
    {
        int firstPtIndex = 0;
        int secondPtIndex = 0;
        int thirdPtIndex = 0;

        GetTopMostTriangle(ref firstPtIndex, ref secondPtIndex, ref thirdPtIndex);
        tris.Add(new Triangle(Points[firstPtIndex], Points[secondPtIndex], Points[thirdPtIndex]));
        // Dropping the middle point shortens the ring by one, so the loop in Triangulate always
        // ends.
        RemoveEarIndex(secondPtIndex);

    }

    private void RemoveEarIndex(int index)
    {
        // Builds the array without the element at index: the items before it, then the items after
        // it shifted down by one.
        PointF[] newIndices = new PointF[Points.Length - 1];
        Array.Copy(Points, 0, newIndices, 0, index);
        Array.Copy(Points, index + 1, newIndices, index, Points.Length - index - 1);

        Points = newIndices;
    }

    /// <summary>
    /// Dot product of the vectors from the middle point to the two outer points; for
    /// (1,0),(0,0),(0,1) this is 0.
    /// </summary>
    static float TriangleSum(float x1, float y1, float x2, float y2, float x3, float y3)
    {
        var val1 = x1 - x2;
        var val2 = y1 - y2;
        var val3 = x3 - x2;
        var val4 = y3 - y2;
        return val1 * val3 + val2 * val4;
    }

    /// <summary>
    /// z part of the cross product of the same two vectors; its sign gives the turn direction at
    /// the middle point.
    /// </summary>
    public static float Cross(float x1, float y1, float x2, float y2, float x3, float y3)
    {
        var val1 = x1 - x2;
        var val2 = y1 - y2;
        var val3 = x3 - x2;
        var val4 = y3 - y2;
        var result = val1 * val4 - val2 * val3;
        return result;
    }

    /// <summary>
    /// Signed angle between the two vectors in (-pi, pi]; for (1,0),(0,0),(0,1) it is atan2(1, 0) =
    /// pi/2.
    /// </summary>
    public static float Angle(float x1, float y1, float x2, float y2, float x3, float y3)
    {
        float nx = TriangleSum(x1, y1, x2, y2, x3, y3);
        float ny = Cross(x1, y1, x2, y2, x3, y3);
        var angle = (float)Math.Atan2(ny, nx);
        return angle;
    }


    static bool IsEar(PointF[] pts, int i, int j, int k)
    {
        //a positive angle at the middle point means this corner is not an ear
        if (Angle(pts[i].X, pts[i].Y, pts[j].X, pts[j].Y, pts[k].X, pts[k].Y) > 0)
            return false;

        var t = new Triangle(pts[i], pts[j], pts[k]);

        // Any other vertex inside the candidate triangle would be cut off by the diagonal, so such
        // a corner is not an ear.
        for (int l = 0; l < pts.Length; l++)
        {
            if (l == i || l == j || l == k)
                continue;

            if (t.ContainsPoint(pts[l].X, pts[l].Y))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Winding test: the signed angles sum to about +/-2pi for points inside and about 0 for points
    /// outside.
    /// </summary>
    public bool ContainsPoint(float x, float y)
    {
        var p1 = Points.Length - 1;
        float total = Angle(Points[p1].X, Points[p1].Y, x, y, Points[0].X, Points[0].Y);
        for (int p2 = 0; p2 < p1; p2++)
        {
            total += Angle(Points[p2].X, Points[p2].Y, x, y, Points[p2+1].X, Points[p2+1].Y);
        }

        // Points on an edge or vertex can add a pi or 0 term, so the result for boundary points
        // depends on rounding.
        return Math.Abs(total) > 0.000001;
    }

    

}
