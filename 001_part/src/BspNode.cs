using Builder.Csg;
using System;
using System.Collections.Generic;

/// <summary>
/// Each node holds the polygons lying in its plane, plus front and back subtrees.
/// </summary>
internal sealed class BspNode
{
    public List<CsgPolygon> polygons;
    public BspNode front, back;
    public Plane plane;

    // Возвращает полигоны, представленные в этом BSP, и все BSP в 
    // его ветвях
    //
    public List<CsgPolygon> AllPolygons()
    {
        // Returns a new list holding this node's polygons, followed by the child polygons.
        List<CsgPolygon> allPolygons = new List<CsgPolygon>(polygons);

        List<CsgPolygon> cat0 = new List<CsgPolygon>();
        List<CsgPolygon> cat1 = new List<CsgPolygon>();
        if (front != null) { cat0 = front.AllPolygons(); }
        if (back != null) { cat1 = back.AllPolygons(); }

        allPolygons.AddRange(cat0); allPolygons.AddRange(cat1);

        return allPolygons;
    }

    // Возвращает новый BSP, который является результатом выполнения CSG-вычитания 
    // BSP 'b' из BSP 'a'.
    //
    public static BspNode Subtract(BspNode a, BspNode b)
    {
        // The clones are worked on, so a and b stay as they were.
        BspNode copyA = a.Clone();
        BspNode copyB = b.Clone();

        // Step order matters. Clip inverted A against B, then clip B against inverted A.
        // Invert-clip-invert drops B's faces coplanar with A. Merge B into A, then invert back.
        copyA.Invert();

        copyA.ClipTo(copyB);
        copyB.ClipTo(copyA);
        copyB.Invert();
        copyB.ClipTo(copyA);
        copyB.Invert();

        copyA.Build(copyB.AllPolygons());
        copyA.Invert();

        return new BspNode(copyA.AllPolygons());
    }

    // Удаляет из этого BSP все полигоны, лежащие внутри BSP 'a'
    //
    public void ClipTo(BspNode a)
    {
        polygons = a.ClipPolygons(polygons);
        if (front != null) { front.ClipTo(a); }
        if (back != null) { back.ClipTo(a); }
    }

    public List<CsgPolygon> ClipPolygons(List<CsgPolygon> polygonList)
    {
        if (plane.IsValid() == false) { return polygonList; }

        List<CsgPolygon> retfront = new List<CsgPolygon>();
        List<CsgPolygon> retback = new List<CsgPolygon>();

        for (int i = 0; i < polygonList.Count; i++)
        {
            // The same lists are passed for both coplanar slots, so coplanar pieces go wherever
            // their facing sends them.
            plane.SplitPolygon(
                polygonList[i],
                retfront, retback,
                retfront, retback
                );
        }

        if (front != null) { retfront = front.ClipPolygons(retfront); }
        // With no back child, the back side counts as solid, and pieces there are removed.
        if (back != null) { retback = back.ClipPolygons(retback); } else { retback.Clear(); }
        retfront.AddRange(retback);

        return retfront;
    }

    public BspNode()
    {
        front = back = null;
    }

    public BspNode(List<CsgPolygon> polygonList, Plane splitPlane, BspNode frontNode, BspNode backNode)
    {
        polygons = polygonList;
        plane = splitPlane;
        front = frontNode;
        back = backNode;
    }

    public void Invert()
    {
        // Flips every polygon and the plane, then recurses. The children are swapped afterwards,
        // so front and back stay consistent.
        for (int i = 0; i < polygons.Count; i++) { polygons[i].Flip(); }
        plane.Flip();

        if (front != null) { front.Invert(); }
        if (back != null) { back.Invert(); }

        // Поменять местами передние / задние полигоны
        //
        BspNode tmp = front; front = back; back = tmp;
    }

    public void Build(List<CsgPolygon> polygonList)
    {
        // An empty list leaves the node unchanged.
        if (polygonList.Count < 1) { return; }

        // The splitting plane comes from the first polygon's plane.
        if (plane == null || plane.IsValid() == false)
        {
            plane = new Plane();
            plane.normal = polygonList[0].plane.normal;
            plane.w = polygonList[0].plane.w;
        }

        if (polygons == null) { polygons = new List<CsgPolygon>(); }

        List<CsgPolygon> frontPolygons = new List<CsgPolygon>();
        List<CsgPolygon> backPolygons = new List<CsgPolygon>();

        for (int i = 0; i < polygonList.Count; i++)
        {
            // Coplanar polygons stay in this node. Others go to the child lists.
            plane.SplitPolygon(
                polygonList[i],
                polygons, polygons,
                frontPolygons, backPolygons
                );
        }

        // Children are created only when polygons fall on that side.
        if (frontPolygons.Count > 0)
        {
            if (front == null) { front = new BspNode(); }
            front.Build(frontPolygons);
        }

        if (backPolygons.Count > 0)
        {
            if (back == null) { back = new BspNode(); }
            back.Build(backPolygons);
        }
    }

    // Построить BSP из списка полигонов
    //
    public BspNode(List<CsgPolygon> polygonList)
    {
        Build(polygonList);
    }

    // Создать копию набора плоскостей, представленных этим BSP: полигоны, плоскость и
    // дочерние узлы копируются, так что копию можно обращать и обрезать, не меняя оригинал.
    //
    public BspNode Clone()
    {
        return new BspNode(polygons?.ConvertAll(p => new CsgPolygon(new List<Vertex>(p.vertices), p.material)),
            plane == null ? null : new Plane { normal = plane.normal, w = plane.w }, front?.Clone(), back?.Clone());
    }
}
