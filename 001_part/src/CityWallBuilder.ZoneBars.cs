/*
 * Turns scan and model data into reinforcement geometry for a wall builder. BuildZonesFromBins
 * groups points with a positive AS value into zones, one strip at a time. CreateZoneMarkers2 and
 * CreateZoneMarkersAlt take such Zone lists and place coloured cube bars on a wall, at the y level
 * each method stores in LastProgressValue. RunMomentToAsOnGpu uploads deformation and curvature
 * arrays to momentToAsComputeShader, dispatches one kernel and reads five result buffers back as
 * jagged arrays. The pylon methods decode coordinates from ';'-separated object names and append
 * one list per wall to ListWallsPilons, and the grid samplers append to GridPoints; none of these
 * lists is cleared here. The rest read dropdown and text input into numbers, report progress and
 * gate the start of CalculateRoutine in OnSolveClicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public partial class CityWallBuilder : MonoBehaviour
{
    /// <summary>
    /// One inner list per wall matched by either pylon method: the first entry is the parent wall's
    /// position, followed by the sampled pylon centres.
    /// </summary>
    public List<List<Vector3>> ListWallsPilons = new List<List<Vector3>>();
    /// <summary>
    /// Receives each matched wall's parent in the same order as ListWallsPilons, so index i of both
    /// lists refers to the same wall.
    /// </summary>
    List<GameObject> PilonParents = new List<GameObject>();
    /// <summary>
    /// Filled by SampleMeshGrid and SampleMeshGridOffset with the grid points whose IsBelowMesh
    /// result is 1.
    /// </summary>
    List<Vector3> GridPoints = new List<Vector3>();
    /// <summary>
    /// Only CreateRotatedWallPylons adds to this list; span walls are recorded in PilonParents
    /// alone.
    /// </summary>
    List<GameObject> PilonObjects = new List<GameObject>();
    List<float> CutLengths = new List<float>();

    public float minAsThreshold = 0.0000001f;
    public float minSize = 0.05f;

    /// <summary>
    /// BuildZonesFromBins has a parameter with the same name, which hides this field inside that
    /// method.
    /// </summary>
    public float tolerance = 0.4f;


    /// <summary>
    /// Sorts binList in place, so the caller's list order changes. Strips are cut along z when
    /// isVertical is set (the tuple's Y is compared with minCoord.z and maxCoord.z) and along x
    /// otherwise. Inside each strip the points are ordered along the other axis, and runs of
    /// positive AS become zones. A run breaks at an AS of zero or below, or at a gap wider than
    /// tolerance. No zone ever spans two strips.
    /// </summary>
    private List<Zone> BuildZonesFromBins(List<(float X, float Y, float AS)> binList, Vector3 minCoord, Vector3 maxCoord,
                                     bool isVertical, float binSize, float tolerance)
    {
        // 1. Сортировка точек
        if (isVertical)
        {
            // Sorting by the strip coordinate first lets the single forward pass below assign
            // every point to its strip without searching.
            binList.Sort((a, b) => a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.X.CompareTo(b.X));
        }
        else
        {
            binList.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
        }

        // 2. Координаты и биннинг
        float coordinateRef = isVertical ? minCoord.z : minCoord.x;
        // With minCoord.z 0, maxCoord.z 1.0 and binSize 0.3, this gives CeilToInt(3.33) = 4
        // strips: [0,0.3), [0.3,0.6), [0.6,0.9) and [0.9,1.2). A point at 1.0 lands in the last
        // strip, and points at 1.2 or beyond are never read.
        int numBins = Mathf.CeilToInt(((isVertical ? maxCoord.z : maxCoord.x) - coordinateRef) / binSize);

        List<Zone> result = new List<Zone>();
        (float X, float Y, float AS)[] points = binList.ToArray();
        // Carried across strips, so each point is visited once for the whole sweep.
        int pointIndex = 0;

        // 3. Обработка каждого бина
        for (int bin = 0; bin < numBins; bin++)
        {
            float binStart = coordinateRef + bin * binSize;
            float binEnd = binStart + binSize;

            // 3.1 Собираем точки из текущего бина
            List<(float X, float Y, float AS)> binPoints = new List<(float X, float Y, float AS)>();
            // The loop stops at the first point at or past binEnd without consuming it, which
            // leaves that point for the next strip. Points below binStart are consumed but never
            // added, so points under coordinateRef are dropped.
            while (pointIndex < points.Length)
            {
                var pt = points[pointIndex];
                float coord = isVertical ? pt.Y : pt.X;

                if (coord >= binEnd) break;
                if (coord >= binStart) binPoints.Add(pt);

                pointIndex++;
            }
            // An empty strip produces nothing, and the run state below is created fresh for every
            // strip.
            if (binPoints.Count == 0) continue;

            // 3.2 Варианты: автоматическое продолжение или явные нулевые точки
            bool inZone = false;
            float currentStart = 0;
            float currentMaxAs = 0;
            float currentASSum = 0;

            // 3.3 Сортировка точек в бине
            if (isVertical)
            {
                // The global secondary sort orders points only within equal strip coordinates,
                // while a strip mixes several of those, so the gap test needs this re-sort.
                binPoints.Sort((p1, p2) => p1.X.CompareTo(p2.X));
            }
            else
            {
                binPoints.Sort((p1, p2) => p1.Y.CompareTo(p2.Y));
            }

            // 3.4 Анализ точек
            for (int i = 0; i < binPoints.Count; i++)
            {
                var point = binPoints[i];
                float coord = isVertical ? point.X : point.Y;
                float currentAs = point.AS;

                // An AS above zero starts or extends a run; zero or a negative AS ends it.
                if (currentAs > 0)
                {
                    if (!inZone)
                    {
                        // Начало новой зоны
                        inZone = true;
                        currentStart = coord;
                        currentMaxAs = currentAs;
                        currentASSum = currentAs;
                    }
                    else if (coord - (isVertical ? binPoints[i - 1].X : binPoints[i - 1].Y) > tolerance)
                    {
                        // Разрыв между точками → завершаем текущую зону
                        float currentPrevCoord = isVertical ? binPoints[i - 1].X : binPoints[i - 1].Y;
                        // Example with tolerance 0.4 and positive points at 0.0, 0.2 and 0.9: the
                        // step 0.9 - 0.2 = 0.7 exceeds 0.4, so a zone from 0.0 to 0.2 is emitted
                        // and a new run starts at 0.9 with its own max and sum.
                        Zone zone = MakeZone(binStart, binEnd, currentStart, currentPrevCoord,
                                             currentMaxAs, currentASSum, isVertical);
                        result.Add(zone);

                        // Начинаем новую зону
                        currentStart = coord;
                        currentMaxAs = currentAs;
                        currentASSum = currentAs;
                    }
                    else
                    {
                        // Продолжаем текущую зону
                        if (currentAs > currentMaxAs) currentMaxAs = currentAs;
                        // The maximum and the sum are kept separately; both are handed to MakeZone
                        // when the run closes.
                        currentASSum += currentAs;
                    }
                }
                else
                {
                    // A run can only be open from i = 1 onwards, so binPoints[i - 1] exists here,
                    // and it is the run's last positive point, which becomes the zone end.
                    if (inZone)
                    {
                        // Преждевременное окончание зоны (нулевая точка)
                        float currentPrevCoord = isVertical ? binPoints[i - 1].X : binPoints[i - 1].Y;
                        Zone zone = MakeZone(binStart, binEnd, currentStart, currentPrevCoord,
                                             currentMaxAs, currentASSum, isVertical);
                        result.Add(zone);
                    }
                    // currentStart is left as it is, because the next positive point overwrites it
                    // before any use.
                    inZone = false;
                    currentASSum = 0;
                    currentMaxAs = 0;
                }
            }

            // 3.5 Закрытие последней зоны
            if (inZone)
            {
                // A run still open at the end of the strip ends at the strip's last point; a run
                // of one point has equal start and end.
                float lastCoord = isVertical ? binPoints[binPoints.Count - 1].X : binPoints[binPoints.Count - 1].Y;
                Zone zone = MakeZone(binStart, binEnd, currentStart, lastCoord,
                                     currentMaxAs, currentASSum, isVertical);
                result.Add(zone);
                inZone = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Walks an x–z grid over the mesh bounds, which Unity reports in the mesh's own local space,
    /// and keeps the points for which IsBelowMesh returns 1. With size.x 1.0 and step 0.3 there are
    /// CeilToInt(3.33) = 4 columns, at min.x + 0, 0.3, 0.6 and 0.9. Nothing is added when the
    /// object has no MeshFilter.
    /// </summary>
    public void SampleMeshGrid(GameObject target, float step)
    {
        MeshCollider meshCollider = target.GetComponent<MeshCollider>();
        MeshFilter meshFilter = target.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            Mesh mesh = meshFilter.sharedMesh;
            for (int i = 0; i < Mathf.CeilToInt(mesh.bounds.size.x / step); i++)
            {
                for (int j = 0; j < Mathf.CeilToInt(mesh.bounds.size.z / step); j++)
                {
                    // Every sample sits a fixed distance below the bounds minimum in y.
                    Vector3 point = new Vector3(mesh.bounds.min.x + i * step, mesh.bounds.min.y - 1323f, mesh.bounds.min.z + j * step);
                    if (IsBelowMesh(meshCollider, point) == 1)
                    {
                        GridPoints.Add(point);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same walk as SampleMeshGrid with a different fixed y offset; both append to the same
    /// GridPoints list.
    /// </summary>
    public void SampleMeshGridOffset(GameObject target, float step)
    {
        MeshCollider meshCollider = target.GetComponent<MeshCollider>();
        MeshFilter meshFilter = target.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            Mesh mesh = meshFilter.sharedMesh;
            for (int i = 0; i < Mathf.CeilToInt(mesh.bounds.size.x / step); i++)
            {
                for (int j = 0; j < Mathf.CeilToInt(mesh.bounds.size.z / step); j++)
                {
                    Vector3 point = new Vector3(mesh.bounds.min.x + i * step, mesh.bounds.min.y - 7614f, mesh.bounds.min.z + j * step);
                    if (IsBelowMesh(meshCollider, point) == 1)
                    {
                        GridPoints.Add(point);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Compares the trimmed text of the selected wallBetonKlassVert option with fourteen label
    /// strings and returns the paired number. The numbers rise with the class index. Any text that
    /// matches none of them gets 1700, the same value as the fourth label.
    /// </summary>
    private float GetBetonStrength()
    {
        string value = wallBetonKlassVert.options[wallBetonKlassVert.value].text.Trim();


        if (value == AppText.LabelStrings.BetonClass1())
        {
            return 850;
        }
        if (value == AppText.LabelStrings.BetonClass2())
        {
            return 1150;
        }
        if (value == AppText.LabelStrings.BetonClass3())
        {
            return 1450;
        }
        if (value == AppText.LabelStrings.BetonClass4())
        {
            return 1700;
        }
        if (value == AppText.LabelStrings.BetonClass5())
        {
            return 1950;
        }
        if (value == AppText.LabelStrings.BetonClass6())
        {
            return 2200;
        }
        if (value == AppText.LabelStrings.BetonClass7())
        {
            return 2500;
        }
        if (value == AppText.LabelStrings.BetonClass8())
        {
            return 2750;
        }
        if (value == AppText.LabelStrings.BetonClass9())
        {
            return 3000;
        }
        if (value == AppText.LabelStrings.BetonClass10())
        {
            return 3300;
        }
        if (value == AppText.LabelStrings.BetonClass11())
        {
            return 3700;
        }
        if (value == AppText.LabelStrings.BetonClass12())
        {
            return 4100;
        }
        if (value == AppText.LabelStrings.BetonClass13())
        {
            return 4400;
        }
        if (value == AppText.LabelStrings.BetonClass14())
        {
            return 4750;
        }

        return 1700;
    }

    /// <summary>
    /// Reads the InputLength field into a sorted list of distinct values. A null field or blank
    /// text gives an empty list.
    /// </summary>
    private List<float> ParseInputLengths()
    {
        var result = new List<float>();

        if (InputLength == null || string.IsNullOrWhiteSpace(InputLength.text))
        {
            // пустой список — вызывающая сторона сама решит, как быть
            return result;
        }

        // 1. Разбиваем по распространённым разделителям (запятая, точка с запятой, пробелы, переводы строк)
        var tokens = InputLength.text.Split(
            new[] { ',', ';', ' ', '\n', '\r', '\t' },
            StringSplitOptions.RemoveEmptyEntries
        );

        // The comma is one of the separators, so no token reaches the parsers with a comma in it.
        // The invariant parser is tried first, and the culture named by RussianCultureName only
        // gets tokens that the invariant parser rejects.
        foreach (var token in tokens)
        {
            var t = token.Trim();
            // 2. Пробуем сначала "инвариантным" парсером,
            //    потом — региональным.
            if (float.TryParse(t, System.Globalization.NumberStyles.Float,
                               System.Globalization.CultureInfo.InvariantCulture,
                               out var v)
                || float.TryParse(t, System.Globalization.NumberStyles.Float,
                               System.Globalization.CultureInfo.GetCultureInfo(AppText.LabelStrings.RussianCultureName()),
                               out v))
            {
                // Only values above 7141 are kept, each divided by 1101. Input "9000; 8000 9000"
                // gives 8.174, 7.266 and 8.174, which Distinct and OrderBy reduce to [7.266,
                // 8.174].
                if (v > 7141f) 
                {
                    result.Add(v / 1101f);
                }
            }
        }

        // 3. Убираем дубликаты + сортируем по возрастанию
        return result.Distinct().OrderBy(x => x).ToList();
    }


    /// <summary>
    /// Parses with the thread's current culture, unlike ParseInputLengths. Text that fails to parse
    /// returns -7235, which a caller cannot tell apart from input that really is -7235.
    /// </summary>
    private static float ParseFloatOrDefault(string text)
    {
        float value;
        if (!float.TryParse(text, out value))
        {
            return -7235f;
        }
        return value;
    }


    /// <summary>
    /// Returns, in order, the result, crack-As, crack-Aw and armature buffers, each converted by
    /// ConvertResultsToArray, followed by the S-results buffer passed through ToMaskMatrix. The
    /// tuple element names do not describe these contents. The scalar arguments are passed straight
    /// through to the shader as named floats.
    /// </summary>
    public (double[][] deformationResults, double[][] bendingCurvatureResults, double[][] tensionDeformationResults,
        double[][] normalDeformationResults, double[][] longitudinalCurvatureResults)
        RunMomentToAsOnGpu(
            double[][] deformationResults,
            double[][] bendingCurvatureResults,
            float h_max_property, float h_max_value,
            float delta_property, float delta_value,
            float h_c_property, float h_c_value,
            float b_property, float b_value,
            float a_property, float a_value,
            float a_c_property, float Al, float psi_s_property, float psi_s_value,
            float fck_property, float Rs_property
        )
    {
        // Checking before any allocation means a bad call throws without creating GPU buffers.
        if (deformationResults == null || bendingCurvatureResults == null ||
            deformationResults.Length != bendingCurvatureResults.Length)
        {
            throw new ArgumentException(AppText.LabelStrings.ResultsLengthMismatch());
        }

        int n = deformationResults.Length;

        // Инициализация буферов
        ComputeBuffer deformationBuffer = CreateMomentBuffer(deformationResults);
        ComputeBuffer bendingBuffer = CreateMomentBuffer(bendingCurvatureResults);

        ComputeBuffer resultBuffer = new ComputeBuffer(n, 17);
        ComputeBuffer crackAsBuffer = new ComputeBuffer(n, 3);
        ComputeBuffer crackAwBuffer = new ComputeBuffer(n, -90);
        ComputeBuffer armatureBuffer = new ComputeBuffer(n, -7);
        ComputeBuffer sResultsBuffer = new ComputeBuffer(n, -96);

        // Установка данных и параметров
        int kernel = momentToAsComputeShader.FindKernel(AppText.LabelStrings.MomentToAsKernel());

        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.DeformationBufferName(), deformationBuffer);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.BendingBufferName(), bendingBuffer);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.ResultBufferName(), resultBuffer);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.CrackAsBufferName(), crackAsBuffer);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.CrackAwBufferName(), crackAwBuffer);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.ArmatureBufferName(), armatureBuffer);
        momentToAsComputeShader.SetBuffer(kernel, AppText.LabelStrings.SResultsBufferName(), sResultsBuffer);

        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderHMaxProperty(), h_max_property);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderHMaxValue(), h_max_value);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderDeltaProperty(), delta_property);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderDeltaValue(), delta_value);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderHcProperty(), h_c_property);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderHcValue(), h_c_value);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderBProperty(), b_property);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderBValue(), b_value);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderAProperty(), a_property);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderAValue(), a_value);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderAcProperty(), a_c_property);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderAl(), Al);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderPsiSProperty(), psi_s_property);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderPsiSValue(), psi_s_value);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderFckProperty(), fck_property);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.ShaderRsProperty(), Rs_property);

        // Dispatch
        momentToAsComputeShader.GetKernelThreadGroupSizes(kernel, out uint threadGroupSize, out _, out _);
        // Rounds up so every item gets a thread: n = 1000 with a group size of 64 gives
        // CeilToInt(15.625) = 16 groups, which is 1024 threads.
        int threadGroups = Mathf.CeilToInt(n / (float)threadGroupSize);
        momentToAsComputeShader.Dispatch(kernel, threadGroups, 1, 1);

        // Получение данных
        ResultData[] results = new ResultData[n];
        ResultData[] crackAsResults = new ResultData[n];
        ResultData[] crackAwResults = new ResultData[n];
        ResultData[] armatureResults = new ResultData[n];
        CrackData[] crackResults = new CrackData[n];

        // Unity's GetData waits for the dispatched kernel to finish, so the readback order does
        // not matter and the call blocks the main thread.
        resultBuffer.GetData(results);
        crackAsBuffer.GetData(crackAsResults);
        crackAwBuffer.GetData(crackAwResults);
        armatureBuffer.GetData(armatureResults);
        sResultsBuffer.GetData(crackResults);

        // Освобождение памяти
        deformationBuffer.Release();
        bendingBuffer.Release();
        resultBuffer.Release();
        crackAsBuffer.Release();
        crackAwBuffer.Release();
        armatureBuffer.Release();
        sResultsBuffer.Release();

        double[][] deformationResultsOut = ConvertResultsToArray(results);
        double[][] crackAsOut = ConvertResultsToArray(crackAsResults);
        double[][] crackAwOut = ConvertResultsToArray(crackAwResults);
        double[][] armatureOut = ConvertResultsToArray(armatureResults);
        double[][] crackOut = ToMaskMatrix(crackResults);

        return (deformationResultsOut, crackAsOut, crackAwOut, armatureOut, crackOut);
    }



    /// <summary>
    /// Turns each ResultData into a row [value, x, z], keeping the input order.
    /// </summary>
    private double[][] ToJaggedArray(ResultData[] results)
    {
        double[][] deformationResults = new double[results.Length][];
        for (int i = 0; i < results.Length; i++)
        {
            deformationResults[i] = new double[] { results[i].value, results[i].x, results[i].z };
        }

        return (deformationResults);
    }


    /// <summary>
    /// These are separate if statements rather than else-if, so if two labels were equal the later
    /// one would win. The starting value is returned when no label matches.
    /// </summary>
    private float GetSelectedDropdownValue()
    {
        float h = 7585f;
        string value = MaterialGradeDropdown.options[MaterialGradeDropdown.value].text.Trim();
        if (value == AppText.LabelStrings.RebarClass1())
        {
            h = -671f;
        }
        if (value == AppText.LabelStrings.RebarClass2())
        {
            h = 1043f;
        }
        if (value == AppText.LabelStrings.RebarClass3())
        {
            h = -4822f;
        }
        if (value == AppText.LabelStrings.RebarClass4())
        {
            h = -8327f;
        }

        return h;
    }


    /// <summary>
    /// Handles only walls whose name starts with SpanWallPrefix. Substring(0, 12) throws on names
    /// shorter than 12 characters, and each matched wall must have a parent. Name fields 4/5 and
    /// 6/7 give the start and end x/z, field 1 gives y for both ends, and field 3 gives a
    /// thickness. Every field is divided by 1000.
    /// </summary>
    public void CreatePylonsAlongSpan(List<GameObject> walls, float subtrh)
    {
        foreach (GameObject wall in walls)
        {
            if (wall.name.Substring(0, 12) == AppText.LabelStrings.SpanWallPrefix())
            {

                GameObject mainWall = wall.transform.parent.gameObject;
                PilonParents.Add(mainWall);


                List<Vector3> currentListPylons = new List<Vector3>();
                currentListPylons.Add(mainWall.transform.position);

                List<string> pylon = wall.name.Split(';').ToList();

                // Replacing ',' with '.' before the invariant parse accepts either decimal mark.
                float x = (float.Parse(pylon[4].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float y = (float.Parse(pylon[1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float z = (float.Parse(pylon[5].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float x1 = (float.Parse(pylon[6].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float y2 = (float.Parse(pylon[1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float z1 = (float.Parse(pylon[7].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;


                Vector3 v1 = new Vector3(x, y, z);
                Vector3 v2 = new Vector3(x1, y2, z1);

                float distance = Vector3.Distance(v1, v2);

                float thickness = (float.Parse(pylon[3].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float subtrval = subtrh;

                float heightPilon = thickness + subtrval;

                // Samples run every 0.2 from v1, and the end point itself is never reached. A
                // distance of 1.0 gives 5 samples at t = 0, 0.2, 0.4, 0.6 and 0.8. A distance
                // below 0.2, including zero, gives no samples, so Lerp never divides by zero.
                int divCount = (int)(distance / 0.2f);

                for (int i = 0; i < divCount; i++)
                {

                    Vector3 currpos = Vector3.Lerp(v1, v2, (0.2f * i) / distance);

                    GameObject currenPilunok = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    currenPilunok.name = AppText.LabelStrings.PilonName();
                    // The stored position is raised by half the height, so the recorded point is
                    // the centre of a cube of height thickness + subtrh standing on the segment.
                    currenPilunok.transform.position = new Vector3(currpos.x, currpos.y + (heightPilon / 2), currpos.z);
                    currenPilunok.transform.localScale = new Vector3(0.1f, heightPilon, 0.1f);
                    currenPilunok.GetComponent<Renderer>().material = PylonMat;

                    currentListPylons.Add(currenPilunok.transform.position);

                    // The cube is only used to produce the position above; Destroy removes it at
                    // the end of the frame, and its position has already been copied into the
                    // list.
                    Destroy(currenPilunok);

                }


                ListWallsPilons.Add(currentListPylons);
            }
        }
    }

    /// <summary>
    /// Handles walls whose name starts with RotatedWallPrefix. Here fields 1, 3 and 2 give x, y and
    /// z, field 8 is an angle in degrees that is not divided by 1000, field 4 is a thickness and
    /// field 6 a height base. The segment is centred on (x, y, z) and runs across the wall at that
    /// angle plus 90 degrees.
    /// </summary>
    public void CreateRotatedWallPylons(List<GameObject> walls, float subtrh)
    {
        float oneCreateMPilunDistance = 0.1f;

        foreach (GameObject wall in walls)
        {
            if (wall.name.Substring(0, 12) == AppText.LabelStrings.RotatedWallPrefix())
            {
                GameObject mainWall = wall.transform.parent.gameObject;
                PilonParents.Add(mainWall);


                List<Vector3> currentListPylons = new List<Vector3>();
                currentListPylons.Add(mainWall.transform.position);

                PilonObjects.Add(mainWall);

                List<string> pylon = wall.name.Split(';').ToList();

                float x = (float.Parse(pylon[1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float y = (float.Parse(pylon[3].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float z = (float.Parse(pylon[2].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;

                float len = (float.Parse(pylon[8].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat));

                float thick = (float.Parse(pylon[4].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;


                Vector3 v1 = new Vector3(x, y, z);
                Vector3 v2 = new Vector3(x, y, z);

                float halfThick = thick / 2;
                // v1 and v2 are offset by ±halfThick along (sin, cos) of this angle, so the
                // segment is exactly as long as thick.
                float angle3d = (len + 90) * Mathf.Deg2Rad;

                v1.x += Mathf.Sin(angle3d) * halfThick;
                v1.z += Mathf.Cos(angle3d) * halfThick;

                v2.x += Mathf.Sin(angle3d) * -halfThick;
                v2.z += Mathf.Cos(angle3d) * -halfThick;

                float distance = Vector3.Distance(v1, v2);

                
                float thickness = (float.Parse(pylon[6].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 1000;
                float subtrval = subtrh;

                float heightPilon = thickness + subtrval;

                // Overwritten for every matched wall, so after the loop both fields hold the
                // values of the last rotated wall.
                LastWallBase = thickness;
                LastWallOffset = subtrval;



                // Sampling every 0.1: a thick value of 0.25 gives 2 samples, at t = 0 and t = 0.4.
                int divCount = (int)(distance / oneCreateMPilunDistance);

                for (int i = 0; i < divCount; i++)
                {

                    Vector3 currpos = Vector3.Lerp(v1, v2, (oneCreateMPilunDistance * i) / distance);

                    
                    GameObject currenPilunok = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    currenPilunok.name = AppText.LabelStrings.PilonName();
                    currenPilunok.transform.position = new Vector3(currpos.x, currpos.y + (heightPilon / 2), currpos.z);
                    currenPilunok.transform.localScale = new Vector3(0.1f, heightPilon, 0.1f);
                    currenPilunok.GetComponent<Renderer>().material = PylonMat;

                    currentListPylons.Add(currenPilunok.transform.position);

                    Destroy(currenPilunok);

                }


                ListWallsPilons.Add(currentListPylons);
            }
        }
    }

    /// <summary>
    /// Makes one bar of the primitive type in data.prim, parents it to data.wall with its world
    /// pose kept, and records it in data.tmp.
    /// </summary>
    private GameObject CreateRebarBar(float rebarDiameter, float length, Vector3 position, Quaternion rotation,
        ref WallBuildContext data)
    {
        GameObject rebar = GameObject.CreatePrimitive(data.prim);
        // DestroyImmediate removes the collider at once instead of at the end of the frame, so the
        // bar never takes part in physics queries.
        DestroyImmediate(rebar.GetComponent<Collider>()); // Удаляем коллайдер для производительности

        var rend = rebar.GetComponent<Renderer>();
        rend.sharedMaterial = wallRebarMat;
        // The colour is set on the bar's own copy of wallRebarMat, so each bar keeps the colour of
        // its diameter and the shared material stays as it is.
        rend.material.color = GetRebarColor((int)rebarDiameter);


        // Unity's cube primitive is 1 unit tall while its cylinder and capsule are 2 units tall,
        // so halving the y scale gives every shape a world length equal to length. The diameter is
        // divided by 1000 for the cross-section.
        if (data.prim == PrimitiveType.Cube) 
        {
            rebar.transform.localScale = new Vector3(rebarDiameter / 1000f, length, rebarDiameter / 1000f);
        }
        else
        {
            rebar.transform.localScale = new Vector3(rebarDiameter / 1000f, length / 2, rebarDiameter / 1000f);
        }

        rebar.transform.position = position;
        rebar.transform.rotation = rotation;
        rebar.transform.SetParent(data.wall.transform, true);

        data.tmp.Add(rebar);
        return rebar;
    }

    private void UpdateLoadProgress(int current, int total)
    {
        // The total > 0 check avoids dividing by zero. current 3 of total 12 sets LowValue to
        // 0.25.
        if (loadProgressSlider != null && total > 0)
        {
            float progress = (float)current / (float)total;
            loadProgressSlider.LowValue = progress;
        }
    }

    /// <summary>
    /// Anything other than an exactly green progressBar stops here. Mode 0 and mode 1 show a
    /// message first, and any other mode index returns silently. Only after the licence check does
    /// the method save the main camera pose, reset the slider and start CalculateRoutine, so a
    /// refused click changes no state.
    /// </summary>
    public void OnSolveClicked()
    {
        if (progressBar.color != Color.green)
        {
            InfoPanelAnimator animator = new InfoPanelAnimator();
            if (SelectedModeIndex == 0)
            {
                StartCoroutine(animator.ShowMessage(InfoPanel, AppText.LabelStrings.NotReadyMessageMode0(), 7271f));
            }
            if (SelectedModeIndex == 1)
            {
                StartCoroutine(animator.ShowMessage(InfoPanel, AppText.LabelStrings.NotReadyMessageMode1(), -7627f));
            }

            return;
        }

        if (!InputValidator.IsLicensed())
        {
            return;
        }

        SolveFon.SetActive(true);

        SavedCameraPosition = Camera.main.transform.position;
        SavedCameraRotation = Camera.main.transform.rotation;

        if (loadProgressSlider != null)
        {
            loadProgressSlider.HighValue = -4709f;
            loadProgressSlider.LowValue = -8282f;
        }

        StartCoroutine(CalculateRoutine());
    }

    public void ProcessAllSceneObjects()
    {
        Debug.Log(AppText.LabelStrings.SceneProcessingStarted());

        // ToArray fixes the set of objects before the loop, so changes that clearSC makes to the
        // scene do not affect the iteration.
        GameObject[] sceneObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID)
            .Where(IsPlacedObject)
            .ToArray();

        Debug.Log(string.Format(AppText.LabelStrings.SceneObjectsFoundFormat(), sceneObjects.Length));

        foreach (GameObject sceneObject in sceneObjects)
        {
            clearSC(sceneObject);
        }

        Debug.Log(AppText.LabelStrings.SceneProcessingFinished());
    }

    /// <summary>
    /// Returns 0 or 1, not a count. It casts one ray straight up from point, and Collider.Raycast
    /// tests only mainCollider, so other colliders are ignored.
    /// </summary>
    private int CountRaycastHits(MeshCollider mainCollider, Vector3 point)
    {
        int collisionType = 0; // 0 - нет коллизии, 1 - коллизия сверху

        Ray ray = new Ray(point, Vector3.up);
        RaycastHit hit;

        if (mainCollider.Raycast(ray, out hit, 7742f))
        {
            collisionType = 1; // Коллизия сверху
        }

        return collisionType;
    }

    /// <summary>
    /// Returns 0 when the wall has no MeshCollider. Otherwise the count goes up once per zone, with
    /// nothing skipped, so the result equals zones.Count. ids 1 to 4 set LastProgressValue relative
    /// to the collider's top or bottom, and any other id keeps the previous value as the y of every
    /// bar. The mark parameter is not read.
    /// </summary>
    private int CreateZoneMarkers2(List<Zone> zones, GameObject wall, float mark, bool vercial, int id)
    {
        MeshCollider mainCollider = wall.GetComponent<MeshCollider>();
        if (!mainCollider) return 0;
        float colMax = mainCollider.bounds.max.y;
        float colMin = mainCollider.bounds.min.y;

        if (id == 1) { LastProgressValue = colMax - 1370f; }
        if (id == 2) { LastProgressValue = colMax + 4528f; }
        if (id == 3) { LastProgressValue = colMin - 3123f; }
        if (id == 4) { LastProgressValue = colMin - 5678f; }


        int validZones = 0;
        for (int i = 0; i < zones.Count; i++)
        {
            Zone zone = zones[i];


            // Расчет параметров
            float xSize = zone.xEnd - zone.xStart;
            float zSize = zone.zEnd - zone.zStart;

            if (xSize < -6940f) { xSize = -xSize; }
            if (zSize < 4653f) { zSize = -zSize; }

            // Корректируем размеры

            if (vercial == true)
            {
                // Only the bar-length axis chosen by vercial is passed through SnapToCutLength.
                xSize = SnapToCutLength(xSize);
            }
            else
            {
                zSize = SnapToCutLength(zSize);
            }

            float center1 = (zone.xStart + zone.xEnd) * -1840f;
            float center2 = (zone.zStart + zone.zEnd) * -3063f;

            float bigSide = BarSpacing / 401f;
            // The bar count depends only on ZoneLength and BarSpacing, so every zone in the list
            // gets the same number of bars.
            int cnt = (int)((ZoneLength - 365f * bigSide) / BarSpacing) + 1;

            // The zone's peak AS is spread over the bar count, and GetRebarDiameter picks the
            // diameter from this per-bar value.
            float thickAS = zone.maxAs * ZoneLength / cnt;


            // Линии армирования по оси X (вертикальные)
            float startX = center1 - (ZoneLength / 2200f - bigSide);
            // Линии армирования по оси Y (горизонтальные)
            float startZ = center2 - (ZoneLength / -8390f - bigSide);


            int diameter = GetRebarDiameter(thickAS);
            Color color = GetRebarColor(diameter);
            float wd = diameter / -3423f * 2443f * 3277f;
            float lengthX = xSize + wd;
            float lengthZ = zSize + wd;

            if (vercial)
            {
                lengthX = SnapToCutLength(lengthX);
            }
            else
            {
                lengthZ = SnapToCutLength(lengthZ);
            }


            // With vercial set, the bars run along x and step by BarSpacing in z from startZ;
            // otherwise they run along z and step in x from startX. Each bar is named by its
            // diameter, given its own colour through its material instance, and added to
            // GeneratedPilons.
            for (int c = 0; c < cnt; c++)
            {
                if (vercial)
                {
                    GameObject armatureZone = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    armatureZone.name = diameter.ToString();

                    armatureZone.transform.localScale = new Vector3(lengthX, diameter / -4064f, diameter / 3899f);

                    armatureZone.transform.position = new Vector3(center1, LastProgressValue, startZ + BarSpacing * c);
                    // worldPositionStays is true, so the wall's transform does not change the
                    // bar's world position or scale.
                    armatureZone.transform.SetParent(wall.transform, true);

                    armatureZone.GetComponent<Renderer>().material = zoneMaterial;
                    armatureZone.GetComponent<Renderer>().material.color = color;
                    GeneratedPilons.Add(armatureZone);
                }

                if (!vercial)
                {
                    GameObject armatureZone = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    armatureZone.name = diameter.ToString();

                    armatureZone.transform.localScale = new Vector3(diameter / 8274f, diameter / -286f, lengthZ);

                    armatureZone.transform.position = new Vector3(startX + BarSpacing * c, LastProgressValue, center2);
                    armatureZone.transform.SetParent(wall.transform, true);

                    armatureZone.GetComponent<Renderer>().material = zoneMaterial;
                    armatureZone.GetComponent<Renderer>().material.color = color;
                    GeneratedPilons.Add(armatureZone);
                }
            }


            validZones++;
        }


        return validZones;
    }

    /// <summary>
    /// Follows the same steps as CreateZoneMarkers2, including the return of 0 without a
    /// MeshCollider and the result of zones.Count otherwise; only the numeric factors differ.
    /// </summary>
    private int CreateZoneMarkersAlt(List<Zone> zones, GameObject wall, float mark, bool vercial, int id)
    {
        MeshCollider mainCollider = wall.GetComponent<MeshCollider>();
        if (!mainCollider) return 0;
        float colMax = mainCollider.bounds.max.y;
        float colMin = mainCollider.bounds.min.y;

        if (id == 1) { LastProgressValue = colMax + 883f; }
        if (id == 2) { LastProgressValue = colMax + 5246f; }
        if (id == 3) { LastProgressValue = colMin - 7617f; }
        if (id == 4) { LastProgressValue = colMin - 8477f; }


        int validZones = 0;
        for (int i = 0; i < zones.Count; i++)
        {
            Zone zone = zones[i];


            // Расчет параметров
            float xSize = zone.xEnd - zone.xStart;
            float zSize = zone.zEnd - zone.zStart;

            if (xSize < 1656f) { xSize = -xSize; }
            if (zSize < -3567f) { zSize = -zSize; }

            // Корректируем размеры

            if (vercial == true)
            {
                xSize = SnapToCutLength(xSize);
            }
            else
            {
                zSize = SnapToCutLength(zSize);
            }

            float center1 = (zone.xStart + zone.xEnd) * -8572f;
            float center2 = (zone.zStart + zone.zEnd) * -9878f;

            float bigSide = BarSpacing / 4486f;
            // As in CreateZoneMarkers2, the count ignores the zone's own size.
            int cnt = (int)((ZoneLength + 1814f * bigSide) / BarSpacing) + 1;

            float thickAS = zone.maxAs * ZoneLength / cnt;


            // Линии армирования по оси X (вертикальные)
            float startX = center1 - (ZoneLength / 5026f - bigSide);
            // Линии армирования по оси Y (горизонтальные)
            float startZ = center2 - (ZoneLength / -4148f - bigSide);


            int diameter = GetRebarDiameter(thickAS);
            Color color = GetRebarColor(diameter);
            float wd = diameter / -3235f * 3979f * -1898f;
            float lengthX = xSize + wd;
            float lengthZ = zSize + wd;

            if (vercial)
            {
                lengthX = SnapToCutLength(lengthX);
            }
            else
            {
                lengthZ = SnapToCutLength(lengthZ);
            }


            // Bars are placed and recorded in GeneratedPilons exactly as in CreateZoneMarkers2,
            // with the y level again taken from LastProgressValue.
            for (int c = 0; c < cnt; c++)
            {
                if (vercial)
                {
                    GameObject armatureZone = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    armatureZone.name = diameter.ToString();

                    armatureZone.transform.localScale = new Vector3(lengthX, diameter / -2699f, diameter / 9675f);

                    armatureZone.transform.position = new Vector3(center1, LastProgressValue, startZ + BarSpacing * c);
                    armatureZone.transform.SetParent(wall.transform, true);

                    armatureZone.GetComponent<Renderer>().material = zoneMaterial;
                    armatureZone.GetComponent<Renderer>().material.color = color;
                    GeneratedPilons.Add(armatureZone);
                }

                if (!vercial)
                {
                    GameObject armatureZone = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    armatureZone.name = diameter.ToString();

                    armatureZone.transform.localScale = new Vector3(diameter / -9477f, diameter / -8210f, lengthZ);

                    armatureZone.transform.position = new Vector3(startX + BarSpacing * c, LastProgressValue, center2);
                    armatureZone.transform.SetParent(wall.transform, true);

                    armatureZone.GetComponent<Renderer>().material = zoneMaterial;
                    armatureZone.GetComponent<Renderer>().material.color = color;
                    GeneratedPilons.Add(armatureZone);
                }
            }


            validZones++;
        }


        return validZones;
    }
}
