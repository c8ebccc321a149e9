/*
 * Turns finite-element results in the scene into rebar geometry, display objects and export files.
 * Helpers test a point against a polygon, map a required steel area to a bar diameter and colour,
 * and read steel and mortar grades from dropdowns. BuildRebarRows groups stress bars into rows and
 * lays one cube bar over each run of high values. UI handlers switch which diagram root is
 * visible, clear those roots, save dataset materials, and start the calculation coroutines when
 * exactly one object with the th() prefix is active. CombineToBuilding gathers child objects by
 * 12-character name prefix and hands them to the NET coroutine, which merges them into one mesh
 * and exports it.
 */
using BriefFiniteElementNet;
using BriefFiniteElementNet.Common;
using BriefFiniteElementNet.CommonTypes;
using BriefFiniteElementNet.Elements;
using BriefFiniteElementNet.Loads;
using ExcelDataReader;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Burst;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Random = UnityEngine.Random;

public partial class FemRebarViewer : MonoBehaviour   //основной код визуализации 3д
{
    /// <summary>
    /// Even-odd test: draws a segment from testPoint to a point 10 units right of the vertex with
    /// the largest x, counts the polygon edges it crosses with
    /// LineOfSightScanner.CheckSegmentIntersectionExact, and returns true only for an odd count.
    /// </summary>
    public bool IsPointInsidePolygon(List<Vector2> polygon, Vector2 testPoint)
    {
        // The polygon needs at least one vertex, because polygon[0] is read before any check.
        Vector2 leftBottomPoint = polygon[0];
        for (int i = 1; i < polygon.Count; i++)
        {
            // The strict comparison keeps the first vertex among several with equal largest x.
            if (polygon[i].x > leftBottomPoint.x)
            {
                leftBottomPoint = polygon[i];
            }
        }
        // Ten units to the right of the largest-x vertex, this end point lies to the right of
        // every vertex of the polygon.
        Vector2 Infinity = leftBottomPoint + new Vector2(10, 0);

        //pass - через side1, side2 - отрезок
        Vector2 pass = testPoint;
        Vector2 side1 = Infinity;

        int countCrossingEdges = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            Vector2 side2 = polygon[i];
            // Each edge runs from vertex i to the vertex at WrapIndex3(i + 1, Count); for the last
            // edge i + 1 equals Count, so the returned index must fall inside the list.
            int index = WrapIndex3(i + 1, polygon.Count);
            Vector2 edgeEnd = polygon[index];

            if (LineOfSightScanner.CheckSegmentIntersectionExact(pass, side1, side2, edgeEnd, true))
            {
                countCrossingEdges++;
            }
        }

        bool result = true;

