/*
 * Drives part of a Unity scene for structural results: it switches which result diagram is
 * visible, builds the element and zone model from UI inputs, labels each zone with a computed
 * load, draws colored cube markers for moment values, and writes point lists to a binary file.
 * BuildFemModel fills visPlane and allZoneAreas, which ComputeZoneLoadLabelsDefault then reads
 * together with ZoneObjects, so the model must be built before loads are labelled. Several small
 * geometric helpers work in the XZ plane and ignore height. UI fields are parsed with float.Parse,
 * so non-numeric text in any used input throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using System.Diagnostics;
using ExcelDataReader; 
using ExcelDataReader.Log; 

public partial class CsmController : MonoBehaviour
{
    int savedIndex = 0;

    /// <summary>
    /// Four weight matrices with matching bias vectors; the moment (Mx) and displacement (My)
    /// groups below repeat the same four-layer layout.
    /// </summary>
    public double[,] weights1;
    public double[,] weights2;
    public double[,] weights3;
    public double[,] weights4;

    // Массивы необходимы для смещения
    public double[] bias1;
    public double[] bias2;
    public double[] bias3;
    public double[] bias4;

    // -- МОМЕНТЫ
    public double[,] weights1Mx;
    public double[,] weights2Mx;
    public double[,] weights3Mx;
    public double[,] weights4Mx;

    // Массивы необходимы для смещения
    public double[] bias1Mx;
    public double[] bias2Mx;
    public double[] bias3Mx;
    public double[] bias4Mx;

    // -- ПЕРЕМЕЩЕНИЯ
    public double[,] weights1My;
    public double[,] weights2My;
    public double[,] weights3My;
    public double[,] weights4My;

    // Массивы необходимы для смещения
    public double[] bias1My;
    public double[] bias2My;
    public double[] bias3My;
    public double[] bias4My;

    public ComputeShader computeShader;
    
    public ComputeShader FEMnetMini;
    public ComputeShader FEMnetPRO;
    public ComputeShader FEMnetV2;

    public ComputeShader computeShaderData;
    public ComputeShader computeShaderTextures;
    public ComputeShader VoronoiComputeShader;

    public GameObject FEMnetTextures;
    public string saveDirectory;
    public string baseFileName;

     
    public TMP_Dropdown SliderIndex;

    public Material PylonMat;
    public Material LineMaterial;
    public TMP_Dropdown FEMsize;
    public TextMeshProUGUI NumFEM;
    public TextMeshProUGUI timer;
    public TMP_InputField NumEtagey;
    public Toggle CreateFEMNETdata;
    public TMP_InputField NameSaveFile;

    float FloorHeight;
    float FloorSpacing;
    DateTime CalcStartedUtc;
    int ElapsedMilliseconds;

    public TextMeshProUGUI ResultLabel1;
    public TextMeshProUGUI ResultLabel2;
    public TextMeshProUGUI ResultLabel3;
    public TextMeshProUGUI ResultLabel4;
    public TextMeshProUGUI ResultLabel5;
    public TextMeshProUGUI ResultLabel6;
    public TextMeshProUGUI ResultLabel7;
    public TextMeshProUGUI ResultLabel8;
    public TextMeshProUGUI ResultLabel9;
    public TextMeshProUGUI ResultLabel10;
    public TextMeshProUGUI ResultLabel11;
    public TextMeshProUGUI ResultLabel12;
    public TextMeshProUGUI ResultLabel13;
    public TextMeshProUGUI ResultLabel14;
    public TextMeshProUGUI ResultLabel15;
    public TextMeshProUGUI ResultLabel16;
    public TextMeshProUGUI ResultLabel17;
    public TextMeshProUGUI ResultLabel18;
    public TextMeshProUGUI ResultLabel19;
    public TextMeshProUGUI ResultLabel20;

    GameObject FemObject;

    float ZoneObjectCount, BaseElevation, topElevation;

    public GameObject InfoPanel;

    public GameObject displasment;
    public GameObject GroupMx;
    public GameObject GroupMy;
    public GameObject CsmRoot;

    public GameObject AxialLowerView;
    public GameObject Ayniz;
    public GameObject Axverh;
    public GameObject Ayverh;

    public TMP_Dropdown Diagramma;

    public Button ClearButton;

    // НАГРУЗКИ----------
    public TMP_Dropdown DropMenu;
    public TMP_InputField Nvremen;
    public TMP_InputField Npost;
    public TMP_Dropdown Kvremen;
    public TMP_Dropdown Kpost;

    public TMP_Dropdown ComputeModeDropdown;

    public TMP_Dropdown resCSM;
    public Shader SCMshader;


    // ПОЛЗУНОК ---



    public BoxSlider ZoneBoxSlider;
    private float VremenLoad, PostLoad, VremenCoefficient, PostCoefficient;


    /// <summary>
    /// Indexed in step with ZoneObjects: entry s is the area used for zone s when loads are
    /// computed, so it needs at least as many entries as there are zones.
    /// </summary>
    public List<float> allZoneAreas = new List<float>();


    public GameObject visPlane;

    public float Beton;
    public TextMeshProUGUI Betonoemkost;
    public float SummaAbsMx;
    public TextMeshProUGUI MxAbsPokazatel;
    public float SummaAbsMy;
    public TextMeshProUGUI MyAbsPokazatel;
    public float SummaDim;
    public TextMeshProUGUI ProgibPokazatel;
    public float SummaMx;
    public TextMeshProUGUI MxPokazatel;
    public float SummaMy;
    public TextMeshProUGUI MyPokazatel;
    public float Summary;
    public TextMeshProUGUI SumPokazatel;

    public SeismicBuildingModel BuildingData;
    public BuildingWindResponse ResultWriter;

    public TMP_InputField YngModules;
    public TMP_InputField WindPresure;
    public TMP_InputField WindResist;
    public TextMeshProUGUI ConcreteFactorText;
    public TextMeshProUGUI DisWind;
    public TextMeshProUGUI Uskorenie;
    public Toggle SeismicToggle;
    public TextMeshProUGUI ExText;
    public TextMeshProUGUI EyText;
    public TextMeshProUGUI ElasticityText;

    public Button downloadButton;
    public Image progressBar;
    public TextMeshProUGUI statusText;

    private string DataFolder;
    private GameObject ReferenceObject;

    public GameObject CentrView;

    public void PereklychenieIpyr()
    {
        // Values 0 to 8 are handled: 0 hides all eight diagram groups, and each of 1 to 8 shows
        // exactly one group and starts ShowInfoCoroutine for it. Any other value changes nothing.
        // Coroutines started by earlier selections are not stopped here.
        if (Diagramma.value == 0)
        {
            displasment.SetActive(false);
            GroupMx.SetActive(false);
            GroupMy.SetActive(false);
            CsmRoot.SetActive(false);
            AxialLowerView.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
        }

        if (Diagramma.value == 1)
        {
            displasment.SetActive(true);
            StartCoroutine(ShowInfoCoroutine(displasment));

            GroupMx.SetActive(false);
            GroupMy.SetActive(false);
            CsmRoot.SetActive(false);
            AxialLowerView.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
        }
        if (Diagramma.value == 2)
        {
            displasment.SetActive(false);

            GroupMx.SetActive(true);
            StartCoroutine(ShowInfoCoroutine(GroupMx));
            GroupMy.SetActive(false);
            CsmRoot.SetActive(false);
            AxialLowerView.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
        }
        if (Diagramma.value == 3)
        {
            displasment.SetActive(false);
            GroupMx.SetActive(false);

            GroupMy.SetActive(true);
            StartCoroutine(ShowInfoCoroutine(GroupMy));
            CsmRoot.SetActive(false);
            AxialLowerView.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
        }
        if (Diagramma.value == 4)
        {
            displasment.SetActive(false);
            GroupMx.SetActive(false);
            GroupMy.SetActive(false);

            CsmRoot.SetActive(true);
            StartCoroutine(ShowInfoCoroutine(CsmRoot));
            AxialLowerView.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
        }
        if (Diagramma.value == 5)
        {

            displasment.SetActive(false);
            GroupMx.SetActive(false);
            GroupMy.SetActive(false);
            CsmRoot.SetActive(false);

            AxialLowerView.SetActive(true);
            StartCoroutine(ShowInfoCoroutine(AxialLowerView));
            
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
        }
        if (Diagramma.value == 6)
        {
            displasment.SetActive(false);
            GroupMx.SetActive(false);
            GroupMy.SetActive(false);
            CsmRoot.SetActive(false);
            AxialLowerView.SetActive(false);
            
            Ayniz.SetActive(true);
            StartCoroutine(ShowInfoCoroutine(Ayniz));
            
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
        }
        if (Diagramma.value == 7)
        {
            displasment.SetActive(false);
            GroupMx.SetActive(false);
            GroupMy.SetActive(false);
            CsmRoot.SetActive(false);
            AxialLowerView.SetActive(false);
            Ayniz.SetActive(false);
            
            Axverh.SetActive(true);
            StartCoroutine(ShowInfoCoroutine(Axverh));
            
            Ayverh.SetActive(false);
        }
        if (Diagramma.value == 8)
        {
            displasment.SetActive(false);
            GroupMx.SetActive(false);
            GroupMy.SetActive(false);
            CsmRoot.SetActive(false);
            AxialLowerView.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);

            Ayverh.SetActive(true);
            StartCoroutine(ShowInfoCoroutine(Ayverh));
        }


    }

    private Vector3 GetNthNearestPoint(Vector3[] array, Vector3 compare, int ind)
    {
        // Sorts every point by distance to compare and takes index ind, so 0 is the nearest and 1
        // the second nearest. An ind at or past the array length throws IndexOutOfRangeException.
        return (from val in array orderby Vector3.Distance(val, compare) select val).ToArray()[ind];
    }
    public void CreateColoredPointMarkers(double[][] maximumBendingMoments, float scale = 50)
    {
        // Each row is read as [value, x, z], with the value scaled down by 1000 before use.
        if (maximumBendingMoments == null || maximumBendingMoments.Length == 0)
        {
            Debug.LogWarning(AppText.LabelStrings.vw());
            return;
        }

        double minPressure = double.MaxValue;
        double maxPressure = double.MinValue;

        // The first pass finds the scaled minimum and maximum so the second pass can normalise
        // colors over the full range.
        foreach (var mom in maximumBendingMoments)
        {
            double pressure = mom[0] / 1000; 
            if (pressure < minPressure)
            {

                minPressure = pressure;


            }
            if (pressure > maxPressure)
            {

                maxPressure = pressure;


            }
        }

        GameObject rootObject = new GameObject(AppText.LabelStrings.vx());

        foreach (var mom in maximumBendingMoments)
        {
            double pressure = mom[0] / 1000; 
            double latitude = mom[1];
            double longitude = mom[2];

            // Marker height is the scaled value times scale, so with the default 50 a row value of
            // 2000 lands at y = 100.
            float y = (float)(pressure * scale);

            Vector3 position = new Vector3(
                (float)latitude,
                y,
                (float)longitude
            );

            GameObject momentObj = GameObject.CreatePrimitive(PrimitiveType.Cube);

            momentObj.transform.position = position;
            momentObj.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f); // Сделаем кубы небольшого размера
            momentObj.transform.parent = rootObject.transform;
            float normalized = 0f;
            // When every value is equal the range is zero and normalized stays 0, so all cubes are
            // drawn red. Otherwise the minimum maps to red and the maximum to white; with min 2,
            // max 6 and value 3, normalized is 0.25.
            if (Mathf.Abs((float)(maxPressure - minPressure)) > Mathf.Epsilon)
            {
                normalized = (float)((pressure - minPressure) / (maxPressure - minPressure));
            }

            Color color = Color.Lerp(Color.red, Color.white, normalized);


            Renderer renderer = momentObj.GetComponent<Renderer>();
            if (renderer != null)
            {

                // Each cube gets its own new material, so changing one color does not affect the
                // others.
                renderer.material = new Material(Shader.Find(AppText.LabelStrings.vy()));
                renderer.material.color = color;
            }
        }
    }

    public void BuildFemModel()
    {


        // The selected FEMsize option text must be a number. Divided by 8855, it becomes the step
        // passed to SampleGroundGrid, and the three build calls run in this order before
        // pilonPoints is counted for display.
        float pw = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 8855f;
        SampleGroundGrid(FemObject, pw);
        BuildCableSpans();
        BuildPylonSpans();
        NumFEM.text = pilonPoints.Count.ToString();


        // The resCSM option text, also parsed as a number, sets how finely the Voronoi plane is
        // sampled.
        float voronoiPlaneResolutionScale = float.Parse(resCSM.options[resCSM.value].text.Trim());
        ZoneVoronoiVisualizer VP = new ZoneVoronoiVisualizer();
        VP.ListPoint = ParseNamedPoints(PylonPoints);
        VP.ListWallsPilons = PylonPoints;
        VP.ResolutionScale = voronoiPlaneResolutionScale;
        VP.PointYCoordinate = topElevation - BaseElevation + 4528f;
        VP.SCMshader = SCMshader;
        VP.RefreshZones();

        visPlane =  VP.visPlane;

        allZoneAreas = new List<float>();
        // The list now refers to whatever VP.AreasText holds after RefreshZones, and
        // ComputeZoneLoadLabelsDefault later indexes it by zone.
        allZoneAreas = VP.AreasText;

        // An empty zone area list makes Max and Min throw InvalidOperationException here.
        float maxPlotArea = VP.allZoneAreas.Max();
        float minPlotArea = VP.allZoneAreas.Min();

        // The created object's name shows the smallest and largest zone area, and the object is
        // parented under CsmRoot so it shows and hides with that diagram.
        GameObject nameTextObject = new GameObject(minPlotArea.ToString() + AppText.LabelStrings.vz() + maxPlotArea.ToString());
        nameTextObject.transform.SetParent(CsmRoot.transform); 

        VP.visPlane.transform.SetParent(CsmRoot.transform);
        VP.visPlane.transform.SetParent(CsmRoot.transform);
    }

    /// <summary>
    /// Вычисляет кратчайшее расстояние от точки до сторон многоугольника.
    /// </summary>
    /// <param name="point">Точка.</param>
    /// <param name="edge">Вершины многоугольника.</param>
    private float MinDistanceToPolygon2(Vector3 point, List<Vector3> edge)
    {
        List<float> distAll = new List<float>();
        // Each consecutive vertex pair forms one side, and the side from the last vertex back to
        // the first is added after the loop to close the polygon. A single vertex yields only that
        // closing pair, which is the point against itself. An empty list throws on edge[-1].
        for (int vertex = 0; vertex < edge.Count - 1; vertex++)
        {
            float distCurr = DistanceToSegmentXZ(point, edge[vertex], edge[vertex + 1]);
            distAll.Add(distCurr);
        }
        var distVertexLast = DistanceToSegmentXZ(point, edge[edge.Count - 1], edge[0]);
        distAll.Add(distVertexLast);

        return distAll.Min();
    }

    /// <summary>
    /// Вычисляет расстояние в плоскости XZ от точки до прямой, проходящей через отрезок.
    /// </summary>
    /// <param name="point">Точка.</param>
    /// <param name="s1">Первая граничная точка сегмента.</param>
    /// <param name="s2">Вторая граничная точка сегмента.</param>
    private float DistanceToSegmentXZ(Vector3 point, Vector3 s1, Vector3 s2)
    {
        // Heights are zeroed so only the horizontal offset counts.
        Vector3 p = new Vector3(point.x, 0, point.z);
        Vector3 a = new Vector3(s1.x, 0, s1.z);
        Vector3 b = new Vector3(s2.x, 0, s2.z);
        float dist = 1000f;


        // Projects p onto the line through a and b: dot is the signed length along the unit
        // direction, and hHat_x is the foot of the perpendicular. If a equals b, the direction is
        // zero, hHat_x is a, and the result is the distance to a.
        Vector3 pachkaDis = (b - a).normalized;
        float dot = Vector3.Dot(p - a, pachkaDis);
      
        Vector3 hHat_x = a + pachkaDis * dot;

        float distA = Math.Abs(Vector3.Distance(a, hHat_x));
        float distB = Math.Abs(Vector3.Distance(b, hHat_x));
        float distOmega = Math.Abs(Vector3.Distance(a, b));

        // Both branches return |p − hHat_x|, so the result is always the perpendicular distance to
        // the line, even when the foot falls outside the segment. For a = (0,0,0), b = (10,0,0)
        // and p = (15,0,3), this returns 3, not the distance to b.
        if (distOmega >= distB && distOmega >= distA)
        {
            dist = Math.Abs(Vector3.Distance(p, hHat_x));
        }

        if (dist == 1000f)
        {
            dist = Math.Abs(Vector3.Distance(p, hHat_x));
        }

        return dist;
    }

    private int CountMeshHitsAbove(MeshCollider mesharrayFix, Vector3 FixPoint)
    {
        int smsms = 0;
        Vector3 startPoint = FixPoint;
        Vector3 direction = Vector3.up; // Направление вверх
        Ray ray = new Ray(startPoint, direction);
        RaycastHit hitInfo;
        // MeshCollider.Raycast tests only this collider and ignores all others. The result is 1 if
        // the upward ray from FixPoint meets it within 3533 units, and 0 otherwise.
        if (mesharrayFix.Raycast(ray, out hitInfo, 3533f))
        {
            smsms = 1;
            // Пересечение найдено
        }

        return smsms;
    }
    public static double ComputeAngleAtVertex(Vector3 A, Vector3 B, Vector3 C)
    {
        // Uses the law of cosines at vertex B. c becomes (|AC|² − a² − b²)/(2ab), which equals
        // −cos B, and 180 minus acos(c) in degrees gives the angle at B itself. For A = (1,0,0), B
        // = origin and C = (0,0,1), c = 0 and the result is 90. For collinear points with B in the
        // middle, c = 1 and the result is 180.
        double a = Vector3.Distance(A, B);
        double b = Vector3.Distance(B, C);
        double c = Math.Pow(Vector3.Distance(A, C), 2) - Math.Pow(a, 2) - Math.Pow(b, 2);
        c /= 2 * a * b;
        return 180 - Math.Acos(c) * 180 / Math.PI;
    }

    private void ComputeZoneLoadLabelsDefault()
    {
        float nagruzkaVR = float.Parse(Nvremen.text.Trim());
        float nagruzkaPOST = float.Parse(Npost.text.Trim());
        // The two coefficient dropdowns are parsed, but their values are not kept, so they do not
        // affect the result.
        float.Parse(Kvremen.options[Kvremen.value].text.Trim());
        float.Parse(Kpost.options[Kpost.value].text.Trim());

        // Sigma scales only with BaseElevation. Suma then sums it with the two load inputs and
        // divides by 1000.
        float Sigma = BaseElevation * 1f * 1f * 2500f * 1.1f;
        float szdgfsdffsds = float.Parse(NumEtagey.text.Trim());
        float Suma = (Sigma + nagruzkaVR + nagruzkaPOST) / 1000;

        List<string> allText = new List<string>();

        // Zone s pairs with allZoneAreas[s]. Child 1 of each zone must be named with at least 13
        // semicolon-separated fields, with fields 4 to 6 holding numeric sizes divided by 1000 to
        // form the volume.
        for (int s = 0; s < ZoneObjects.Count; s++)
        {
            List<string> fefefe = ZoneObjects[s].transform.GetChild(1).name.Split(';').ToList();
            string start = fefefe[0];
            float sizeX = float.Parse(fefefe[4].Trim()) / 1000;
            float sizeY = float.Parse(fefefe[5].Trim()) / 1000;
            float sizeZ = float.Parse(fefefe[6].Trim()) / 1000;
            double Volume = sizeX * sizeY * sizeZ;
            // The load is Suma × area plus volume × 2.5 × 1.1, multiplied by the floor count from
            // NumEtagey, rounded to one decimal place and negated. With Suma 2, area 10, volume 2
            // and 2 floors: (20 + 5.5) × 2 = 51, giving −51.
            double Otvetsaet = -1 * (Math.Round(((Suma) * allZoneAreas[s] + (Volume * 2.5 * 1.100000023841858)) * szdgfsdffsds, 1));

            allText.Add(Otvetsaet.ToString() + AppText.LabelStrings.wa());

            // The name is rebuilt from fields 0 to 12 plus the new value. Anything after field 12,
            // including a value written by an earlier run, is dropped, so a rerun replaces the old
            // value rather than piling up.
            ZoneObjects[s].transform.GetChild(1).name = fefefe[0] + AppText.LabelStrings.ux() + fefefe[1] + AppText.LabelStrings.ux() + fefefe[2] + AppText.LabelStrings.ux() + fefefe[3] + AppText.LabelStrings.ux() + fefefe[4] + AppText.LabelStrings.ux() + fefefe[5] + AppText.LabelStrings.ux() + fefefe[6] + AppText.LabelStrings.ux() + fefefe[7] + AppText.LabelStrings.ux() + fefefe[8] + AppText.LabelStrings.ux() + fefefe[9] + AppText.LabelStrings.ux() + fefefe[10] + AppText.LabelStrings.ux() + fefefe[11] + AppText.LabelStrings.ux() + fefefe[12] + AppText.LabelStrings.ux() + Otvetsaet.ToString();
        }
        // привязка массива полученных значений к объекту "visPlane"        
        AppendLabelsToTexts(visPlane, allText);
    }

    public void AppendLabelsToTexts(GameObject nameTextObject, List<string> allText)
    {
        // Получаем ссылки на компоненты TextMeshPro
        var textMeshList = nameTextObject.GetComponentsInChildren<TextMeshPro>();
        // Texts and labels are paired in the order GetComponentsInChildren returns them; any extra
        // on either side is left untouched.
        int qqqq = 0;
        foreach (var textMesh in textMeshList)
        {
            if (qqqq >= allText.Count)
                break;

            // The value is appended to the existing text rather than replacing it, so calling this
            // twice adds a second value to each label.
            textMesh.text = textMesh.text + AppText.LabelStrings.wb() + allText[qqqq];
            qqqq++;
        }
    }

    public static bool SaveVectorsToBinaryFile(Vector3[] listValue, string outputFolder, string fileName, string columnType, float sizeMyX, float sizeMyZ, bool log = true)
    {
        // An empty or null list, or a blank folder, returns false before any file is touched.
        // Logging of these cases depends on log.
        if (listValue == null || listValue.Length == 0)
        {
            if (log)
                Debug.LogWarning(AppText.LabelStrings.wc());
            return false;
        }

        if (string.IsNullOrWhiteSpace(outputFolder))
        {
            if (log)
                Debug.LogError(AppText.LabelStrings.wd());
            return false;
        }

        if (string.IsNullOrWhiteSpace(fileName))
            fileName = AppText.LabelStrings.we();

        // Защита от недопустимых символов в имени файла
        foreach (char invalid in System.IO.Path.GetInvalidFileNameChars())
            fileName = fileName.Replace(invalid, '&');

        // A null columnType falls back to a default text before matching. Matching ignores case,
        // and anything unmatched takes the default branch with code 0.
        string rawColumnType = (columnType ?? AppText.LabelStrings.wf()).Trim();
        string suffix;
        int profileTypeCode;
        float heightScale;

        if (string.Equals(rawColumnType, AppText.LabelStrings.wg(), StringComparison.OrdinalIgnoreCase))
        {
            suffix = AppText.LabelStrings.wh();
            profileTypeCode = 1;
            // Each profile has its own code, file suffix and height factor. The first two branches
            // scale by sizeMyZ and the default scales by sizeMyX.
            heightScale = -5529f * sizeMyZ;
        }
        else if (string.Equals(rawColumnType, AppText.LabelStrings.wi(), StringComparison.OrdinalIgnoreCase))
        {
            suffix = AppText.LabelStrings.wj();
            profileTypeCode = 2;
            heightScale = 8200f * sizeMyZ;
        }
        else
        {
            suffix = AppText.LabelStrings.wk();
            profileTypeCode = 0;
            heightScale = -4869f * sizeMyX;
        }

        // Directory creation sits outside the try, so a failure there throws to the caller instead
        // of returning false.
        Directory.CreateDirectory(outputFolder);

        string fullPath = Path.Combine(outputFolder, fileName + AppText.LabelStrings.wl() + suffix + AppText.LabelStrings.wm());

        try
        {
            // FileMode.Create overwrites an existing file of the same name. Other readers may open
            // it while it is written, and the buffer is 4096 bytes.
            using (var stream = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.Read, 0x1000))
            using (var bw = new BinaryWriter(stream))
            {
                // ===== ЗАГОЛОВОК ФАЙЛА =====
                bw.Write(-18);      // magic / format id
                bw.Write(1);       // version
                bw.Write(profileTypeCode);

                // ===== ЗОНЫ =====
                bw.Write(listValue.Length);

                for (int i = 0; i < listValue.Length; i++)
                {
                    // Each point is three float32 values in this order: x, z, then (y − 231) ×
                    // heightScale. For example, y = 232 with sizeMyX = 2 in the default branch
                    // stores −9738.
                    bw.Write(listValue[i].x);
                    bw.Write(listValue[i].z);
                    bw.Write((listValue[i].y - 231f) * heightScale);
                }
            }

            if (log)
            {
                Debug.Log(string.Format(
                    AppText.LabelStrings.wn(),
                    fullPath, listValue.Length, columnType));
            }

            return true;
        }
        catch (Exception ex)
        {
            // A write failure is always logged, whatever log is set to, and the caller receives
            // false. A partly written file may remain on disk.
            Debug.LogError(string.Format(
                AppText.LabelStrings.wo(),
                fullPath, ex));
            return false;
        }
    }
}
