/*
 * Merges a list of part GameObjects into one new mesh object under a given parent, names it from
 * part scales grouped by Y scale, and destroys the parts. The four public methods run the same
 * pipeline. They differ only in the mesh-name prefixes that set a length multiplier and in the
 * prefix of the result's name. Each one counts vertices and indices per part to build running
 * offsets, bakes all vertices into one CPU array relative to FirstPos, uploads that array and the
 * offsets to GPU buffers, dispatches the two kernels of mergeShader once per part, reads the
 * results back and builds a 32-bit indexed mesh. The shared fields mergeShader and rebarMat must
 * be assigned before any method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;  // for Marshal
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Derives from MonoBehaviour so the unqualified Destroy calls resolve and the shader and material
/// can be assigned as serialized fields; no other state survives between calls.
/// </summary>
public class RebarMerger : MonoBehaviour
{
    /// <summary>
    /// Must contain kernels named CSMergeVerts and CSMergeTris that accept the buffer and int names
    /// bound in each method.
    /// </summary>
    public ComputeShader mergeShader;
    /// <summary>
    /// Becomes the material of every merged object's MeshRenderer; the parts' own materials only
    /// supply a fallback vertex color.
    /// </summary>
    public Material rebarMat;

    // Struct สำหรับส่ง Vertex ไป GPU (ต้องสอด Layout ให้ตรงกัน)
    private struct VertexData
    {
        /// <summary>
        /// The struct holds 3 + 3 + 4 floats, so Marshal.SizeOf gives a 40-byte stride for the
        /// vertex buffers; reordering or adding fields changes the byte offsets the shader reads.
        /// </summary>
        public Vector3 position;
        public Vector3 normal;
        public Color color;
    }

    /// <summary>
    /// Merges partLst into one GameObject named "thepart_..." at FirstPos under parentsObj, then
    /// destroys every part. Entries of partLst must be non-null and parentsObj must be set. Parts
    /// without a MeshFilter or mesh add nothing to the name and no geometry.
    /// </summary>
    public GameObject MergeRebarsLayoutOne(List<GameObject> partLst, Vector3 FirstPos, GameObject parentsObj)
    {
        // Each entry is a two-item list holding the Y scale and then a length, which is the X or Z
        // scale times multiFactor.
        List<List<float>> LstStringRebar = new List<List<float>>();
        // Holds one Y scale per recorded entry, duplicates included; the list is reduced to
        // distinct values after the loop.
        List<float> Diameter = new List<float>();

        for (int i = 0; i < partLst.Count; i++)
        {
            // An exception for one part drops only that part from the naming; the geometry passes
            // below are not inside this try.
            try
            {
                MeshFilter mf = partLst[i].GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) continue;

                string meshName = mf.sharedMesh.name;
                // The mesh name decides how many times the length counts: the first prefix doubles
                // it, and the second prefix sets 1, which is also the default. For example, a mesh
                // starting "60cEquR" with X scale 1.5 records a length of 3.
                int multiFactor = 1;
                if (meshName.Length > 7 && meshName.StartsWith("60cEquR"))
                {
                    multiFactor = 2;
                }
                if (meshName.Length > 3 && meshName.StartsWith("U60"))
                {
                    multiFactor = 1;
                }

                // Local scale carries the dimensions: Y is read as the diameter, and X or Z as the
                // length.
                float sX = partLst[i].transform.localScale.x;
                float sY = partLst[i].transform.localScale.y;
                float sZ = partLst[i].transform.localScale.z;

                // X and Z are tested separately, so a part scaled (2, 0.02, 2) records two entries
                // of length 2. A part with neither X nor Z above Y records nothing.
                if (sX > sY)
                {
                    List<float> rebarData = new List<float>();
                    rebarData.Add(sY);
                    rebarData.Add(sX * multiFactor);
                    LstStringRebar.Add(rebarData);
                    Diameter.Add(sY);
                }

                if (sZ > sY)
                {
                    List<float> rebarData = new List<float>();
                    rebarData.Add(sY);
                    rebarData.Add(sZ * multiFactor);
                    LstStringRebar.Add(rebarData);
                    Diameter.Add(sY);
                }
            }
            catch { }
        }

        // Distinct keeps first-appearance order, so diameters appear in the name in the order the
        // parts were met.
        List<float> resultDiameter = Diameter.Distinct().ToList();
        string rebarName = "thepart_";
        foreach (float value in resultDiameter)
        {
            // Exact float equality holds because the keys are the same sY values. Example: a part
            // scaled (3, 0.02, 0.02) and a doubled-prefix part scaled (1.5, 0.02, 0.02) both give
            // [0.02, 3], so the sum is 6 and the name becomes "thepart_0.02Rx6m_".
            List<List<float>> dataRebar = LstStringRebar.Where(x => x[0] == value).ToList();
            float sumvalue = dataRebar.Sum(x => x[1]);
            // ToString uses the current culture, so the decimal separator in the name follows the
            // machine's locale.
            rebarName += (value.ToString() + "Rx" + sumvalue.ToString() + "m_");
        }
        
        
        

        // From here on, the index i in meshFilters, the count arrays and the offset arrays all
        // refer to the same entry of partLst.
        int partCount = partLst.Count;
        MeshFilter[] meshFilters = new MeshFilter[partCount];
        for (int i = 0; i < partCount; i++)
        {
            meshFilters[i] = partLst[i].GetComponent<MeshFilter>();
        }

        // รวมข้อมูล
        int totalV = 0, totalI = 0;
        int[] numVArr = new int[partCount], numIArr = new int[partCount];
        List<VertexData> combinedVertices = new List<VertexData>();
        List<int> combinedIndices = new List<int>();
        int[] vOffsetArr = new int[partCount], iOffsetArr = new int[partCount];

        // The first pass only counts, giving each usable part its start in the merged vertex and
        // index arrays. Parts with 24 and 40 vertices get vertex offsets 0 and 24, and totalV
        // becomes 64. A skipped part keeps offset 0 and counts 0.
        for (int i = 0; i < partCount; i++)
        {
            if (meshFilters[i] == null || meshFilters[i].sharedMesh == null)
            {
                numVArr[i] = 0; numIArr[i] = 0; continue;
            }
            Mesh m = meshFilters[i].sharedMesh;
            // Only submesh 0 is read, so indices of any other submesh are not merged.
            int vc = m.vertexCount; int ic = m.GetIndices(0).Length;
            vOffsetArr[i] = totalV; iOffsetArr[i] = totalI;
            numVArr[i] = vc; numIArr[i] = ic;
            totalV += vc; totalI += ic;
        }

        // This second pass appends in the same part order and with the same counts as the first,
        // so each part's block starts exactly at its recorded offset.
        for (int i = 0; i < partCount; i++)
        {
            if (meshFilters[i] == null || meshFilters[i].sharedMesh == null) continue;
            Mesh sm = meshFilters[i].sharedMesh;
            int vc = sm.vertexCount; int ic = sm.GetIndices(0).Length;
            Matrix4x4 M = partLst[i].transform.localToWorldMatrix;
            Vector3[] verts = sm.vertices; Vector3[] norms = sm.normals;
            // A mesh with no normals gets them computed here, so every vertex has a normal to
            // transform.
            if (norms == null || norms.Length == 0) { sm.RecalculateNormals(); norms = sm.normals; }
            Color[] cols = sm.colors;
            // When vertex colors are absent or their count differs from the vertex count, every
            // vertex of the part takes the renderer material's color; this needs a Renderer on the
            // part.
            if (cols == null || cols.Length != vc)
                cols = Enumerable.Repeat(partLst[i].GetComponent<Renderer>().material.color, vc).ToArray();
            int[] inds = sm.GetIndices(0);
            for (int j = 0; j < vc; j++)
            {
                // Positions are baked relative to FirstPos, where the merged object is placed, and
                // normals into world space, using each part's own transform.
                Vector3 wp = M.MultiplyPoint3x4(verts[j]) - FirstPos; Vector3 wn = M.MultiplyVector(norms[j]);
                combinedVertices.Add(new VertexData { position = wp, normal = wn, color = cols[j] });
            }
            // Indices are appended as stored, relative to the part's own vertices; the part's
            // vertex offset reaches the kernels separately as vertOffset.
            combinedIndices.AddRange(inds);
        }

        VertexData[] vertexDataArr = combinedVertices.ToArray();
        int[] indexDataArr = combinedIndices.ToArray();

        // สร้าง input buffers
        ComputeBuffer vBufferIn = new ComputeBuffer(totalV, Marshal.SizeOf(typeof(VertexData)));
        // A ComputeBuffer needs a positive count, so totalV, totalI and partCount must each be at
        // least 1 before these buffers are created.
        ComputeBuffer iBufferIn = new ComputeBuffer(totalI, sizeof(int));
        // The offset tables are uploaded whole, one int per part, in partLst order.
        ComputeBuffer vOffsetBuf = new ComputeBuffer(partCount, sizeof(int));
        ComputeBuffer iOffsetBuf = new ComputeBuffer(partCount, sizeof(int));
        vBufferIn.SetData(vertexDataArr);
        iBufferIn.SetData(indexDataArr);
        vOffsetBuf.SetData(vOffsetArr);
        iOffsetBuf.SetData(iOffsetArr);

        // The output buffers match the input sizes, and the merged mesh takes its vertex and index
        // counts from totalV and totalI.
        ComputeBuffer vBufferOut = new ComputeBuffer(totalV, Marshal.SizeOf(typeof(VertexData)));
        ComputeBuffer iBufferOut = new ComputeBuffer(totalI, sizeof(int));

        // Dispatch GPU kernel verts & tris
        int kV = mergeShader.FindKernel("CSMergeVerts");
        // Both kernels get their buffers bound once here; only the int values change per part
        // inside the loop.
        int kT = mergeShader.FindKernel("CSMergeTris");
        mergeShader.SetBuffer(kV, "AllVertsBuffer", vBufferIn);
        mergeShader.SetBuffer(kV, "MergedVertsBuffer", vBufferOut);
        mergeShader.SetBuffer(kV, "VertOffsets", vOffsetBuf);
        mergeShader.SetBuffer(kT, "AllTrisBuffer", iBufferIn);
        mergeShader.SetBuffer(kT, "MergedTrisBuffer", iBufferOut);
        mergeShader.SetBuffer(kT, "TriOffsets", iOffsetBuf);

        // Parts are dispatched one after another, and the values set with SetInt are read at each
        // Dispatch, so every dispatch sees its own part's counts and offsets.
        for (int i = 0; i < partCount; i++)
        {
            int vc = numVArr[i], ic = numIArr[i];
            // Parts skipped in the counting pass have both counts zero and get no dispatch.
            if (vc == 0 && ic == 0) continue;
            mergeShader.SetInt("objIndex", i);
            mergeShader.SetInt("objVertCount", vc);
            mergeShader.SetInt("objIndCount", ic);
            int vOff = vOffsetArr[i], iOff = iOffsetArr[i];
            mergeShader.SetInt("vertOffset", vOff);
            mergeShader.SetInt("triOffset", iOff);
            // The group count is the element count divided by 128 and rounded up: 300 vertices
            // give 3 groups and 128 give 1.
            if (vc > 0) { int tv = Mathf.CeilToInt(vc / 128f); mergeShader.Dispatch(kV, tv, 1, 1); }
            if (ic > 0) { int ti = Mathf.CeilToInt(ic / 128f); mergeShader.Dispatch(kT, ti, 1, 1); }
        }

        // Read back + สร้าง Mesh
        VertexData[] outVerts = new VertexData[totalV];
        int[] outInds = new int[totalI];
        // GetData waits for the dispatched work and copies it to the CPU, so the buffers are
        // released only after both reads.
        vBufferOut.GetData(outVerts);
        iBufferOut.GetData(outInds);

        // Release GPU buffers
        vBufferIn.Release(); iBufferIn.Release(); vOffsetBuf.Release(); iOffsetBuf.Release();
        vBufferOut.Release(); iBufferOut.Release();

        // สร้าง Mesh รวม
        Mesh combinedMesh = new Mesh();
        // 32-bit indices let the merged mesh address more than 65535 vertices, which the default
        // 16-bit format cannot.
        combinedMesh.indexFormat = IndexFormat.UInt32;
        Vector3[] finalVerts = new Vector3[totalV];
        Vector3[] finalNorms = new Vector3[totalV];
        Color[] finalCols = new Color[totalV];
        // Splits the interleaved structs back into the separate arrays that the Mesh setters take.
        for (int i = 0; i < totalV; i++)
        {
            finalVerts[i] = outVerts[i].position;
            finalNorms[i] = outVerts[i].normal;
            finalCols[i] = outVerts[i].color;
        }
        combinedMesh.SetVertices(finalVerts);
        combinedMesh.SetNormals(finalNorms);
        combinedMesh.SetColors(finalCols);
        combinedMesh.SetIndices(outInds, MeshTopology.Triangles, 0);
        // Bounds come from the final positions, which are relative to FirstPos.
        combinedMesh.RecalculateBounds();

        // สร้าง GameObject
        GameObject combinedObject = new GameObject(rebarName);
        // The position is set before parenting, and SetParent with true keeps that world position,
        // so the vertices stored relative to FirstPos appear where the parts were.
        combinedObject.transform.position = FirstPos;
        combinedObject.transform.SetParent(parentsObj.transform, true);
        combinedObject.AddComponent<MeshRenderer>().material = this.rebarMat;
        combinedObject.AddComponent<MeshFilter>().sharedMesh = combinedMesh;
        // The collider is added after the MeshFilter holds the mesh, so it can size itself to that
        // mesh.
        combinedObject.AddComponent<BoxCollider>();

        // ลบ part เดิม
        for (int i = 0; i < partLst.Count; i++)
        {
            // Destroy takes effect at the end of the frame, so the parts stay in the scene until
            // then; each part's filter mesh is destroyed along with the part.
            MeshFilter mf = partLst[i].GetComponent<MeshFilter>();
            if (mf != null && mf.mesh != null) Destroy(mf.mesh);
            Destroy(partLst[i]);
        }
        // partLst still holds references to the parts that were just destroyed.
        return combinedObject;
    }
    

    /// <summary>
    /// Same pipeline as MergeRebarsLayoutOne, with its own mesh-name prefixes and an "elbow_" name
    /// prefix. Every later step matches, including destroying all parts.
    /// </summary>
    public GameObject MergeRebarsLayoutTwo(List<GameObject> partLst, Vector3 FirstPos, GameObject parentsObj)
    {
        List<List<float>> LstStringRebar = new List<List<float>>();
        List<float> Diameter = new List<float>();

        for (int i = 0; i < partLst.Count; i++)
        {
            // A failing part is only left out of the name; the gathering passes still visit it.
            try
            {
                MeshFilter mf = partLst[i].GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) continue;

                string meshName = mf.sharedMesh.name;
                // Here "90cEquR" doubles the length and "L90" keeps it at 1. A "90cEquR" mesh with
                // Z scale 0.8 and Y scale 0.016 records [0.016, 1.6].
                int multiFactor = 1;
                if (meshName.Length > 7 && meshName.StartsWith("90cEquR"))
                {
                    multiFactor = 2;
                }
                if (meshName.Length > 3 && meshName.StartsWith("L90"))
                {
                    multiFactor = 1;
                }

                float sX = partLst[i].transform.localScale.x;
                float sY = partLst[i].transform.localScale.y;
                float sZ = partLst[i].transform.localScale.z;

                // The X and Z checks are independent, as in the first method, so one part can add
                // two entries.
                if (sX > sY)
                {
                    List<float> rebarData = new List<float>();
                    rebarData.Add(sY);
                    rebarData.Add(sX * multiFactor);
                    LstStringRebar.Add(rebarData);
                    Diameter.Add(sY);
                }

                if (sZ > sY)
                {
                    List<float> rebarData = new List<float>();
                    rebarData.Add(sY);
                    rebarData.Add(sZ * multiFactor);
                    LstStringRebar.Add(rebarData);
                    Diameter.Add(sY);
                }
            }
            catch { }
        }

        List<float> resultDiameter = Diameter.Distinct().ToList();
        // Two parts of diameter 0.016 with lengths 1.6 and 2 yield the name "elbow_0.016Rx3.6m_".
        string rebarName = "elbow_";
        foreach (float value in resultDiameter)
        {
            List<List<float>> dataRebar = LstStringRebar.Where(x => x[0] == value).ToList();
            float sumvalue = dataRebar.Sum(x => x[1]);
            rebarName += (value.ToString() + "Rx" + sumvalue.ToString() + "m_");
        }



        int partCount = partLst.Count;
        MeshFilter[] meshFilters = new MeshFilter[partCount];
        for (int i = 0; i < partCount; i++)
        {
            meshFilters[i] = partLst[i].GetComponent<MeshFilter>();
        }

        // รวมข้อมูล
        int totalV = 0, totalI = 0;
        int[] numVArr = new int[partCount], numIArr = new int[partCount];
        List<VertexData> combinedVertices = new List<VertexData>();
        List<int> combinedIndices = new List<int>();
        int[] vOffsetArr = new int[partCount], iOffsetArr = new int[partCount];

        // Running totals give each part its slice; a missing mesh leaves zeros that the dispatch
        // loop skips.
        for (int i = 0; i < partCount; i++)
        {
            if (meshFilters[i] == null || meshFilters[i].sharedMesh == null)
            {
                numVArr[i] = 0; numIArr[i] = 0; continue;
            }
            Mesh m = meshFilters[i].sharedMesh;
            int vc = m.vertexCount; int ic = m.GetIndices(0).Length;
            vOffsetArr[i] = totalV; iOffsetArr[i] = totalI;
            numVArr[i] = vc; numIArr[i] = ic;
            totalV += vc; totalI += ic;
        }

        // Must keep the counting pass's order so that data lands at the recorded offsets.
        for (int i = 0; i < partCount; i++)
        {
            if (meshFilters[i] == null || meshFilters[i].sharedMesh == null) continue;
            Mesh sm = meshFilters[i].sharedMesh;
            int vc = sm.vertexCount; int ic = sm.GetIndices(0).Length;
            Matrix4x4 M = partLst[i].transform.localToWorldMatrix;
            Vector3[] verts = sm.vertices; Vector3[] norms = sm.normals;
            if (norms == null || norms.Length == 0) { sm.RecalculateNormals(); norms = sm.normals; }
            Color[] cols = sm.colors;
            // The fallback color requires a Renderer on the part whenever the mesh's color count
            // differs from its vertex count.
            if (cols == null || cols.Length != vc)
                cols = Enumerable.Repeat(partLst[i].GetComponent<Renderer>().material.color, vc).ToArray();
            int[] inds = sm.GetIndices(0);
            for (int j = 0; j < vc; j++)
            {
                Vector3 wp = M.MultiplyPoint3x4(verts[j]) - FirstPos; Vector3 wn = M.MultiplyVector(norms[j]);
                combinedVertices.Add(new VertexData { position = wp, normal = wn, color = cols[j] });
            }
            // Indices stay local to the part; vertOffset tells the kernel where that part's
            // vertices start.
            combinedIndices.AddRange(inds);
        }

        VertexData[] vertexDataArr = combinedVertices.ToArray();
        int[] indexDataArr = combinedIndices.ToArray();

        // สร้าง input buffers
        ComputeBuffer vBufferIn = new ComputeBuffer(totalV, Marshal.SizeOf(typeof(VertexData)));
        // totalI counts indices, not triangles, so a part with 12 triangles adds 36.
        ComputeBuffer iBufferIn = new ComputeBuffer(totalI, sizeof(int));
        ComputeBuffer vOffsetBuf = new ComputeBuffer(partCount, sizeof(int));
        ComputeBuffer iOffsetBuf = new ComputeBuffer(partCount, sizeof(int));
        vBufferIn.SetData(vertexDataArr);
        iBufferIn.SetData(indexDataArr);
        vOffsetBuf.SetData(vOffsetArr);
        iOffsetBuf.SetData(iOffsetArr);

        ComputeBuffer vBufferOut = new ComputeBuffer(totalV, Marshal.SizeOf(typeof(VertexData)));
        ComputeBuffer iBufferOut = new ComputeBuffer(totalI, sizeof(int));

        // Dispatch GPU kernel verts & tris
        int kV = mergeShader.FindKernel("CSMergeVerts");
        int kT = mergeShader.FindKernel("CSMergeTris");
        // The binding names must match the shader's declarations exactly.
        mergeShader.SetBuffer(kV, "AllVertsBuffer", vBufferIn);
        mergeShader.SetBuffer(kV, "MergedVertsBuffer", vBufferOut);
        mergeShader.SetBuffer(kV, "VertOffsets", vOffsetBuf);
        mergeShader.SetBuffer(kT, "AllTrisBuffer", iBufferIn);
        mergeShader.SetBuffer(kT, "MergedTrisBuffer", iBufferOut);
        mergeShader.SetBuffer(kT, "TriOffsets", iOffsetBuf);

        // One pair of dispatches per non-empty part, each with that part's offsets and counts.
        for (int i = 0; i < partCount; i++)
        {
            int vc = numVArr[i], ic = numIArr[i];
            if (vc == 0 && ic == 0) continue;
            mergeShader.SetInt("objIndex", i);
            mergeShader.SetInt("objVertCount", vc);
            mergeShader.SetInt("objIndCount", ic);
            int vOff = vOffsetArr[i], iOff = iOffsetArr[i];
            mergeShader.SetInt("vertOffset", vOff);
            mergeShader.SetInt("triOffset", iOff);
            // 129 vertices need 2 groups, since the count is rounded up.
            if (vc > 0) { int tv = Mathf.CeilToInt(vc / 128f); mergeShader.Dispatch(kV, tv, 1, 1); }
            if (ic > 0) { int ti = Mathf.CeilToInt(ic / 128f); mergeShader.Dispatch(kT, ti, 1, 1); }
        }

        // Read back + สร้าง Mesh
        VertexData[] outVerts = new VertexData[totalV];
        int[] outInds = new int[totalI];
        // Readback blocks until the GPU finishes, so all six buffers can be released right after.
        vBufferOut.GetData(outVerts);
        iBufferOut.GetData(outInds);

        // Release GPU buffers
        vBufferIn.Release(); iBufferIn.Release(); vOffsetBuf.Release(); iOffsetBuf.Release();
        vBufferOut.Release(); iBufferOut.Release();

        // สร้าง Mesh รวม
        Mesh combinedMesh = new Mesh();
        // The index format must be set before SetIndices to hold indices above 65535.
        combinedMesh.indexFormat = IndexFormat.UInt32;
        Vector3[] finalVerts = new Vector3[totalV];
        Vector3[] finalNorms = new Vector3[totalV];
        Color[] finalCols = new Color[totalV];
        for (int i = 0; i < totalV; i++)
        {
            finalVerts[i] = outVerts[i].position;
            finalNorms[i] = outVerts[i].normal;
            finalCols[i] = outVerts[i].color;
        }
        combinedMesh.SetVertices(finalVerts);
        combinedMesh.SetNormals(finalNorms);
        combinedMesh.SetColors(finalCols);
        combinedMesh.SetIndices(outInds, MeshTopology.Triangles, 0);
        combinedMesh.RecalculateBounds();

        // สร้าง GameObject
        GameObject combinedObject = new GameObject(rebarName);
        // FirstPos is the world origin the baked vertex positions were measured from.
        combinedObject.transform.position = FirstPos;
        // Keeping the world position means a moved or rotated parent does not shift the merged
        // geometry.
        combinedObject.transform.SetParent(parentsObj.transform, true);
        combinedObject.AddComponent<MeshRenderer>().material = this.rebarMat;
        combinedObject.AddComponent<MeshFilter>().sharedMesh = combinedMesh;
        // The collider takes its size from the mesh set just above.
        combinedObject.AddComponent<BoxCollider>();

        // ลบ part เดิม
        for (int i = 0; i < partLst.Count; i++)
        {
            // The filter's mesh is destroyed before its part, and both go at the end of the frame.
            MeshFilter mf = partLst[i].GetComponent<MeshFilter>();
            if (mf != null && mf.mesh != null) Destroy(mf.mesh);
            Destroy(partLst[i]);
        }
        // The returned object is already parented and visible with rebarMat.
        return combinedObject;
    }

    /// <summary>
    /// Same pipeline as the methods above, with a different pair of mesh-name prefixes and a
    /// "ubend_" name prefix.
    /// </summary>
    public GameObject MergeRebarsLayoutThree(List<GameObject> partLst, Vector3 FirstPos, GameObject parentsObj)
    {
        List<List<float>> LstStringRebar = new List<List<float>>();
        List<float> Diameter = new List<float>();

        for (int i = 0; i < partLst.Count; i++)
        {
            // Exceptions here only remove the part from the name, not from the merged mesh.
            try
            {
                MeshFilter mf = partLst[i].GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) continue;

                string meshName = mf.sharedMesh.name;
                int multiFactor = 1;
                // Names starting "22.5cEquR" count double, names starting "U218" count once, and
                // any other name uses the default of 1.
                if (meshName.Length > 7 && meshName.StartsWith("22.5cEquR"))
                {
                    multiFactor = 2;
                }
                if (meshName.Length > 3 && meshName.StartsWith("U218"))
                {
                    multiFactor = 1;
                }

                float sX = partLst[i].transform.localScale.x;
                float sY = partLst[i].transform.localScale.y;
                float sZ = partLst[i].transform.localScale.z;

                // With scale (0.5, 0.02, 0.02) the part records [0.02, 0.5]; both X and Z are
                // compared with Y on their own.
                if (sX > sY)
                {
                    List<float> rebarData = new List<float>();
                    rebarData.Add(sY);
                    rebarData.Add(sX * multiFactor);
                    LstStringRebar.Add(rebarData);
                    Diameter.Add(sY);
                }

                if (sZ > sY)
                {
                    List<float> rebarData = new List<float>();
                    rebarData.Add(sY);
                    rebarData.Add(sZ * multiFactor);
                    LstStringRebar.Add(rebarData);
                    Diameter.Add(sY);
                }
            }
            catch { }
        }

        List<float> resultDiameter = Diameter.Distinct().ToList();
        // The result name is "ubend_" followed by one diameter-and-total-length group for each
        // distinct Y scale.
        string rebarName = "ubend_";
        foreach (float value in resultDiameter)
        {
            List<List<float>> dataRebar = LstStringRebar.Where(x => x[0] == value).ToList();
            float sumvalue = dataRebar.Sum(x => x[1]);
            rebarName += (value.ToString() + "Rx" + sumvalue.ToString() + "m_");
        }



        int partCount = partLst.Count;
        MeshFilter[] meshFilters = new MeshFilter[partCount];
        for (int i = 0; i < partCount; i++)
        {
            meshFilters[i] = partLst[i].GetComponent<MeshFilter>();
        }

        // รวมข้อมูล
        int totalV = 0, totalI = 0;
        int[] numVArr = new int[partCount], numIArr = new int[partCount];
        List<VertexData> combinedVertices = new List<VertexData>();
        List<int> combinedIndices = new List<int>();
        int[] vOffsetArr = new int[partCount], iOffsetArr = new int[partCount];

        // Offsets are prefix sums of the counts: counts 10, 0 and 20 give offsets 0, 0 and 10.
        for (int i = 0; i < partCount; i++)
        {
            if (meshFilters[i] == null || meshFilters[i].sharedMesh == null)
            {
                numVArr[i] = 0; numIArr[i] = 0; continue;
            }
            Mesh m = meshFilters[i].sharedMesh;
            int vc = m.vertexCount; int ic = m.GetIndices(0).Length;
            vOffsetArr[i] = totalV; iOffsetArr[i] = totalI;
            numVArr[i] = vc; numIArr[i] = ic;
            totalV += vc; totalI += ic;
        }

        // Appends in the same order as the counting pass so each block matches its offset.
        for (int i = 0; i < partCount; i++)
        {
            if (meshFilters[i] == null || meshFilters[i].sharedMesh == null) continue;
            Mesh sm = meshFilters[i].sharedMesh;
            int vc = sm.vertexCount; int ic = sm.GetIndices(0).Length;
            Matrix4x4 M = partLst[i].transform.localToWorldMatrix;
            Vector3[] verts = sm.vertices; Vector3[] norms = sm.normals;
            // Normals are recalculated only when the mesh has none at all.
            if (norms == null || norms.Length == 0) { sm.RecalculateNormals(); norms = sm.normals; }
            Color[] cols = sm.colors;
            if (cols == null || cols.Length != vc)
                cols = Enumerable.Repeat(partLst[i].GetComponent<Renderer>().material.color, vc).ToArray();
            int[] inds = sm.GetIndices(0);
            for (int j = 0; j < vc; j++)
            {
                Vector3 wp = M.MultiplyPoint3x4(verts[j]) - FirstPos; Vector3 wn = M.MultiplyVector(norms[j]);
                combinedVertices.Add(new VertexData { position = wp, normal = wn, color = cols[j] });
            }
            // Raw part-local indices are appended; the kernel receives triOffset and vertOffset
            // per part.
            combinedIndices.AddRange(inds);
        }

        VertexData[] vertexDataArr = combinedVertices.ToArray();
        int[] indexDataArr = combinedIndices.ToArray();

        // สร้าง input buffers
        ComputeBuffer vBufferIn = new ComputeBuffer(totalV, Marshal.SizeOf(typeof(VertexData)));
        // Positive element counts are required, so at least one part needs a mesh with indices.
        ComputeBuffer iBufferIn = new ComputeBuffer(totalI, sizeof(int));
        ComputeBuffer vOffsetBuf = new ComputeBuffer(partCount, sizeof(int));
        ComputeBuffer iOffsetBuf = new ComputeBuffer(partCount, sizeof(int));
        vBufferIn.SetData(vertexDataArr);
        iBufferIn.SetData(indexDataArr);
        vOffsetBuf.SetData(vOffsetArr);
        iOffsetBuf.SetData(iOffsetArr);

        ComputeBuffer vBufferOut = new ComputeBuffer(totalV, Marshal.SizeOf(typeof(VertexData)));
        ComputeBuffer iBufferOut = new ComputeBuffer(totalI, sizeof(int));

        // Dispatch GPU kernel verts & tris
        int kV = mergeShader.FindKernel("CSMergeVerts");
        int kT = mergeShader.FindKernel("CSMergeTris");
        // Buffers stay bound to their kernels for the whole loop, and only the ints change per
        // part.
        mergeShader.SetBuffer(kV, "AllVertsBuffer", vBufferIn);
        mergeShader.SetBuffer(kV, "MergedVertsBuffer", vBufferOut);
        mergeShader.SetBuffer(kV, "VertOffsets", vOffsetBuf);
        mergeShader.SetBuffer(kT, "AllTrisBuffer", iBufferIn);
        mergeShader.SetBuffer(kT, "MergedTrisBuffer", iBufferOut);
        mergeShader.SetBuffer(kT, "TriOffsets", iOffsetBuf);

        for (int i = 0; i < partCount; i++)
        {
            int vc = numVArr[i], ic = numIArr[i];
            // Parts without data are skipped rather than dispatched with zero groups.
            if (vc == 0 && ic == 0) continue;
            mergeShader.SetInt("objIndex", i);
            mergeShader.SetInt("objVertCount", vc);
            mergeShader.SetInt("objIndCount", ic);
            int vOff = vOffsetArr[i], iOff = iOffsetArr[i];
            mergeShader.SetInt("vertOffset", vOff);
            mergeShader.SetInt("triOffset", iOff);
            // Rounding up covers the remainder: 257 indices give 3 groups.
            if (vc > 0) { int tv = Mathf.CeilToInt(vc / 128f); mergeShader.Dispatch(kV, tv, 1, 1); }
            if (ic > 0) { int ti = Mathf.CeilToInt(ic / 128f); mergeShader.Dispatch(kT, ti, 1, 1); }
        }

        // Read back + สร้าง Mesh
        VertexData[] outVerts = new VertexData[totalV];
        int[] outInds = new int[totalI];
        // Both reads finish before any Release, which the output copies depend on.
        vBufferOut.GetData(outVerts);
        iBufferOut.GetData(outInds);

        // Release GPU buffers
        vBufferIn.Release(); iBufferIn.Release(); vOffsetBuf.Release(); iOffsetBuf.Release();
        vBufferOut.Release(); iBufferOut.Release();

        // สร้าง Mesh รวม
        Mesh combinedMesh = new Mesh();
        // 32-bit indices are set ahead of the vertex and index data so large merges keep valid
        // indices.
        combinedMesh.indexFormat = IndexFormat.UInt32;
        Vector3[] finalVerts = new Vector3[totalV];
        Vector3[] finalNorms = new Vector3[totalV];
        Color[] finalCols = new Color[totalV];
        // Copies positions, normals and colors out field by field.
        for (int i = 0; i < totalV; i++)
        {
            finalVerts[i] = outVerts[i].position;
            finalNorms[i] = outVerts[i].normal;
            finalCols[i] = outVerts[i].color;
        }
        combinedMesh.SetVertices(finalVerts);
        combinedMesh.SetNormals(finalNorms);
        combinedMesh.SetColors(finalCols);
        combinedMesh.SetIndices(outInds, MeshTopology.Triangles, 0);
        combinedMesh.RecalculateBounds();

        // สร้าง GameObject
        GameObject combinedObject = new GameObject(rebarName);
        // Placing the object at FirstPos matches the offset subtracted from every vertex.
        combinedObject.transform.position = FirstPos;
        combinedObject.transform.SetParent(parentsObj.transform, true);
        combinedObject.AddComponent<MeshRenderer>().material = this.rebarMat;
        combinedObject.AddComponent<MeshFilter>().sharedMesh = combinedMesh;
        // The collider is added once the mesh is in place, so its size follows that mesh.
        combinedObject.AddComponent<BoxCollider>();

        // ลบ part เดิม
        for (int i = 0; i < partLst.Count; i++)
        {
            // Every entry of partLst is destroyed, including parts that had no mesh and added no
            // geometry.
            MeshFilter mf = partLst[i].GetComponent<MeshFilter>();
            if (mf != null && mf.mesh != null) Destroy(mf.mesh);
            Destroy(partLst[i]);
        }
        // The caller receives the merged object; the parts are gone once the frame ends.
        return combinedObject;
    }

    /// <summary>
    /// Same pipeline as the methods above, with its own mesh-name prefixes and an "Ibent_" name
    /// prefix.
    /// </summary>
    public GameObject MergeRebarsLayoutFour(List<GameObject> partLst, Vector3 FirstPos, GameObject parentsObj)
    {
        List<List<float>> LstStringRebar = new List<List<float>>();
        List<float> Diameter = new List<float>();

        for (int i = 0; i < partLst.Count; i++)
        {
            // One bad part affects only the naming; the merge itself still runs over every entry.
            try
            {
                MeshFilter mf = partLst[i].GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) continue;

                string meshName = mf.sharedMesh.name;
                int multiFactor = 1;
                // "45cEquR" doubles the length and "U72" sets 1. A "45cEquR" mesh with X scale 1.2
                // records 2.4.
                if (meshName.Length > 7 && meshName.StartsWith("45cEquR"))
                {
                    multiFactor = 2;
                }
                if (meshName.Length > 3 && meshName.StartsWith("U72"))
                {
                    multiFactor = 1;
                }

                float sX = partLst[i].transform.localScale.x;
                float sY = partLst[i].transform.localScale.y;
                float sZ = partLst[i].transform.localScale.z;

                // The length comes from X or Z only when it exceeds Y, so a cube-like part scaled
                // (0.02, 0.02, 0.02) is not counted.
                if (sX > sY)
                {
                    List<float> rebarData = new List<float>();
                    rebarData.Add(sY);
                    rebarData.Add(sX * multiFactor);
                    LstStringRebar.Add(rebarData);
                    Diameter.Add(sY);
                }

                if (sZ > sY)
                {
                    List<float> rebarData = new List<float>();
                    rebarData.Add(sY);
                    rebarData.Add(sZ * multiFactor);
                    LstStringRebar.Add(rebarData);
                    Diameter.Add(sY);
                }
            }
            catch { }
        }

        List<float> resultDiameter = Diameter.Distinct().ToList();
        // Diameters 0.02 and 0.012, with totals 4 and 2.4, give "Ibent_0.02Rx4m_0.012Rx2.4m_".
        string rebarName = "Ibent_";
        foreach (float value in resultDiameter)
        {
            List<List<float>> dataRebar = LstStringRebar.Where(x => x[0] == value).ToList();
            float sumvalue = dataRebar.Sum(x => x[1]);
            rebarName += (value.ToString() + "Rx" + sumvalue.ToString() + "m_");
        }



        int partCount = partLst.Count;
        MeshFilter[] meshFilters = new MeshFilter[partCount];
        for (int i = 0; i < partCount; i++)
        {
            meshFilters[i] = partLst[i].GetComponent<MeshFilter>();
        }

        // รวมข้อมูล
        int totalV = 0, totalI = 0;
        int[] numVArr = new int[partCount], numIArr = new int[partCount];
        List<VertexData> combinedVertices = new List<VertexData>();
        List<int> combinedIndices = new List<int>();
        int[] vOffsetArr = new int[partCount], iOffsetArr = new int[partCount];

        // Counting first gives exact buffer sizes and each part's start before any data is copied.
        for (int i = 0; i < partCount; i++)
        {
            if (meshFilters[i] == null || meshFilters[i].sharedMesh == null)
            {
                numVArr[i] = 0; numIArr[i] = 0; continue;
            }
            Mesh m = meshFilters[i].sharedMesh;
            int vc = m.vertexCount; int ic = m.GetIndices(0).Length;
            vOffsetArr[i] = totalV; iOffsetArr[i] = totalI;
            numVArr[i] = vc; numIArr[i] = ic;
            totalV += vc; totalI += ic;
        }

        // Positions are baked relative to FirstPos and normals into world space, as in the first
        // method.
        for (int i = 0; i < partCount; i++)
        {
            if (meshFilters[i] == null || meshFilters[i].sharedMesh == null) continue;
            Mesh sm = meshFilters[i].sharedMesh;
            int vc = sm.vertexCount; int ic = sm.GetIndices(0).Length;
            Matrix4x4 M = partLst[i].transform.localToWorldMatrix;
            Vector3[] verts = sm.vertices; Vector3[] norms = sm.normals;
            if (norms == null || norms.Length == 0) { sm.RecalculateNormals(); norms = sm.normals; }
            Color[] cols = sm.colors;
            // Material color is used when the mesh has no matching per-vertex colors.
            if (cols == null || cols.Length != vc)
                cols = Enumerable.Repeat(partLst[i].GetComponent<Renderer>().material.color, vc).ToArray();
            int[] inds = sm.GetIndices(0);
            for (int j = 0; j < vc; j++)
            {
                Vector3 wp = M.MultiplyPoint3x4(verts[j]) - FirstPos; Vector3 wn = M.MultiplyVector(norms[j]);
                combinedVertices.Add(new VertexData { position = wp, normal = wn, color = cols[j] });
            }
            // Each part's indices are added right after those of the previous part, matching
            // iOffsetArr.
            combinedIndices.AddRange(inds);
        }

        VertexData[] vertexDataArr = combinedVertices.ToArray();
        int[] indexDataArr = combinedIndices.ToArray();

        // สร้าง input buffers
        ComputeBuffer vBufferIn = new ComputeBuffer(totalV, Marshal.SizeOf(typeof(VertexData)));
        // Buffer sizes come from the totals, so at least one vertex and one index are required.
        ComputeBuffer iBufferIn = new ComputeBuffer(totalI, sizeof(int));
        ComputeBuffer vOffsetBuf = new ComputeBuffer(partCount, sizeof(int));
        ComputeBuffer iOffsetBuf = new ComputeBuffer(partCount, sizeof(int));
        vBufferIn.SetData(vertexDataArr);
        iBufferIn.SetData(indexDataArr);
        vOffsetBuf.SetData(vOffsetArr);
        iOffsetBuf.SetData(iOffsetArr);

        ComputeBuffer vBufferOut = new ComputeBuffer(totalV, Marshal.SizeOf(typeof(VertexData)));
        ComputeBuffer iBufferOut = new ComputeBuffer(totalI, sizeof(int));

        // Dispatch GPU kernel verts & tris
        int kV = mergeShader.FindKernel("CSMergeVerts");
        int kT = mergeShader.FindKernel("CSMergeTris");
        // Names bound here must match the kernel declarations.
        mergeShader.SetBuffer(kV, "AllVertsBuffer", vBufferIn);
        mergeShader.SetBuffer(kV, "MergedVertsBuffer", vBufferOut);
        mergeShader.SetBuffer(kV, "VertOffsets", vOffsetBuf);
        mergeShader.SetBuffer(kT, "AllTrisBuffer", iBufferIn);
        mergeShader.SetBuffer(kT, "MergedTrisBuffer", iBufferOut);
        mergeShader.SetBuffer(kT, "TriOffsets", iOffsetBuf);

        for (int i = 0; i < partCount; i++)
        {
            // The per-part counts come from the counting pass, not from a fresh mesh query.
            int vc = numVArr[i], ic = numIArr[i];
            if (vc == 0 && ic == 0) continue;
            mergeShader.SetInt("objIndex", i);
            mergeShader.SetInt("objVertCount", vc);
            mergeShader.SetInt("objIndCount", ic);
            int vOff = vOffsetArr[i], iOff = iOffsetArr[i];
            mergeShader.SetInt("vertOffset", vOff);
            mergeShader.SetInt("triOffset", iOff);
            // Each dispatch covers ceil(count / 128) groups: 1000 vertices give 8.
            if (vc > 0) { int tv = Mathf.CeilToInt(vc / 128f); mergeShader.Dispatch(kV, tv, 1, 1); }
            if (ic > 0) { int ti = Mathf.CeilToInt(ic / 128f); mergeShader.Dispatch(kT, ti, 1, 1); }
        }

        // Read back + สร้าง Mesh
        VertexData[] outVerts = new VertexData[totalV];
        int[] outInds = new int[totalI];
        // GetData copies the GPU results into the CPU arrays sized by the totals.
        vBufferOut.GetData(outVerts);
        iBufferOut.GetData(outInds);

        // Release GPU buffers
        vBufferIn.Release(); iBufferIn.Release(); vOffsetBuf.Release(); iOffsetBuf.Release();
        vBufferOut.Release(); iBufferOut.Release();

        // สร้าง Mesh รวม
        Mesh combinedMesh = new Mesh();
        // 32-bit indexing allows more than 65535 merged vertices.
        combinedMesh.indexFormat = IndexFormat.UInt32;
        Vector3[] finalVerts = new Vector3[totalV];
        Vector3[] finalNorms = new Vector3[totalV];
        Color[] finalCols = new Color[totalV];
        for (int i = 0; i < totalV; i++)
        {
            finalVerts[i] = outVerts[i].position;
            finalNorms[i] = outVerts[i].normal;
            finalCols[i] = outVerts[i].color;
        }
        combinedMesh.SetVertices(finalVerts);
        combinedMesh.SetNormals(finalNorms);
        combinedMesh.SetColors(finalCols);
        combinedMesh.SetIndices(outInds, MeshTopology.Triangles, 0);
        // Bounds are recalculated after the indices are set, from the positions relative to
        // FirstPos.
        combinedMesh.RecalculateBounds();

        // สร้าง GameObject
        GameObject combinedObject = new GameObject(rebarName);
        // The world position is set first, then kept through SetParent with worldPositionStays
        // true.
        combinedObject.transform.position = FirstPos;
        combinedObject.transform.SetParent(parentsObj.transform, true);
        combinedObject.AddComponent<MeshRenderer>().material = this.rebarMat;
        combinedObject.AddComponent<MeshFilter>().sharedMesh = combinedMesh;
        // The collider is added after the MeshFilter holds the mesh.
        combinedObject.AddComponent<BoxCollider>();

        // ลบ part เดิม
        for (int i = 0; i < partLst.Count; i++)
        {
            // Filter meshes and parts are queued for destruction and removed at the end of the
            // frame.
            MeshFilter mf = partLst[i].GetComponent<MeshFilter>();
            if (mf != null && mf.mesh != null) Destroy(mf.mesh);
            Destroy(partLst[i]);
        }
        // Returns the single merged object that replaces all the parts in partLst.
        return combinedObject;
    }
    


}