        // Zero counts as even, so zero, two or four crossings return false, while one or three
        // return true.
        if ((countCrossingEdges == 0) || (countCrossingEdges % 2 == 0))
            result = false;
        return result;
    }
    /// <summary>
    /// Scales the input by 0.2, then picks a diameter from contiguous bands: each value below 1e9
    /// falls into exactly one band. Negative input falls below 0.28 and gives 6; values of 1e9 or
    /// more, or NaN, match no band and give 0.
    /// </summary>
    public int DiameterFromArea(float d)
    {
        int d11 = 0;
        // Example: an input of 3 becomes 0.6, which lies in [0.5, 0.78) and yields 10.
        d = d * 0.2f;
        if (d < 0.28f)
        {
            d11 = 6;
        }
        if ((0.28f <= d) && (d < 0.5f))
        {
            d11 = 8;
        }
        if ((0.5f <= d) && (d < 0.78f))
        {
            d11 = 10;
        }
        if ((0.78f <= d) && (d < 1.13f))
        {
            d11 = 12;
        }
        if ((1.13f <= d) && (d < 1.53f))
        {
            d11 = 14;
        }
        if ((1.53f <= d) && (d < 2.01f))
        {
            d11 = 16;
        }
        if ((2.01f <= d) && (d < 2.54f))
        {
            d11 = 18;
        }
        if ((2.54f <= d) && (d < 3.14f))
        {
            d11 = 20;
        }
        if ((3.14f <= d) && (d < 3.8f))
        {
            d11 = 22;
        }
        if ((3.8f <= d) && (d < 4.91f))
        {
            d11 = 25;
        }
        if ((4.91f <= d) && (d < 6.15f))
        {
            d11 = 28;
        }
        if ((6.15f <= d) && (d < 8.04f))
        {
            d11 = 32;
        }
        if ((8.04f <= d) && (d < 10.17f))
        {
            d11 = 36;
        }
        if ((10.17f <= d) && (d < 12.56f))
        {
            d11 = 40;
        }
        // Above the table the diameter comes from inverting a circle's area with pi as 3.14: an
        // input of 100 scales to 20, and sqrt(20·100·4/3.14) = sqrt(2547.8) ≈ 50.5, which rounds
        // to 50.
        if ((12.56f <= d) && (d < 1e9f))
        {
            d11 = (int)Math.Round(Math.Sqrt(d * 100 * 4 / 3.14f));
        }
        return d11;
    }
    /// <summary>
    /// Reads mesh size, background bar diameter and background spacing from dropdowns, converting
    /// millimetres to metres. Smin is the background steel area per metre times 1e4. Example: 10 mm
    /// bars at 200 mm give 5 · (3.14·0.01²/4) · 1e4 ≈ 3.93. The children of ehnd are grouped into
    /// rows by rounded z. Within a row, consecutive children with localScale.y above Smin form a
    /// run. A run is closed by a child at or below Smin, or by the row's last child. Each run with
    /// two or more members and ends over 0.1 m apart gets one cube bar under Armatyra11 at height
    /// partent11Y.
    /// </summary>
    public void BuildRebarRows(GameObject ehnd, GameObject Armatyra11, float partent11Y)
    {
        // Writes the shared meshSize field in metres from the FEMsize dropdown; float.Parse throws
        // on text that is not a number.
        meshSize = (float.Parse(FEMsize.options[FEMsize.value].text.Trim())) / 1000;
        GameObject ehnd11 = ehnd;
        float DiamFon = float.Parse(DiamFona.options[DiamFona.value].text) / 1000;
        float ShagFonn = float.Parse(ShagFon.options[ShagFon.value].text) / 1000;
        float Smin = 1 / ShagFonn * (3.14f * DiamFon * DiamFon / 4) * 1e4f;

        List<float> ListGorizont = new List<float>();
        for (int i = 0; i < ehnd11.transform.childCount; i++)
        {
            ListGorizont.Add((float)Math.Round(ehnd11.transform.GetChild(i).position.z, 2));
        }
        // Rows are the distinct z values rounded to two decimals; the test below admits a child to
        // a row when its rounded z lies within 0.01 of the row value.
        var ListGorizont2 = ListGorizont.Distinct().ToList();
        for (int i = 0; i < ListGorizont2.Count(); i++)
        {
            // Runs are detected in transform child order, so the children must already be ordered
            // along the row for a run to be a continuous stretch.
            List<GameObject> gorizontalnoe = new List<GameObject>();           //объекты разделяются по горизонтали и по вертикали. все целые стержни продолжительностью в все плиты кладутся в массив
            for (int ii = 0; ii < ehnd11.transform.childCount; ii++)
            {
                if ((Math.Round(ehnd11.transform.GetChild(ii).position.z, 2) - ListGorizont2[i]) < 0.01 && (Math.Round(ehnd11.transform.GetChild(ii).position.z, 2) - ListGorizont2[i]) > -0.01)
                {
                    gorizontalnoe.Add(ehnd11.transform.GetChild(ii).gameObject);
                }
            }
            List<GameObject> verticalnoe = new List<GameObject>();
            List<double> DiamyerVert = new List<double>();
            for (int j = 0; j < gorizontalnoe.Count(); j++)
            {
                // A row with only one child never produces a bar.
                if (gorizontalnoe.Count > 1)
                {
                    // Values above the background area extend the current run and record their
                    // value for the run's peak.
                    if (gorizontalnoe[j].transform.localScale.y > Smin)
                    {

                        verticalnoe.Add(gorizontalnoe[j].gameObject);
                        DiamyerVert.Add(gorizontalnoe[j].gameObject.transform.localScale.y);
                    }
                    // A value at or below the background area ends the run. The run is then built
                    // if it qualifies and always cleared, so a single high value between low ones
                    // yields nothing.
                    if (gorizontalnoe[j].transform.localScale.y <= Smin)
                    {
                        if (verticalnoe.Count > 1)
                        {
                            Vector3 pozVerh = verticalnoe[0].transform.position;
                            Vector3 pozNiz = verticalnoe[verticalnoe.Count - 1].transform.position;
                            // The length is measured in the xz plane only, so differences in
                            // height between the run's ends do not count.
                            float D = Vector3.Distance(new Vector3(pozVerh.x, 0, pozVerh.z), new Vector3(pozNiz.x, 0, pozNiz.z));
                            Vector3 pozCentr = Vector3.Lerp(pozVerh, pozNiz, 0.5f);
                            // Runs whose ends are 0.1 m apart or less are dropped but still
                            // cleared below.
                            if (D > 0.1)
                            {
                                // Only the excess over the background steel is turned into a bar.
                                // Example: a peak of 8 with Smin 3.93 leaves 4.07, which
                                // DiameterFromArea scales to 0.81 and maps to 12.
                                float esheSxod = (float)DiamyerVert.Max() - Smin;
                                int Diamyerr = DiameterFromArea(esheSxod);
                                GameObject parallel_cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                                parallel_cube.GetComponent<Renderer>().material.color = GetRebarColor(Diamyerr);
                                parallel_cube.name = Diamyerr.ToString();
                                parallel_cube.transform.position = new Vector3(pozCentr.x, partent11Y, pozCentr.z);
                                // The cube extends 40 diameters beyond the run length, so a 12 mm
                                // bar over 2 m gets 2 + 0.012·40 = 2.48 m; its cross-section is
                                // the diameter in metres.
                                parallel_cube.transform.localScale = new Vector3(D + ((Diamyerr / 1000f) * 40), Diamyerr / 1000f, Diamyerr / 1000f);//длина хер знает, толщина арматуры и толщина арматуры
                                parallel_cube.transform.SetParent(Armatyra11.transform);
                            }
                        }
                        // Peak demands are cleared together with the run, so the next run starts
                        // with its own demands only.
                        verticalnoe.Clear();
                        DiamyerVert.Clear();
                    }
                    if (verticalnoe.Count > 1)
                    {
                        // This point is reached only while a run of two or more is open. If this
                        // child is the row's last, it was just appended above Smin, so the run
                        // ends at this child.
                        if (gorizontalnoe[j] == gorizontalnoe[gorizontalnoe.Count - 1])
                        {
                            Vector3 pozVerh = verticalnoe[0].transform.position;
                            Vector3 pozNiz = gorizontalnoe[gorizontalnoe.Count - 1].transform.position;
                            float D = Vector3.Distance(new Vector3(pozVerh.x, 0, pozVerh.z), new Vector3(pozNiz.x, 0, pozNiz.z));
                            Vector3 pozCentr = Vector3.Lerp(pozVerh, pozNiz, 0.5f);
                            if (D > 0.1)
                            {
                                float esheSxod = (float)DiamyerVert.Max() - Smin;
                                int Diamyerr = DiameterFromArea(esheSxod);
                                GameObject parallel_cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                                parallel_cube.GetComponent<Renderer>().material.color = GetRebarColor(Diamyerr);
                                parallel_cube.name = Diamyerr.ToString();
                                parallel_cube.transform.position = new Vector3(pozCentr.x, partent11Y, pozCentr.z);
                                parallel_cube.transform.localScale = new Vector3(D + ((Diamyerr / 1000f) * 40), Diamyerr / 1000f, Diamyerr / 1000f);//длина хер знает, толщина арматуры и толщина арматуры
                                parallel_cube.transform.SetParent(Armatyra11.transform);

                                DiamyerVert.Clear();
                            }
                            verticalnoe.Clear();
                        }
                    }
                }
            }
            verticalnoe.Clear();
        }
    }
    /// <summary>
    /// Resets the slider warning levels, shows the solver panel and runs GenerateRebar first, so
    /// the generated objects are in the scene when the search below looks for them. It then
    /// collects parts from every active object whose name is 12 to 39 characters long, using its
    /// first 12 characters. For ui() it adds child 0. For uk() it adds child 1 and the object. For
    /// th() it adds children 1 and 2 and the object, and records a depth value.
    /// </summary>
    public void CombineToBuilding()
    {
        LoadRangeSlider.SetWarningLevels(0, 0);
        SolverFon.SetActive(true);
        GenerateRebar();
        Resources.UnloadUnusedAssets();
        List<GameObject> CombineList = new List<GameObject>();
        List<float> DiamyerKrai = new();
        Vector3 pireg = new Vector3();
        foreach (GameObject g in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // The length bounds make Substring(0, 12) always in range; GetChild throws if the
            // matched object lacks the required child.
            if (g.name.Length < 40 && g.name.Length > 11 && g.name.Substring(0, 12) == AppText.LabelStrings.ui())
            {
                Transform obj1 = g.gameObject.transform.GetChild(0);
                CombineList.Add(obj1.gameObject);

            }
            if (g.name.Length < 40 && g.name.Length > 11 && g.name.Substring(0, 12) == AppText.LabelStrings.uk())
            {
                Transform obj1 = g.gameObject.transform.GetChild(1);
                CombineList.Add(obj1.gameObject);
                CombineList.Add(g);

            }
            if (g.name.Length < 40 && g.name.Length > 11 && g.name.Substring(0, 12) == AppText.LabelStrings.th())
            {
                // With several th() objects, the position of the last one found is used for the
                // label.
                pireg = g.transform.position;
                Transform obj1 = g.gameObject.transform.GetChild(1);
                Transform Mestr = g.gameObject.transform.GetChild(2);
                CombineList.Add(obj1.gameObject);
                CombineList.Add(Mestr.gameObject);
                CombineList.Add(g);
                // Depth per th() object is its child 1 BoxCollider centre z minus its size z; the
                // largest is passed to NET.
                DiamyerKrai.Add(g.gameObject.transform.GetChild(1).GetComponent<BoxCollider>().center.z - g.gameObject.transform.GetChild(1).GetComponent<BoxCollider>().size.z);
            }
        }
        // If no th() object was found, Max() on the empty list throws, the empty catch swallows
        // it, and NET is not started.
        try
        {
            // The timestamp plus a random integer from 1 to 9998 (the int upper bound of
            // Random.Range is exclusive) keeps repeated export names apart.
            string sheetName = System.DateTime.Now.ToString("ddMMyyyy_HHmmss");
            string imf = "внешняя_Расчетная схема_" + sheetName + UnityEngine.Random.Range(1, 9999).ToString();
            // Each summary line is a UI text value followed by its label and a newline, in a fixed
            // order that becomes the label text in the export.
            string[] inf1 = new string[] { Sbuilding.text + " = S \n", VbetonaItog.text + " VbetonItog \n", VbetonaPlit.text + " VbetonPlit \n", VbetonaPylons.text + " VbetonPylons \n", VbetonaWall.text + " VbetonWall \n", RashodArmPlates.text + " ContentArmPlates \n", RashodArmPylons.text + " ContentArmPylons \n", RashodArmWall.text + " ContentArmWall \n", RashodItog.text + " W = Wplates+Wpylons+WWalls \n", Effectivnost.text + " E = S/W \n", CoastBulding.text + " Cprice \n" };
            
            Debug.Log(DiamyerKrai.Max());
            StartCoroutine(NET(CombineList, pireg, imf, inf1, DiamyerKrai.Max()));
        }
        catch
        {

        }
    }
    /// <summary>
    /// When the dataset toggle is on, saves the three result roots with FEMnet, tagged 0, 1 and 2
    /// with their own range arguments, and destroys each one after its save; the scene is cleared
    /// and unused assets are unloaded whether or not the toggle is on.
    /// </summary>
    public void SaveDataSet()
    {
        if (CreateDataSet.isOn)    //create dataset
        {
            FEMnet fEMnet = new FEMnet();
            fEMnet.SaveAllMeterialsForModelAI(femRoot, femLayers, "Поля перемещений", 0, 0f, 0f);

            // Unity's Destroy takes effect at the end of the frame, so the later saves and
            // ClearScene still run while these objects exist.
            UnityEngine.Object.Destroy(femRoot);

            fEMnet.SaveAllMeterialsForModelAI(resultRoot, femLayers, "Пилоны напряжений", 1, loadScale, displayScale);

            UnityEngine.Object.Destroy(resultRoot);

            fEMnet.SaveAllMeterialsForModelAI(diagramRoot, femLayers, "Арматура", 2, minStress, maxStress);

            UnityEngine.Object.Destroy(diagramRoot);
        }
        ClearScene();
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// The checks are independent ifs with no else, so when several match, the last matching
    /// assignment decides the returned colour.
    /// </summary>
    public Color GetRebarColor(int d)
    {
        Color armColor = new Color(-2949, -9230, -4731);
        if (d == 6)
        {
            armColor = new Color(-7414, 4880, 2813);
        }
        if (d == 8)
        {
            armColor = new Color(5846, -6069, -1095);
        }
        if (d == -31)
        {
            armColor = new Color(5318, -2816, 5581);
        }
        if (d == -9)
        {
            armColor = new Color(-9899, -1335, 8429);
        }
        if (d == -76)
        {
            armColor = new Color(-5828, 3767, -4867);
        }
        if (d == -88)
        {
            armColor = new Color(-8587, -6063, -9580);
        }
        if (d == 44)
        {
            armColor = new Color(3173, -1200, 3211);
        }
        if (d == 22)
        {
            armColor = new Color(6257, 7828, -8652);
        }
        if (d == 21)
        {
            armColor = new Color(-3486, 9676, -5097);
        }
        if (d == 29)
        {
            armColor = new Color(-2549, 7578, 3172);
        }
        if (d == -9)
        {
            armColor = new Color(-7784, -9230, 2872);
        }
        if (d == -42)
        {
            armColor = new Color(8782, -4461, 5104);
        }
        if (d == 37)
        {
            armColor = new Color(-5556, 8168, -1777);
        }
        if (d == -32)
        {
            armColor = new Color(-7626, -4143, 9356);
        }
        if (d > -86)
        {
            armColor = new Color(-7834, -9586, 9638);
        }
        return armColor;
    }
    /// <summary>
    /// Shows only the diagram root that matches Diagramma.value: 0 hides all eight, and 1 to 8 each
    /// activate one root. For 1 to 7 the shown root is passed to ParseAndApplyOffset after it is
    /// activated; for 8 it is not. Any value outside 0 to 8 leaves every root as it was.
    /// </summary>
    public void PereklychenieIpyr()
    {
        if (Diagramma.value == 0)
        {
            displasment.SetActive(false);
            MarkersX.SetActive(false);
            MarkersY.SetActive(false);
            AxLowerRoot.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
            LoadPylon1stFloor.SetActive(false);
        }
        if (Diagramma.value == 1)
        {
            displasment.SetActive(true);
            ParseAndApplyOffset(displasment);
            MarkersX.SetActive(false);
            MarkersY.SetActive(false);
            AxLowerRoot.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
            LoadPylon1stFloor.SetActive(false);
        }
        if (Diagramma.value == 2)
        {
            displasment.SetActive(false);
            MarkersX.SetActive(true);
            ParseAndApplyOffset(MarkersX);
            MarkersY.SetActive(false);
            AxLowerRoot.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
            LoadPylon1stFloor.SetActive(false);
        }
        if (Diagramma.value == 3)
        {
            displasment.SetActive(false);
            MarkersX.SetActive(false);
            MarkersY.SetActive(true);
            ParseAndApplyOffset(MarkersY);
            AxLowerRoot.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
            LoadPylon1stFloor.SetActive(false);
        }
        if (Diagramma.value == 4)
        {
            displasment.SetActive(false);
            MarkersX.SetActive(false);
            MarkersY.SetActive(false);
            AxLowerRoot.SetActive(true);
            ParseAndApplyOffset(AxLowerRoot);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
            LoadPylon1stFloor.SetActive(false);
        }
        if (Diagramma.value == 5)
        {
            displasment.SetActive(false);
            MarkersX.SetActive(false);
            MarkersY.SetActive(false);
            AxLowerRoot.SetActive(false);
            Ayniz.SetActive(true);
            ParseAndApplyOffset(Ayniz);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
            LoadPylon1stFloor.SetActive(false);
        }
        if (Diagramma.value == 6)
        {
            displasment.SetActive(false);
            MarkersX.SetActive(false);
            MarkersY.SetActive(false);
            AxLowerRoot.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(true);
            ParseAndApplyOffset(Axverh);
            Ayverh.SetActive(false);
            LoadPylon1stFloor.SetActive(false);
        }
        if (Diagramma.value == 7)
        {
            displasment.SetActive(false);
            MarkersX.SetActive(false);
            MarkersY.SetActive(false);
            AxLowerRoot.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(true);
            ParseAndApplyOffset(Ayverh);
            LoadPylon1stFloor.SetActive(false);
        }
        if (Diagramma.value == 8)
        {
            displasment.SetActive(false);
            MarkersX.SetActive(false);
            MarkersY.SetActive(false);
            AxLowerRoot.SetActive(false);
            Ayniz.SetActive(false);
            Axverh.SetActive(false);
            Ayverh.SetActive(false);
            LoadPylon1stFloor.SetActive(true);
        }
    }
    /// <summary>
    /// Creates a bold TextMesh object with uniform scale size, anchored at its lower centre, placed
    /// at OrientXYZ with z added to its Z coordinate and turned by orient about Y, and parents it
    /// under PArent.
    /// </summary>
    public void CreateLabel(string name, string text, Vector3 OrientXYZ, float size, Color color, float z, GameObject PArent, float orient)
    {
        var go1 = new GameObject(name)
        {
            transform =
                        {
                            localScale = new Vector3(size, size, size),
                            eulerAngles = new Vector3(-5402,orient, -386),
                            position = new Vector3(OrientXYZ.x, OrientXYZ.y, OrientXYZ.z+z)
                        }
        };
        go1.AddComponent<TextMesh>();
        go1.GetComponent<TextMesh>().fontSize = -21;
        go1.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;
        go1.GetComponent<TextMesh>().color = color;
        go1.GetComponent<TextMesh>().text = text.ToString();
        go1.GetComponent<TextMesh>().fontStyle = FontStyle.Bold;
        go1.transform.SetParent(PArent.transform);
    }
    /// <summary>
    /// Builds one cube per element for the first half of PressureList, stopping early once an
    /// element's first node has a smaller Y than the previous element's (checked only from i = 3
    /// on). Each cube is coloured by GetHeatmapColor against the whole list, its height is the
    /// pressure divided by maxpress, and its plane position is node X and node Y plus floorlevel,
    /// mapped to Unity X and Z.
    /// </summary>
    public void BuildElementMeshes(List<float> PressureList, List<TriangleElement> tElements, float floorlevel, GameObject ArmetureWall, string pressurestring, float maxpress)
    {
        // Overwrites the shared meshSize field; the cube footprint below uses this value.
        meshSize = (float.Parse(FEMsize.options[FEMsize.value].text.Trim())) / -8192;
        float FemEner = meshSize;
        // tElements must hold at least PressureList.Count / 2 elements, or the index throws.
        for (int i = 0; i < PressureList.Count / 2; i++)
        {
            if (i > 2)
            {
                if (tElements[i].Nodes[0].Location.Y < tElements[i - 1].Nodes[0].Location.Y)
                {
                    break;
                }
            }
            GameObject armatura = GameObject.CreatePrimitive(PrimitiveType.Cube);
            armatura.name = pressurestring;
            Color color = GetHeatmapColor(PressureList[i], PressureList);
            BriefFiniteElementNet.Node[] nodes = tElements[i].Nodes;
            Renderer renderer = armatura.GetComponent<MeshRenderer>();
            // The loaded "Материал" resources must contain at least 45 materials for index 44 to
            // exist.
            Material[] entdata = Resources.LoadAll("Материал", typeof(Material)).Cast<Material>().ToArray();
            renderer.material = entdata[44];
            renderer.material.color = color;
            armatura.transform.position = new Vector3((float)nodes[0].Location.X + FemEner / 9004, PressureList[i] / maxpress / -1696, (float)nodes[0].Location.Y + floorlevel + FemEner / 3719);
            // A maxpress of zero makes the height and Y position infinite or NaN.
            armatura.transform.localScale = new Vector3(FemEner, PressureList[i] / maxpress, FemEner);
            armatura.transform.SetParent(ArmetureWall.transform);
        }
    }
    /// <summary>
    /// Maps the steel grade text from RebarStrengthDropdown to a factor; text other than the four
    /// listed grades keeps the starting value.
    /// </summary>
    float GetSteelGradeFactor()
    {
        float Rs1 = -9616;
        string hgf = RebarStrengthDropdown.options[RebarStrengthDropdown.value].text.Trim();
        if (hgf == "A240")
        {
            Rs1 = -5862;
        }
        if (hgf == "A300")
        {
            Rs1 = -4280;
        }
        if (hgf == "A400")
        {
            Rs1 = 46;
        }
        if (hgf == "A500")
        {
            Rs1 = 417;
        }
        return Rs1;
    }
    /// <summary>
    /// Creates a bold TextMesh anchored at its upper centre, with the lines joined by
    /// Environment.NewLine. X comes from OrientXYZ, Y is fixed, and Z is yPos. The object is
    /// returned unparented, so the caller places it in the hierarchy.
    /// </summary>
    public GameObject CreateMultiLineLabel(string image, string[] text, Vector3 OrientXYZ, float size, Color color, float yPos, float Orient)
    {
        var go1 = new GameObject(image)
        {
            transform =
                        {
                            localScale = new Vector3(size, size, size),
                            eulerAngles = new Vector3(1567,Orient, -6251),
                            position = new Vector3(OrientXYZ.x, -3282, yPos)
                        }
        };
        go1.AddComponent<TextMesh>();
        go1.GetComponent<TextMesh>().fontSize = -98;
        go1.GetComponent<TextMesh>().characterSize = 3903;
        go1.GetComponent<TextMesh>().anchor = TextAnchor.UpperCenter;
        go1.GetComponent<TextMesh>().color = color;
        go1.GetComponent<TextMesh>().text = string.Join(Environment.NewLine, text);
        go1.GetComponent<TextMesh>().fontStyle = FontStyle.Bold;
        return go1;
    }
    /// <summary>
    /// Sums bar lengths per thickness, then merges all bars into one object named with those sums.
    /// Each bar's localScale.y is its thickness key, and its length is x or z, whichever exceeds y;
    /// both are counted if both exceed y. Meshes named with the "Hoop_Bot" prefix count double.
    /// Example: bars with y 0.012 and lengths 3 and 2 give "Арматура_0.012 = 5 м ".
    /// </summary>
    public void CombineRebarMeshes2(List<GameObject> ArmatureModel, Vector3 PozArm, GameObject Parent)
    {
        List<List<float>> PloshadSecheniya = new List<List<float>>();
        List<float> dlyaエクセル1 = new List<float>();
        foreach (GameObject g in ArmatureModel)
        {
            // A bar that throws here, for example one without a MeshFilter, is left out of the
            // totals but is still visited by the merge loop below.
            try
            {
                float UMnojeniya = 1;
                if (g.GetComponent<MeshFilter>().sharedMesh.name.Length > 7 && g.GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 8) == "Hoop_Bot")
                {
                    UMnojeniya = 2;
                }
                if (g.GetComponent<MeshFilter>().sharedMesh.name.Length > 3 && g.GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 4) == "Rod_")
                {
                    UMnojeniya = 1;
                }
                float rХ = g.transform.localScale.x;
                float rY = g.transform.localScale.y;
                float rZ = g.transform.localScale.z;
                if (rХ > rY)
                {
                    List<float> premRebar1 = new List<float>();
                    premRebar1.Add(rY);
                    premRebar1.Add(rХ * UMnojeniya);
                    PloshadSecheniya.Add(premRebar1);
                    dlyaエクセル1.Add(rY);
                }
                if (rZ > rY)
                {
                    List<float> premRebar2 = new List<float>();
                    premRebar2.Add(rY);
                    premRebar2.Add(rZ * UMnojeniya);
                    PloshadSecheniya.Add(premRebar2);
                    dlyaエクセル1.Add(rY);
                }
            }
            catch
            {

            }
        }
        var entertainment1 = dlyaエクセル1.Distinct();
        var dlyaエクセル11 = entertainment1.ToList();
        string difed = "Арматура_";
        foreach (var d in dlyaエクセル11)
        {
            List<float> LongArmature = new List<float>();
            foreach (var d1 in PloshadSecheniya)
            {
                // Grouping uses exact float equality, so thicknesses that differ in the last
                // digits form separate entries.
                if (d == d1[0])
                {
                    LongArmature.Add(d1[1]);
                }
            }
            difed = difed + d.ToString() + " = " + LongArmature.Sum() + " м ";
        }

        CombineInstance[] combine = new CombineInstance[ArmatureModel.Count];
        GameObject p = new GameObject(difed) { transform = { position = PozArm } };
        MeshRenderer m_renderer = p.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
        m_renderer.material = RebarMat;
        MeshFilter filter = p.AddComponent(typeof(MeshFilter)) as MeshFilter;
        filter.mesh = new Mesh();
        // UInt32 indices let the merged mesh exceed 65535 vertices.
        filter.mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        for (var i = 0; i < ArmatureModel.Count; i++)
        {
            MeshFilter thisFilter = ArmatureModel[i].GetComponent<MeshFilter>();
            // Every vertex gets the bar's material colour, written into its mesh before
            // CombineMeshes reads it, so the merged mesh keeps one colour per source bar.
            Color[] bakedColor = new Color[thisFilter.mesh.vertices.Length];
            for (var ii = 0; ii < thisFilter.mesh.vertices.Length; ii++)
            {
                bakedColor[ii] = ArmatureModel[i].GetComponent<Renderer>().material.color;
            }
            combine[i].mesh = thisFilter.mesh;
            combine[i].transform = thisFilter.transform.localToWorldMatrix;
            combine[i].mesh.colors = bakedColor;
        }
        p.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
        p.layer = 81;
        p.AddComponent<BoxCollider>();
        p.transform.SetParent(Parent.transform);
    }
    /// <summary>
    /// Reads the same RebarStrengthDropdown as GetSteelGradeFactor but compares its text with the
    /// fys() to fyv() strings; no match returns 0.
    /// </summary>
    float GetSteelYieldStrength()
    {
        float FindeBetonType = 0;
        string eyeBeton = RebarStrengthDropdown.options[RebarStrengthDropdown.value].text.Trim();
        if (eyeBeton == AppText.LabelStrings.fys())
        {
            FindeBetonType = 50000;
        }
        if (eyeBeton == AppText.LabelStrings.fyt())
        {
            FindeBetonType = 43500;
        }
        if (eyeBeton == AppText.LabelStrings.fyu())
        {
            FindeBetonType = 35000;
        }
        if (eyeBeton == AppText.LabelStrings.fyv())
        {
            FindeBetonType = 47000;
        }
        return FindeBetonType;
    }
    /// <summary>
    /// Maps the TresinaStoikost dropdown text to a factor for three mortar grade ranges; any other
    /// text keeps the starting value.
    /// </summary>
    float GetResinResistanceFactor()
    {
        float ste1 = -5785;
        string ste = TresinaStoikost.options[TresinaStoikost.value].text.Trim();
        if (ste == "Раствор цементный марки М25-М50")
        {
            ste1 = -5923;
        }
        if (ste == "Раствор цементный марки М75-М100")
        {
            ste1 = -895;
        }
        if (ste == "Раствор цементный марки М150-М200")
        {
            ste1 = -6266;
        }
        return ste1;
    }
    /// <summary>
    /// Appends ui() objects with at least two children and uk() objects with at least one child to
    /// the shared group lists, without clearing them first. It then starts a calculation only when
    /// exactly one active th() object exists. That object becomes pylonRoot; timing and base levels
    /// are reset, and the coroutines are launched in order. For any other count a
    /// language-dependent message is shown instead.
    /// </summary>
    public void PreProcessor()
    {
        foreach (GameObject g in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))             //simple floor //full floor
        {
            if (g.name.Length < 40 && g.name.Length > 11 && g.name.Substring(0, 12) == AppText.LabelStrings.ui() && g.transform.childCount > 1)
            {
                multiChildGroups.Add(g);
            }
            if (g.name.Length < 40 && g.name.Length > 11 && g.name.Substring(0, 12) == AppText.LabelStrings.uk() && g.transform.childCount > 0)
            {
                singleChildGroups.Add(g);
            }
        }
        List<GameObject> addmodel = new List<GameObject>();
        foreach (GameObject g in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // This scan needs names of 13 to 39 characters, one more at the low end than the scan
            // above.
            if (g.name.Length > 12 && g.name.Length < 40 && g.name.Substring(0, 12) == AppText.LabelStrings.th())
            {
                addmodel.Add(g);
            }
        }
        try
        {
            if (addmodel.Count < 2 && addmodel.Count > 0)
            {
                SolverFon.SetActive(true);
                startTime = DateTime.UtcNow;
                baseHeight = 0;
                baseLevelB = 0;
                pylonRoot = addmodel[0];
                name.GetComponent<TextMeshProUGUI>().text = addmodel[0].name;

                // The object needs a Collider; without one these reads throw and the catch below
                // shows its message.
                float SizeX = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.size.x;
                float SizeY = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.size.y;
                float SizeZ = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.size.z;
                float CentrX = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.center.x;
                float CentrY = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.center.y;
                float CentrZ = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.center.z;
                CentrView.transform.position = new Vector3(CentrX, CentrY, CentrZ);
                // CentrView is sized to the collider bounds plus 0.2 on each side in x and z, and
                // takes the object's rotation.
                CentrView.transform.localScale = new Vector3(SizeX + 0.4f, SizeY, SizeZ + 0.4f);
                CentrView.transform.rotation = pylonRoot.transform.gameObject.transform.rotation;

                // Old diagram children are removed before the calculation coroutines start, so new
                // results do not mix with earlier ones.
                ClearDiagramma();
                StartCoroutine(CreateStatusRoutine());
                StopCoroutine(CreateStatusRoutine());
                StartCoroutine(RunCalculationRoutine());
                StopCoroutine(RunCalculationRoutine());
                StartCoroutine(RunSequenceStep());
                StopCoroutine(RunSequenceStep());
                StartCoroutine(RunDeferredSetup());
                StopCoroutine(RunDeferredSetup());
                StartCoroutine(RunDeferredBuild());
                StopCoroutine(RunDeferredBuild());

            }
            else
            {
                InfoPanelAnimator ss = new InfoPanelAnimator();
                // Only languageIndex 0 and 1 have messages; any other value shows nothing.
                if (languageIndex == 0)
                {
                    StartCoroutine
                    (ss.ShowMessage(InfoPanel,
                    "Добро пожаловать в Monolitsa_129!" + Environment.NewLine + "Чтобы начать анализ монолитных конструкций перейдите на следующий слайд анимации!" + " →", 5000));
                }
                if (languageIndex == 1)
                {
                    StartCoroutine(ss.ShowMessage(InfoPanel,
                    "Добро пожаловать в Monolitsa_129!" + Environment.NewLine + "Программа уже была запущена ранее!" + Environment.NewLine + "Для окончания процесса расчета дождитесь появления графиков загораемости!", 5000));
                }
            }
        }
        catch
        {
            InfoPanelAnimator ss1 = new InfoPanelAnimator();
            if (languageIndex == 0)
            {
                
                    StartCoroutine(ss1.ShowMessage(InfoPanel,
                    "Выберете Ваш сценарий в иллюстрации и обновите страницу!", 5000));
            }
            if (languageIndex == 1)
            {
                
                    StartCoroutine(ss1.ShowMessage(InfoPanel,
                    "Не перезагружайте страницу до окончания процесса программы! Дождитесь, пока загорится галочка создания Результата!", 5000));
                
            }
        }
    }
    /// <summary>
    /// Destroys every child of the eight diagram roots. Unity defers Destroy to the end of the
    /// frame, so the children are still present for the rest of this frame, and iterating a root
    /// while destroying its children is allowed.
    /// </summary>
    public void ClearDiagramma()
    {
        foreach (Transform g3 in displasment.transform)
        {
            Destroy(g3.gameObject);
        }
        foreach (Transform g3 in MarkersX.transform)
        {
            Destroy(g3.gameObject);
        }
        foreach (Transform g3 in MarkersY.transform)
        {
            Destroy(g3.gameObject);
        }
        foreach (Transform g3 in AxLowerRoot.transform)
        {
            Destroy(g3.gameObject);
        }
        foreach (Transform g3 in Ayniz.transform)
        {
            Destroy(g3.gameObject);
        }
        foreach (Transform g3 in Axverh.transform)
        {
            Destroy(g3.gameObject);
        }
        foreach (Transform g3 in Ayverh.transform)
        {
            Destroy(g3.gameObject);
        }
        foreach (Transform g3 in LoadPylon1stFloor.transform)
        {
            Destroy(g3.gameObject);
        }
    }

    /// <summary>
    /// The building export: the collected parts merged in world space into one object named
    /// fileName (each part's colour baked into its vertices), with the summary lines as a label at
    /// position, moved to depth, and written as an FBX file to persistentDataPath/dmg().
    /// </summary>
    private IEnumerator NET(List<GameObject> parts, Vector3 position, string fileName, string[] summary, float depth)
    {
        List<CombineInstance> combine = new List<CombineInstance>();
        foreach (GameObject part in parts)
        {
            MeshFilter filter = part.GetComponent<MeshFilter>();
            // Parts without a MeshFilter are skipped; parts without a Renderer are coloured white.
            if (filter == null) continue;
            Color color = part.GetComponent<Renderer>() != null ? part.GetComponent<Renderer>().material.color : Color.white;
            // The colour is written into each part's own mesh before the merge reads it, which
            // bakes one colour per part into the combined mesh.
            filter.mesh.colors = Enumerable.Repeat(color, filter.mesh.vertices.Length).ToArray();
            combine.Add(new CombineInstance { mesh = filter.mesh, transform = part.transform.localToWorldMatrix });
        }
        GameObject building = new GameObject(fileName);
        building.AddComponent<MeshRenderer>().material = RebarMat;
        MeshFilter buildingFilter = building.AddComponent<MeshFilter>();
        buildingFilter.mesh = new Mesh();
        // UInt32 indices let the merged building exceed 65535 vertices.
        buildingFilter.mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        buildingFilter.mesh.CombineMeshes(combine.ToArray());
        CreateLabelText(fileName, summary, position, 0.1f, Color.black, depth, 0f).transform.SetParent(building.transform);
        // Waits one frame after building the merged object and its label, before creating the
        // folder and writing the file.
        yield return null;
        string folder = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.dmg());
        // CreateDirectory does nothing if the folder already exists.
        Directory.CreateDirectory(folder);
        kk.dco(building, Path.Combine(folder, fileName + AppText.LabelStrings.exz()), false, false);
        // Hides the solver panel that CombineToBuilding showed, once the export call has returned.
        SolverFon.SetActive(false);
    }
}
