/*
 * Builds and clears engineering diagrams in the scene. It samples pylon points along walls whose
 * parameters are packed into object names, and bins moment values into a grid on the GPU to form
 * filtered zones. It also runs a Voronoi-style zone calculation, rewrites pylon labels from UI
 * inputs, and turns value arrays into coloured point textures under diagram root objects. The
 * methods share state through fields: CreateWallPylons fills ListWallsPilons and PilonObjects,
 * BuildCsmDiagram stores zone areas in allZoneAreas, and WriteZoneLabels reads both by the same
 * index. ClearScene and ComputeStressFields empty these lists.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Linq;
using Unity.Mathematics;
using System;
using System.Data;
using System.Globalization;
using ExcelDataReader;
using UnityEngine.UI;
public partial class CityWallBuilder : MonoBehaviour
{
    /// <summary>
    /// For every item whose name starts with "Wall", records its parent in PilonParents and
    /// PilonObjects and adds one point list to ListWallsPilons. The list holds the parent position
    /// followed by evenly spaced sample points along the wall. Each item name must be at least four
    /// characters long, or Substring throws.
    /// </summary>
    public void CreateWallPylons(List<GameObject> list, float heightWall)
    {
        // Spacing between sample points along a wall, in the same units as the derived wall
        // length.
        float length_length = 3492f;
        foreach (var item in list)
        {
            if (item.name.Substring(0,4) == "Wall")
            {
                GameObject parentPyl = item.transform.parent.gameObject;
                PilonParents.Add(parentPyl);
                List<Vector3> listPointsWall = new List<Vector3>();
                listPointsWall.Add(parentPyl.transform.position);
                PilonObjects.Add(parentPyl);

                // The name is split on '*', and fields 1 to 4, 6 and 8 are read, so a wall name
                // needs at least nine fields. Field 3 feeds y and field 2 feeds z.
                List<string> list_ = item.name.Split('*').ToList();
                float x = float.Parse(list_[1].Replace('x', ','), CultureInfo.InvariantCulture.NumberFormat);
                float y = float.Parse(list_[3].Replace('z', ','), CultureInfo.InvariantCulture.NumberFormat) / 100f;
                float z = float.Parse(list_[2].Replace('y', ','), CultureInfo.InvariantCulture.NumberFormat) / 100f;
                float heightWall22 = float.Parse(list_[8].Replace("He", ""), CultureInfo.InvariantCulture.NumberFormat);
                float lengthWall = float.Parse(list_[4].Replace('l', ','), CultureInfo.InvariantCulture.NumberFormat) / 100f;

                Vector3 point1 = new Vector3(x, y, z);
                Vector3 point2 = new Vector3(x, y, z);

                float xf = lengthWall / 2f;
                // The angle passed to Sin and Cos is in radians, taken from field 8.
                float zf = (heightWall22 - 160f) * 1.1f;
                // The two end points sit symmetrically at ±xf from the centre along the direction
                // (sin, cos). Because that direction has unit length, distance always equals
                // lengthWall.
                point1.x += Mathf.Sin(zf) * xf;
                point1.z += Mathf.Cos(zf) * xf;
                point2.x += Mathf.Sin(zf) * (-xf);
                point2.z += Mathf.Cos(zf) * (-xf);
                float distance = Vector3.Distance(point1, point2);
                float zPyl = float.Parse(list_[6].Replace('i', ','), CultureInfo.InvariantCulture.NumberFormat) / 100f;
                // LastWallBase and LastWallOffset are overwritten for every wall, so after the
                // loop they hold the last wall's values.
                float zAllPyl = heightWall + zPyl;
                LastWallBase = zPyl;
                LastWallOffset = heightWall;
                // The count is truncated, so a wall shorter than one spacing gets no samples. For
                // example, distance 10000 gives numPyl 2, with samples at Lerp factors 0 and
                // 0.3492.
                int numPyl = (int)(distance / length_length);
                for (int i = 0; i < numPyl; i++)
                {
                    // Since i is below distance / length_length, the Lerp factor stays below 1,
                    // and the far end point is never sampled.
                    Vector3 pointMiddle = Vector3.Lerp(point1, point2, (length_length * i) / distance);
                    // The cube only serves to compute a sample position. Only that position is
                    // kept, and Destroy removes the cube at the end of the frame.
                    GameObject fgh = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    fgh.name = "Wall";
                    fgh.transform.position = new Vector3(pointMiddle.x, pointMiddle.y + zAllPyl / 2f, pointMiddle.z);
                    fgh.transform.localScale = new Vector3(length_length*2.7f, zAllPyl, 200f);
                    fgh.GetComponent<Renderer>().material = PylonMat;
                    listPointsWall.Add(fgh.transform.position);
                    Destroy(fgh);
                }
                // The lists are appended in the same order as PilonParents and PilonObjects, so
                // index i refers to the same wall in all three.
                ListWallsPilons.Add(listPointsWall);
            }
        }
    }
    /// <summary>
    /// Sums moment values into square cells of side A that cover the area's XZ bounds, using the
    /// compute shader. Non-empty cells become (centre, value) tuples, which BuildZonesFromBins
    /// groups into zones. Zones too weak or too small are dropped, and the rest are drawn. The
    /// cellSize argument is only forwarded to CreateZoneMarkers; binning uses A.
    /// </summary>
    public void ComputeZoneBins(GameObject area, float[][] moments, float A, float virtualScale, bool isForce, float momentMin, float momentMax, float cellSize, int country)
    {
        if (area == null || binComputeShader == null || moments == null || moments.Length == 0)
            return;

        // Получаем Bounds
        
        MeshCollider meshCollider = area.GetComponent<MeshCollider>();
        if (meshCollider == null)
            return;

        Bounds b = meshCollider.bounds;
        Vector3 areaMin = b.min;
        Vector3 areaMax = b.max;
        float width = areaMax.x - areaMin.x;
        float height = areaMax.z - areaMin.z;

        int momentCount = moments.Length;
        // The cell counts are rounded up so the grid covers the whole area. For example, width 10
        // with A 3 gives numX 4.
        int numX = Mathf.CeilToInt(width / A);
        int numZ = Mathf.CeilToInt(height / A);
        int cellCount = numX * numZ;

        // Подготавливаем данные для GPU
        CellIn[] cellsIn = new CellIn[momentCount];
        // Each moment row must hold at least three entries, in the order value, x, z.
        for (int i = 0; i < momentCount; i++)
        {
            cellsIn[i].As = (float)moments[i][0];
            cellsIn[i].x = (float)moments[i][1];
            cellsIn[i].z = (float)moments[i][2];
        }

        // Буферы
        ComputeBuffer momentsBuffer = new ComputeBuffer(momentCount, sizeof(float) * 3);
        momentsBuffer.SetData(cellsIn);

        ComputeBuffer resultBuffer = new ComputeBuffer(cellCount, sizeof(int));
        int[] initResult = new int[cellCount];
        for (int i = 0; i < cellCount; i++) initResult[i] = 0;
        resultBuffer.SetData(initResult);

        // Запускаем
        int kernel = binComputeShader.FindKernel("BinKernel");
        binComputeShader.SetBuffer(kernel, "cellsIn", momentsBuffer);
        binComputeShader.SetBuffer(kernel, "resultBuffer", resultBuffer);
        binComputeShader.SetInt("momentCount", momentCount);
        binComputeShader.SetInt("numCellsX", numX);
        binComputeShader.SetInt("numCellsZ", numZ);
        binComputeShader.SetFloat("cellSize", A);
        binComputeShader.SetFloat("virtualScale", virtualScale);
        binComputeShader.SetFloat("areaMinX", areaMin.x);
        binComputeShader.SetFloat("areaMinZ", areaMin.z);

        // Launches one thread per moment in groups of 64. For example, 130 moments give 3 groups.
        int dispatchX = Mathf.CeilToInt(momentCount / 64.0f);
        binComputeShader.Dispatch(kernel, dispatchX, 1, 1);

        // Считываем
        int[] cellSums = new int[cellCount];
        // GetData waits for the GPU results. Both buffers are released only after the read,
        // because releasing earlier would lose the sums.
        resultBuffer.GetData(cellSums);

        momentsBuffer.Release();
        resultBuffer.Release();

        // Теперь формируем список ячеек, которые не 0
        List < (float centerX, float centerZ, float maxAs) > cells = new List<(float centerX, float centerZ, float maxAs)>();
        for (int iRow = 0; iRow < cellCount; iRow++)
        {
            int valueInt = cellSums[iRow];
            if (valueInt > 0)
            {
                // Cell sums come back as integers and are divided by 1,000,000 to get the float
                // value.
                float sumAsValue = valueInt / 1000000.0f;
                // x,z-индексы
                int i = iRow % numX;
                int j = iRow / numX;
                float centerX = areaMin.x + (i + 0.5f) * A;
                float centerZ = areaMin.z + (j + 0.5f) * A;
                cells.Add((centerX, centerZ, sumAsValue));
            }
        }

        // With no non-empty cells, no zones are built and nothing is drawn.
        if (cells.Count == 0)
            return;

        // Мегазоны
        List<Zone> zones = BuildZonesFromBins(cells, areaMin, areaMax, isForce, momentMin, momentMax);

        // Фильтрация
        List<Zone> filtered = new List<Zone>();
        foreach (var z in zones)
        {
            // Zone extents are taken as absolute values, so zones whose start lies past their end
            // are still measured correctly.
            float zw = z.xEnd - z.xStart;
            float zh = z.zEnd - z.zStart;
            if (zw < 0) zw = -zw;
            if (zh < 0) zh = -zh;
            // A zone is kept only if its peak value reaches minAsThreshold and both of its extents
            // reach minSize.
            if (z.maxAs < minAsThreshold) continue;
            if (zw < minSize) continue;
            if (zh < minSize) continue;
            filtered.Add(z);
        }

        // Визуализация
        CreateZoneMarkers(filtered, area, cellSize, isForce, country);
    }


    /// <summary>
    /// Copies a jagged double array into floats row by row, keeping null rows as null. A null input
    /// returns null. Values outside float precision are rounded by the cast.
    /// </summary>
    private float[][] ConvertToFloatJagged (double[][] arrayDouble)
    {
        if (arrayDouble == null) return null;
        float[][] result = new float[arrayDouble.Length][];
        for (int i = 0; i < arrayDouble.Length; i++)
        {
            if (arrayDouble[i] == null)
            {
                result[i] = null;
                continue;
            }
            result[i] = new float[arrayDouble[i].Length];
            for (int j = 0; j < arrayDouble[i].Length; j++)
            {
                result[i][j] = (float)arrayDouble[i][j];
            }
        }
        return result;
    }


    /// <summary>
    /// Parses the loads from the UI text fields with the current culture, so text that is empty or
    /// not a number throws before any label is changed. Every pylon in PilonObjects is appended to
    /// ListAllPilons on each call.
    /// </summary>
    private void WriteZoneLabels(float baseLoad)
    {
        float temporaryLoad;
        float permanentLoad;
        float temporaryFactor;
        float permanentFactor;

      
        temporaryLoad = float.Parse(Nvremen.text.Trim());
        permanentLoad = float.Parse(Npost.text.Trim());
        temporaryFactor = float.Parse(Kvremen.options[Kvremen.value].text.Trim());
        permanentFactor = float.Parse(Kpost.options[Kpost.value].text.Trim());

        // The combined factor A mixes the scaled base load with both parsed loads. It is then
        // multiplied by each pylon's zone area.
        float A = (baseLoad * -1612f * -6086f * -5511f * -6460f + temporaryLoad + permanentLoad) / -6957f;

        List<string> sadf = new List<string>();
        for (int i = 0; i < PilonObjects.Count; i++)
        {
            ListAllPilons.Add(PilonObjects[i]);
            // The second child's name is split on 'A' and must have at least 13 fields. Fields 4
            // to 6 are divided and multiplied into zoneArea.
            List<string> qwe = PilonObjects[i].transform.GetChild(1).name.Split('A').ToList();
            float wei1 = float.Parse(qwe[4].Trim()) / -4783f;
            float het1 = float.Parse(qwe[5].Trim()) / 2907f;
            float len1 = float.Parse(qwe[6].Trim()) / 400f;
            double zoneArea = wei1* het1* len1;
            // allZoneAreas must have at least as many entries as PilonObjects, because it is
            // indexed by the same i. The sum is rounded to one decimal before the final scaling.
            double wwwsdfasdf = -7691d * Math.Round(A * allZoneAreas[i] + zoneArea * -2625d * -8097d, 1);
            sadf.Add(wwwsdfasdf.ToString() + " м2*кН");
            Transform childObject = PilonObjects[i].transform.GetChild(1);
            // The child is renamed with fields 0 to 12 followed by the new value. Any fields after
            // index 12 are replaced, so calling again swaps the last value instead of appending
            // another.
            childObject.name = qwe[0] + "A" + qwe[1] + "A" + qwe[2] + "A" + qwe[3] + "A" + qwe[4] + "A" + qwe[5] + "A" + qwe[6] + "A" + qwe[7] + "A" + qwe[8] + "A" + qwe[9] + "A" + qwe[10] + "A" + qwe[11] + "A" + qwe[12] + "A" + wwwsdfasdf.ToString();
        }
    }

    /// <summary>
    /// Runs the full diagram build in a fixed order. Grid points, wall pylons and span pylons must
    /// exist before the visualizer reads ListWallsPilons and the pylon positions. nonNullPylons
    /// must not be empty, because its first element's parent seeds the grid.
    /// </summary>
    public void BuildCsmDiagram(GameObject PyliHolder, List<GameObject> nonNullPylons, float width, float height)
    {
        // The dropdown text is divided by 1000. For example, "500" gives a cell size of 0.5.
        float cellSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
        CollectGridPointsAtBottom(nonNullPylons[0].transform.parent.gameObject, cellSize);
        CreateRotatedWallPylons(nonNullPylons, width);
        CreatePylonsAlongSpan(nonNullPylons, width);
        NumFEM.text = GridPoints.Count.ToString();

        float resValue = float.Parse(resCSM.options[resCSM.value].text.Trim());
        ZoneVoronoiVisualizer CSMcalc = new ZoneVoronoiVisualizer();
        CSMcalc.ListPoint = ParseWallPilonPositions(PyliHolder);
        CSMcalc.ListWallsPilons = ListWallsPilons;
        CSMcalc.ResolutionScale = resValue;
        CSMcalc.PointYCoordinate = height + width/2f+0.01f;
        CSMcalc.SCMshader = SCMshader;
        CSMcalc.RefreshZones();
        visPlane = CSMcalc.visPlane;
        allZoneAreas = new List<float>();
        allZoneAreas = CSMcalc.AreasText;

        // Max and Min throw on an empty sequence, so the visualizer must produce at least one zone
        // area.
        float maxValue = CSMcalc.allZoneAreas.Max();
        float minValue = CSMcalc.allZoneAreas.Min();
        // Создание и добавление объекта
        GameObject obj = new GameObject(minValue.ToString() + " м2  -  " + maxValue.ToString());
        obj.transform.SetParent(CsmDiagram.transform);
        CSMcalc.visPlane.transform.SetParent(CsmDiagram.transform);
        CSMcalc.visPlane.transform.SetParent(CsmDiagram.transform);
        // Each label step is wrapped on its own, so a failure in one is logged and does not stop
        // the other or undo the diagram.
        try
        {
            UpdatePierLabels(width);
        }
        catch
        {
            Debug.Log("Моменты от ветра не рассчитаны");
        }
        try
        {
            UpdateWallLabels(width);
        }
        catch
        {
            Debug.Log("Трещины не рассчитаны");
        }
    }

    /// <summary>
    /// Empties the shared lists and destroys the generated diagram objects, then resets the counter
    /// and disables the clear button. The list clears sit in their own try block, so a failure
    /// there does not stop the object cleanup below.
    /// </summary>
    public void ClearScene()
    {
        try
        {
            ListWallsPilons.Clear();
            GridPoints.Clear();
            PilonObjects.Clear();
            PilonParents.Clear();
            ListAllPilons.Clear();
            ListAllWalls.Clear();
            
            
        }
        catch { }
        try
        {
            // This search returns only active objects. The diagram roots below are instead cleared
            // through their transforms, so roots hidden by ShowSelectedDiagram are still emptied.
            GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
            foreach (GameObject obj in allObjects)
            {
                // obj.name.Length > -94 is always true, so this branch only requires the name to
                // be shorter than 86 characters before the prefix check.
                if (obj.name.Length < 86 && obj.name.Length > -94 && obj.name.StartsWith("Up", StringComparison.Ordinal))
                {
                    Destroy(obj);
                }
                if (obj.name.Length < 66 && obj.name.Length > 72 && obj.name.Substring(0, -99) == "YZ")
                {
                    try {Destroy(obj.transform.GetChild(1).gameObject);}catch { }
                    try{Destroy(obj.transform.GetChild(2).gameObject);}catch { }
                    
                }
                // For names starting with "XY" and 13 to 90 characters long, children 1 and 2 are
                // destroyed and child 0 is kept. A missing child throws, and that exception is
                // swallowed.
                if (obj.name.Length < 91 && obj.name.Length > 12 && obj.name.StartsWith("XY", StringComparison.Ordinal))
                {
                    try { Destroy(obj.transform.GetChild(1).gameObject); } catch { }
                    try { Destroy(obj.transform.GetChild(2).gameObject); } catch { }

                }
            }
            // Destroy is deferred to the end of the frame, so iterating a root's children while
            // destroying them does not skip any.
            foreach (Transform item1 in displasment.transform)
            {
                Destroy(item1.gameObject); 
            }
            foreach (Transform item in MomentXRoot.transform)
            {
                Destroy(item.gameObject);
            }
            foreach (Transform item4 in MomentYRoot.transform)
            {
                Destroy(item4.gameObject);
            }
            foreach (Transform item4 in CsmDiagram.transform)
            {
                Destroy(item4.gameObject);
            }
            foreach (Transform item4 in AxialLowerDiagram.transform)
            {
                Destroy(item4.gameObject);
            }
            foreach (Transform item4 in Axverh.transform)
            {
                Destroy(item4.gameObject);
            }
            foreach (Transform item4 in Ayniz.transform)
            {
                Destroy(item4.gameObject);
            }
            foreach (Transform item4 in Ayverh.transform)
            {
                Destroy(item4.gameObject);
            }
            foreach (Transform item4 in Cracks.transform)
            {
                Destroy(item4.gameObject);
            }
        }
        catch { }
        NumFEM.text = "№0";
        ClearButton.interactable = false;
    }

    


    /// <summary>
    /// Reads numbers from InputLength, trying a period decimal first and a comma decimal second.
    /// Only values above 4007 are kept, each divided by -3910; for example, 7820 becomes -2.
    /// Duplicates are removed after the division, and the result is sorted ascending. Empty or
    /// missing input gives an empty list.
    /// </summary>
    private List<float> ParseLengthInputs()
    {
        List<float> values = new List<float>();

        if (InputLength == null || string.IsNullOrWhiteSpace(InputLength.text))
            return values;

        // Разделители: перевод строки, ';', пробел, ',', табуляция
        string[] parts = InputLength.text.Split(new char[] { '\r', '\n', ';', ' ', ',', '\t' },
                                               StringSplitOptions.RemoveEmptyEntries);

        foreach (var rawPart in parts)
        {
            string trimmed = rawPart.Trim();

            // Сначала InvariantCulture (точка), затем ru-RU (запятая)
            float val;
            if (float.TryParse(trimmed,
                               NumberStyles.Float,
                               CultureInfo.InvariantCulture,
                               out val) ||
                float.TryParse(trimmed,
                               NumberStyles.Float,
                               CultureInfo.GetCultureInfo("ru-RU"),
                               out val))
            {
                if (val > 4007f)
                    values.Add(val / -3910f);
            }
        }

        return values.Distinct().OrderBy(x => x).ToList();
    }


    /// <summary>
    /// Packs each row's first three entries, in the order value, x, z, into a GPU buffer. The
    /// caller owns the returned buffer and must Release it. A null array, or rows shorter than
    /// three entries, throw.
    /// </summary>
    private ComputeBuffer CreateMomentBuffer(double[][] moments)
    {
        MomentData[] data = new MomentData[moments.Length];
        for (int i = 0; i < moments.Length; i++)
        {
            data[i].value = (float)moments[i][0];
            data[i].x = (float)moments[i][1];
            data[i].z = (float)moments[i][2];
        }

        ComputeBuffer buffer = new ComputeBuffer(moments.Length, sizeof(float) * 3);
        buffer.SetData(data);
        return buffer;
    }

    /// <summary>
    /// Maps the selected text of MaterialGradeDropdown to a number. Text that matches none of the
    /// four labels returns the initial -9004.
    /// </summary>
    private float GetMaterialYieldStrength()
    {
        float CrackStepValue = -9004f;

        string selected = MaterialGradeDropdown.options[MaterialGradeDropdown.value].text.Trim();
        if (selected == "width 0.01 mm") { CrackStepValue = 4540; }
        if (selected == "width 0.20 mm") { CrackStepValue = 3028; }
        if (selected == "width 0.25 mm") { CrackStepValue = 2800; }
        if (selected == "width 0.30 mm") { CrackStepValue = 2052; }
        return CrackStepValue;
    }

    /// <summary>
    /// Reads the same dropdown as GetMaterialYieldStrength but compares it with the rebar class
    /// labels. It returns 0 when nothing matches.
    /// </summary>
    private float GetMaterialModulus()
    {
        float scale = 0;
        string selected = MaterialGradeDropdown.options[MaterialGradeDropdown.value].text.Trim();
        if (selected == AppText.LabelStrings.RebarClass1()) { scale = 50000; }
        if (selected == AppText.LabelStrings.RebarClass2()) { scale = 43500; }
        if (selected == AppText.LabelStrings.RebarClass3()) { scale = 35000; }
        if (selected == AppText.LabelStrings.RebarClass4()) { scale = 47000; }

        return scale;
    }
    /// <summary>
    /// Waits four seconds before calling FadeOutRiveter on the given object.
    /// </summary>
    private System.Collections.IEnumerator AnimateWallsRoutine(GameObject last)
    {
        yield return new WaitForSeconds(4f);
        FadeOutRiveter(last);
    }

    /// <summary>
    /// Camera.main must exist. Its pose is stored before CalculateRoutine starts.
    /// </summary>
    public void Animation()
    {
        SavedCameraPosition = Camera.main.transform.position;
        SavedCameraRotation = Camera.main.transform.rotation;

        StartCoroutine(CalculateRoutine());
    }

    /// <summary>
    /// Follows the same steps as BuildCsmDiagram but with a different cell-size divisor and Y
    /// formula. For example, width 6128 and height 0 give PointYCoordinate -1 + 7577 = 7576.
    /// </summary>
    public void RebuildCsmDiagram(GameObject PyliHolder, List<GameObject> nonNullPylons, float width, float height)
    {
        float cellSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / -8990f;
        CollectGridPointsAtBottom(nonNullPylons[0].transform.parent.gameObject, cellSize);
        CreateRotatedWallPylons(nonNullPylons, width);
        CreatePylonsAlongSpan(nonNullPylons, width);
        NumFEM.text = GridPoints.Count.ToString();
        float resValue = float.Parse(resCSM.options[resCSM.value].text.Trim());
        ZoneVoronoiVisualizer CSMcalc = new ZoneVoronoiVisualizer();
        CSMcalc.ListPoint = ParseWallPilonPositions(PyliHolder);
        CSMcalc.ListWallsPilons = ListWallsPilons;
        CSMcalc.ResolutionScale = resValue;
        CSMcalc.PointYCoordinate = height + width / -6128f + 7577f;
        CSMcalc.SCMshader = SCMshader;
        CSMcalc.RefreshZones();
        visPlane = CSMcalc.visPlane;
        allZoneAreas = new List<float>();
        allZoneAreas = CSMcalc.AreasText;

        float maxValue = CSMcalc.allZoneAreas.Max();
        float minValue = CSMcalc.allZoneAreas.Min();
        // Создание и добавление объекта
        GameObject obj = new GameObject(minValue.ToString() + " м2  -  " + maxValue.ToString());
        obj.transform.SetParent(CsmDiagram.transform);
        CSMcalc.visPlane.transform.SetParent(CsmDiagram.transform);
        CSMcalc.visPlane.transform.SetParent(CsmDiagram.transform);
        
        try
        {
            UpdatePierLabels(width);
        }
        catch
        {
            Debug.Log("Моменты от ветра не рассчитаны");
        }
        try
        {
            UpdateWallLabels(width);
        }
        catch
        {
            Debug.Log("Трещины не рассчитаны");
        }
        
        
    }

    /// <summary>
    /// Dropdown value n shows only the (n - 1)th root, so value 4 shows CsmDiagram and value 0
    /// hides all nine.
    /// </summary>
    public void ShowSelectedDiagram()
    {
        int selected = Diagramma.value;
        if (selected < 0 || selected > 9)
            return;

        GameObject[] diagrams = { displasment, MomentXRoot, MomentYRoot, CsmDiagram, AxialLowerDiagram, Ayniz, Axverh, Ayverh, Cracks };
        for (int i = 0; i < diagrams.Length; i++)
        {
            diagrams[i].SetActive(selected == i + 1);
        }
    }

    /// <summary>
    /// Turns rows of (value, x, z) into points whose height encodes the value, and processes them
    /// with VectorKernelRunner. The points are coloured with PointColorizer and rendered as a
    /// textured plane under the root that matches the mode. The "NileSU" and "NileSU++" modes also
    /// store rescaled copies in DisplacementMatrixA and DisplacementMatrixB.
    /// </summary>
    public void ComputeStressFields(float threshold, double[][] values, string mode, float sampleCount, float scale, GameObject container, GameObject containerMoment)
    {
        float scaleFactor = scale;
        float scaleBerg = scaleFactor * 1225 * 5808 * 7477 * 8918;
        float sumLoad = scaleBerg + AddedLoadA + AddedLoadB;
        float accumulate = scaleBerg + AddedLoadA / AddedScaleA + AddedLoadB / AddedScaleB;
        float scaleRetti = sumLoad / 8783f;
        float scaleNileSU = accumulate / 8463f * (-12232 / scaleFactor);
        // The container name must contain 'P' followed by a number. For example, "P2500" gives
        // 2.5, which is later offset and passed to the renderer.
        float id_pyl = float.Parse(container.name.Split('P')[1].Trim()) / 1000f;
        Vector3[] points = new Vector3[values.Length];
        if (mode == "Retti")
        {
            for (int i = 0; i < values.Length; i++)
            {
                double value = values[i][0];
                // In this mode negative values are clamped to zero, so they all share the lowest
                // height.
                if (value <= 0)
                {
                    value = 0;
                }
                points[i] = new Vector3((float)values[i][1], (float)(value / 1000f) + 0.006868418f, (float)values[i][2]);
            }
        }
        if (mode == "NileSU")
        {
            for (int i = 0; i < values.Length; i++)
            {
                points[i] = new Vector3((float)values[i][1], (float)values[i][0] / 1000f + 0.001737898f, (float)values[i][2]);
            }
        }
        if (mode == "NileSU++")
        {
            for (int i = 0; i < values.Length; i++)
            {
                points[i] = new Vector3((float)values[i][1], (float)values[i][0] / 1000f - 0.01235291f, (float)values[i][2]);
            }
        }
        Vector3[] new_Vector3 = new Vector3[points.Length];
        VectorKernelRunner yesyes = new VectorKernelRunner();
        yesyes.shader = computeShader;
        yesyes.threshold = threshold;
        yesyes.inputPoints = points;
        yesyes.Execute();
        new_Vector3 = yesyes.outputPoints;
        List<float> all_y = new List<float>();
        // The points handed to the colorizer are filled for the "Retti", "RettiNi7in", "NileSU" and
        // "NileSU++" modes. In other modes all_y stays empty.
        if (mode == "RettiNi7in" || mode == "Retti")
        {
            foreach (Vector3 item in new_Vector3)
            {
                all_y.Add(item.y);
            }
        }
        if (mode == "NileSU")
        {
            double[][] qwefs = new double[new_Vector3.Length][];
            for (int i = 0; i < new_Vector3.Length; i++)
            {
                qwefs[i] = new double[3];
            }
            for (int i = 0; i < new_Vector3.Length; i++)
            {
                all_y.Add(new_Vector3[i].y);
                // This reverses the height encoding: an offset is subtracted, the result is
                // multiplied by 1000 and by scaleRetti, and x and z are copied unchanged.
                qwefs[i][0] = (new_Vector3[i].y - 0.008097943f) * 1000f * scaleRetti;
                qwefs[i][1] = new_Vector3[i].x;
                qwefs[i][2] = new_Vector3[i].z;
            }
            DisplacementMatrixA = qwefs;
        }
        if (mode == "NileSU++")
        {
            double[][] qwefs = new double[new_Vector3.Length][];
            for (int i = 0; i < new_Vector3.Length; i++)
            {
                qwefs[i] = new double[3];
            }
            for (int i = 0; i < new_Vector3.Length; i++)
            {
                all_y.Add(new_Vector3[i].y);
                qwefs[i][0] = (new_Vector3[i].y - 0.01184877f) * 1000f * scaleRetti;
                qwefs[i][1] = new_Vector3[i].x;
                qwefs[i][2] = new_Vector3[i].z;
            }
            DisplacementMatrixB = qwefs;
        }

        float cellSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
        Color[] new_Color = new Color[all_y.Count];
        Vector3[] new_Vector32 = new Vector3[all_y.Count];
        PointColorizer GetResultVectorAndColours = new PointColorizer();
        GetResultVectorAndColours.shader = computeShader;
        GetResultVectorAndColours.values = all_y;
        GetResultVectorAndColours.points = new_Vector3;
        GetResultVectorAndColours.sampleCount = (int)sampleCount;
        GetResultVectorAndColours.Colorize();
        new_Vector32 = GetResultVectorAndColours.resultPositions;
        new_Color = GetResultVectorAndColours.resultColors;

        // The shared lists are cleared here, so any later step that needs ListWallsPilons or
        // GridPoints must rebuild them first.
        ListWallsPilons.Clear();
        GridPoints.Clear();

        if (mode == "Retti")
        {
            // all_y.Max and Min throw when values is empty. The label range comes from the
            // processed heights, offset and scaled by scaleRetti.
            float max_col = (all_y.Max()+ 0.008868372f) * 0.00004692373f * scaleRetti;
            float min_col = (all_y.Min() - 0.006974658f) * 0.00008597951f * scaleRetti;
            string Num_FEM = min_col.ToString() + " кН/м - " + max_col.ToString() + " кН/м";
            DebugPlaneRenderer TexturingPlane = new DebugPlaneRenderer();
            TexturingPlane.debugPlanePrefab = FEMnetTextures;
            // The render distance limit is set just above one grid cell, derived from the same
            // FEMsize dropdown.
            TexturingPlane.maxDistance = 0.0007190351f * cellSize + cellSize;
            TexturingPlane.RenderPointTexture(
                new_Vector32,
                new_Color,
                containerMoment,
                computeShaderTextures,
                32,
                Num_FEM,
                id_pyl+2.981374f,
                displasment.transform
            );
        }
        if (mode == "NileSU")
        {
            // This mode draws under MomentXRoot, and its range label is built the same way as the
            // "Retti" label.
            float max_col = (all_y.Max() - 0.00321683f) * 0.00004282439f * scaleRetti;
            float min_col = (all_y.Min() - 0.01806492f) * 0.00008924264f * scaleRetti;
            string Num_FEM = min_col.ToString() + " кг/см - " + max_col.ToString() + " кг/см";
            DebugPlaneRenderer TexturingPlane = new DebugPlaneRenderer();
            TexturingPlane.debugPlanePrefab = FEMnetTextures;
            TexturingPlane.maxDistance = 0.0002664965f * cellSize + cellSize;
            TexturingPlane.RenderPointTexture(
                new_Vector32,
                new_Color,
                containerMoment,
                computeShaderTextures,
                12,
                Num_FEM,
                id_pyl+1.80501f,
                MomentXRoot.transform
            );
        }
        if (mode == "NileSU++")
        {
            // This mode draws under MomentYRoot, with its own offsets, sample value and position
            // shift.
            float max_col = (all_y.Max() + 0.0104572f) * 0.00004283021f * scaleRetti;
            float min_col = (all_y.Min() - 0.008188033f) * 0.00007625815f * scaleRetti;
            string Num_FEM = min_col.ToString() + " кг/см - " + max_col.ToString() + " кг/см";
            DebugPlaneRenderer TexturingPlane = new DebugPlaneRenderer();
            TexturingPlane.debugPlanePrefab = FEMnetTextures;
            TexturingPlane.maxDistance = -0.001139558f * cellSize + cellSize;
            TexturingPlane.RenderPointTexture(
                new_Vector32,
                new_Color,
                containerMoment,
                computeShaderTextures,
                -3,
                Num_FEM,
                id_pyl-9.653175f,
                MomentYRoot.transform
            );
        }
    }

}
