/*
 * Holds triangle geometry as one flat vertex list plus per-submesh index lists, paired by position
 * with a material list. It is built either from a Unity mesh, with positions moved to world space,
 * or from CSG polygons, which are fan-triangulated and grouped by material. ToPolygons turns the
 * stored triangles back into CSG polygons, one per index triple. ToMesh writes vertices and
 * submesh indices into a new Mesh.
 */
using Builder.Csg;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal sealed class BooleanResult
{
    private List<Vertex> meshVertices;
    private List<Material> meshMaterials;
    private List<List<int>> subMeshIndices;

    /// <summary>
    /// Passes the object's shared mesh, shared materials and transform to the constructor below,
    /// which throws ArgumentNullException if the mesh or transform is null.
    /// </summary>
    public BooleanResult(GameObject obj)
        : this(
            obj.GetComponent<MeshFilter>()?.sharedMesh, 
            obj.GetComponent<MeshRenderer>()?.sharedMaterials,
            obj.GetComponent<Transform>()
            )
    {
        
    }

    // ===
    // Построить модель из однотипных плоскостей
    //
    internal BooleanResult(List<CsgPolygon> polygons)
    {
        // The capacity is exact when every polygon is a triangle; larger polygons add three
        // vertices per extra triangle and the list grows.
        meshVertices = new List<Vertex>(polygons.Count * 3);

        // Each distinct material becomes one submesh holding the indices of every triangle that
        // uses it.
        Dictionary<Material, List<int>> m_Dict = new Dictionary<Material, List<int>>();

        for (int i = 0; i < polygons.Count;i ++) 
        { 
            CsgPolygon polygon = polygons[i];

            // A polygon with fewer than three vertices still registers its material, so it can
            // leave an empty submesh.
            if (m_Dict.TryGetValue(polygon.material, out var indexes) == false) 
            { 
                m_Dict.Add(polygon.material, indexes = new List<int>()); 
            }

            // Fan triangulation around vertex 0: a quad v0..v3 yields (v0,v1,v2) and (v0,v2,v3),
            // appending six vertices. Every index points at a fresh copy, so no vertices are
            // shared.
            for (int x = 2; x < polygon.vertices.Count; x++)
            {
                meshVertices.Add(polygon.vertices[0]);
                indexes.Add(meshVertices.Count - 1);

                meshVertices.Add(polygon.vertices[x - 1]);
                indexes.Add(meshVertices.Count - 1);

                meshVertices.Add(polygon.vertices[x]);
                indexes.Add(meshVertices.Count - 1);
            }
        }

        // Dictionary Keys and Values enumerate in matching order, so material i pairs with index
        // list i.
        meshMaterials = m_Dict.Keys.ToList();
        subMeshIndices = m_Dict.Values.ToList();
    }

    public BooleanResult(
        Mesh mesh,
        Material[] materials,
        Transform transform)
    {
        // Validations
        //
        if (mesh == null) throw new System.ArgumentNullException(nameof(mesh));
        if (transform == null) throw new System.ArgumentNullException(nameof(transform));

        // Derive the vertex positions from the mesh and multiply them by the transform matrix.
        //
        meshVertices = Enumerable
            .Select(MeshVertices.Read(mesh), x => MeshVertices.ToWorld(transform, x))
            .ToList()
            ;

        // Copies the array; the List constructor throws if materials is null.
        meshMaterials = new List<Material>(materials);
        subMeshIndices = new List<List<int>>();

        int subMeshCount = mesh.subMeshCount;
        for (int i = 0; i < subMeshCount; i++)
        {
            // Submeshes with any other topology are skipped and add no index list.
            if (mesh.GetTopology(i) == MeshTopology.Triangles)
            {
                List<int> indices = new List<int>();
                mesh.GetIndices(indices, i);

                subMeshIndices.Add(indices);
            }
        }
    }

    // Список материалов, который хранится совместно с геометрией.
    //
    public List<Material> Materials { get { return meshMaterials; } }

    // Преобразование геометрии модели в плоскости
    //
    internal List<CsgPolygon> ToPolygons()
    {
        List<CsgPolygon> polygons = new List<CsgPolygon>();

        for (int outer = 0; outer < subMeshIndices.Count; outer++)
        {
            List<int> submeshIndicies = subMeshIndices[outer];

            int i = 0, count = subMeshIndices[outer].Count;
            // Reads indices three at a time, one triangle each; every polygon takes the material
            // at the same submesh position.
            while (i < count)
            {
                List<Vertex> vertices = new List<Vertex>
                {
                    meshVertices[submeshIndicies[i]],
                    meshVertices[submeshIndicies[i + 1]],
                    meshVertices[submeshIndicies[i + 2]]
                };

                CsgPolygon polygon = new CsgPolygon(vertices, meshMaterials[outer]);
                polygons.Add(polygon);

                i += 3;
            }
        }

        return polygons;
    }

    // Построить обыкновенный мэш
    //
    public static Mesh ToMesh(BooleanResult model)
    {
        // Every call, including every read of BuiltMesh, creates a separate Mesh.
        Mesh mesh = new Mesh();

        // Add the vertex information to the new mesh
        //
        MeshVertices.Write(mesh, model.meshVertices);

        // The submesh count must be set before SetIndices can address submesh i.
        mesh.subMeshCount = model.subMeshIndices.Count;

        // Add the indices of each sub-mesh
        //
        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            mesh.SetIndices(model.subMeshIndices[i], MeshTopology.Triangles, i);
        }

        return mesh;
    }

    // Создать и подготовить объект меш для рендеринга.
    //
    public Mesh BuiltMesh { get { return ToMesh(this); } }
}
