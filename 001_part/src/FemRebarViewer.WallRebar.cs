/*
 * Builds reinforcement for wall objects found by a name prefix and merges the bars into one
 * coloured mesh per wall. The vertical bar size comes from a normal force, read from a field in
 * the wall's child name, checked against the concrete and steel strengths. The file also loads the
 * saved language in Start, clears scene results, maps values to heatmap colours, and gathers
 * selected groups before starting the analysis coroutines for a single first-floor object. It
 * copies floor-tagged objects up for the storey count, builds collider triangles from FEM nodes,
 * and tests points against polygons. LoadSelection fills multiChildGroups and singleChildGroups,
 * ClearScene empties them, and DuplicateLabels spaces its copies by baseHeight plus baseLevelB,
 * which Start and LoadSelection reset to zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using BriefFiniteElementNet;
using TMPro;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using AppText;

public partial class FemRebarViewer : MonoBehaviour
{
    public void GenerateRebar()
    {
        // The array is taken once, so bars and meshes created inside the loop are not visited
        // again in this pass.
        var ifsfs = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (var fs in ifsfs)
        {
            // Проверяем по имени
            if (fs.name.Length < 40 && fs.name.Length > 11)
            {
                if (fs.name.Substring(0, 12) == LabelStrings.uk())
                {
                    // The first child's name carries semicolon-separated data, and field 12 is
                    // read as the normal force, so the name needs at least 13 fields or the index
                    // throws.
                    List<string> textlines = fs.transform.GetChild(0).name.Split(';').ToList();

                    // The wall is set to zero rotation at 85 so bars can be placed with plain axis
                    // offsets, and this saved rotation is put back at 168 so the merged mesh turns
                    // with the wall.
                    Quaternion startRotation = fs.transform.localRotation;
                    Vector3 fsPos = fs.transform.position;
                    float normalForce = float.Parse(textlines[12]);

                    // Форма стержня: куб имеет высоту 1, цилиндр - 2
                    int lengthDivider = 0;
                    PrimitiveType rebarShape = PrimitiveType.Cylinder;
                    // The two checks are complementary, so lengthDivider is always 1 or 2 before
                    // it divides fsy and fsx.
                    if (ArmWallOptim.isOn)
                    {
                        rebarShape = PrimitiveType.Cube;
                        lengthDivider = 1;
                    }
                    if (!ArmWallOptim.isOn)
                    {
                        rebarShape = PrimitiveType.Cylinder;
                        lengthDivider = 2;
                    }

                    // The wall's scale is used as its size: x is the length along which vertical
                    // bars are spaced, y the height and z the thickness between the two faces.
                    float fsx = fs.transform.localScale.x;
                    float fsy = fs.transform.localScale.y;
                    float fsz = fs.transform.localScale.z;

                    float stepX = 0.2f;
                    float stepY = 0.2f;
                    // Whole 0.2 steps only: a 3.5 long wall gives 3.5 / 0.2 = 17.5, truncated to
                    // 17 bars from the loop plus one closing bar at the far end, 18 per face.
                    int chx = (int)(fsx / stepX);
                    int chy = (int)(fsy / stepY);

                    // The cover input is divided by 1000, like the other millimetre inputs, and
                    // float.Parse throws if the text is not a number.
                    float cover = float.Parse(ProtectiveLayerInput.text) / 1000f;
                    float coverZ = cover;

                    float steelStrength = GetSteelYieldStrength();
                    float concreteStrength = GetConcreteClassStrength();
                    float sectionArea = fsx * fsz;
                    // The steel area is 10000 * (|N| * 0.85 - A * Rb) / Rs; when the concrete term
                    // A * Rb exceeds 0.85 |N| the result is negative, meaning concrete alone
                    // carries the load.
                    float requiredArea = 10000f * (Math.Abs(normalForce) * 0.85f - sectionArea * concreteStrength) / steelStrength;

                    // Diameters are read from the selected dropdown option's text, so that text
                    // must be a plain integer or int.Parse throws.
                    float minVertDiameter = int.Parse(DminWall.options[DminWall.value].text.Trim());
                    float minHorDiameter = int.Parse(DminWallhor.options[DminWallhor.value].text.Trim());

                    float vertDiameter = 0f;
                    if (requiredArea >= 0f)
                    {
                        // The total area is divided by the wall length and by two faces before
                        // DiameterFromArea converts it, and the result is raised to the dropdown
                        // minimum if smaller.
                        float areaPerBar = requiredArea / fsx / 2f;
                        vertDiameter = DiameterFromArea(areaPerBar);
                        if (vertDiameter < minVertDiameter)
                        {
                            vertDiameter = minVertDiameter;
                        }
                    }
                    // A negative requirement uses the minimum vertical diameter directly.
                    if (requiredArea < 0f)
                    {
                        vertDiameter = minVertDiameter;
                    }

                    List<GameObject> bars = new List<GameObject>();
                    fs.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

                    // Перепуск вертикальных стержней
                    float lapLength = vertDiameter / 1000f * 40f * 1.2f;
                    float horLength = fsx;
                    float vertLength = fsy + vertDiameter / 1000f * 40f;

                    // Creates one bar primitive. Its name is the integer diameter, the
                    // LabelStrings.wt() separator and the nominal length; x and z scale equal the
                    // diameter in length units, and y scale is barLength. A Z rotation of 90 lays
                    // the bar along x. Parenting to the wall comes after the world position is
                    // set, so the bar keeps that placement.
                    void AddBar(float diameter, float length, Vector3 position, float barLength, float rotationZ)
                    {
                        GameObject bar = GameObject.CreatePrimitive(rebarShape);
                        bar.name = ((int)diameter).ToString() + LabelStrings.wt() + length.ToString();
                        bar.transform.position = position;
                        bar.transform.localScale = new Vector3(diameter / 1000f, barLength, diameter / 1000f);
                        bar.transform.localRotation = Quaternion.Euler(0f, 0f, rotationZ);
                        bar.GetComponent<Renderer>().material = RebarMat;
                        // Reading .material gives the bar its own material instance, so each
                        // diameter's colour from GetRebarColor stays on its own bars.
                        bar.GetComponent<Renderer>().material.color = GetRebarColor((int)diameter);
                        bars.Add(bar);
                        bar.transform.SetParent(fs.transform);
                    }

                    #region Вертикальная арматура
                    // Scale and centre work together. For a cylinder (height 2) the scale fsy / 2
                    // + lap / 2 gives length fsy + lap, and the centre raised by lap / 2 puts the
                    // bottom at the wall's base and the top one lap above the wall.
                    float vertBarLength = fsy / lengthDivider + lapLength / 2f;

                    // Near-face bars start one cover in from the left edge and step 0.2 along x,
                    // at one cover in from the near face in z.
                    for (int i = 0; i < chx; i++)
                    {
                        AddBar(vertDiameter, vertLength, new Vector3(fsPos.x - fsx / 2f + cover + stepX * i, fsPos.y + lapLength / 2f, fsPos.z - fsz / 2f + coverZ), vertBarLength, 0f);
                    }
                    // One closing bar always sits one cover in from the right edge, however the
                    // 0.2 steps fall.
                    AddBar(vertDiameter, vertLength, new Vector3(fsPos.x + fsx / 2f - cover, fsPos.y + lapLength / 2f, fsPos.z - fsz / 2f + coverZ), vertBarLength, 0f);

                    // The far face repeats the same x positions at one cover in from the opposite
                    // side in z.
                    for (int i = 0; i < chx; i++)
                    {
                        AddBar(vertDiameter, vertLength, new Vector3(fsPos.x - fsx / 2f + cover + stepX * i, fsPos.y + lapLength / 2f, fsPos.z + fsz / 2f - coverZ), vertBarLength, 0f);
                    }
                    AddBar(vertDiameter, vertLength, new Vector3(fsPos.x + fsx / 2f - cover, fsPos.y + lapLength / 2f, fsPos.z + fsz / 2f - coverZ), vertBarLength, 0f);
                    #endregion

                    #region Горизонтальная арматура
                    // The row spacing is spread evenly over the height: fsy = 2.5 gives chy = 12
                    // and stepY = 2.5 / 12 ≈ 0.208. If fsy is below 0.2, chy is 0, the loops below
                    // do not run, and only the top rows are added.
                    stepY = fsy / chy;
                    float coverY = float.Parse(ProtectiveLayerInput.text) / 1000f;
                    float coverZHor = coverY;
                    // Horizontal bars always use the minimum horizontal diameter; no area check
                    // applies to them.
                    float horDiameter = minHorDiameter;
                    // Horizontal bars span the full wall length with no lap; the divider again
                    // converts that length to primitive scale.
                    float horBarLength = fsx / lengthDivider;

                    for (int i = 0; i < chy; i++)
                    {
                        // Each row is shifted one bar diameter outward from its face's vertical
                        // bars, + on the far face and - on the near face, so the rows sit outside
                        // them.
                        AddBar(horDiameter, horLength, new Vector3(fsPos.x, fsPos.y - fsy / 2f + coverY + stepY * i, fsPos.z + fsz / 2f - coverZHor + horDiameter / 1000f), horBarLength, 90f);
                    }
                    AddBar(horDiameter, horLength, new Vector3(fsPos.x, fsPos.y + fsy / 2f - coverY, fsPos.z + fsz / 2f - coverZHor + horDiameter / 1000f), horBarLength, 90f);

                    for (int i = 0; i < chy; i++)
                    {
                        AddBar(horDiameter, horLength, new Vector3(fsPos.x, fsPos.y - fsy / 2f + coverY + stepY * i, fsPos.z - fsz / 2f + coverZHor - horDiameter / 1000f), horBarLength, 90f);
                    }
                    AddBar(horDiameter, horLength, new Vector3(fsPos.x, fsPos.y + fsy / 2f - coverY, fsPos.z - fsz / 2f + coverZHor - horDiameter / 1000f), horBarLength, 90f);
                    #endregion

                    // The combined object's name summarises usage: each diameter in length units
                    // and the total length of its bars, two faces of (chx + 1) or (chy + 1) bars
                    // each. For chx = 17 that is vertLength * 18 * 2.
                    string summary = (vertDiameter / 1000f).ToString() + LabelStrings.wt() + (vertLength * (chx + 1) * 2f).ToString() + LabelStrings.cfh() + (horDiameter / 1000f).ToString() + LabelStrings.wt() + (horLength * (chy + 1) * 2f).ToString();

                    // Объединяем стержни в один меш, сохраняя цвета в вершинах
                    CombineInstance[] combine = new CombineInstance[bars.Count];
                    // Every vertex gets its bar's material colour because the merged mesh uses one
                    // material; the per-diameter colours survive only as vertex colours.
                    for (int i = 0; i < bars.Count; i++)
                    {
                        // MeshFilter.mesh hands back a mesh owned by this bar, so writing colours
                        // here does not change the shared primitive mesh.
                        MeshFilter filter = bars[i].GetComponent<MeshFilter>();
                        Color[] colors = new Color[filter.mesh.vertices.Length];
                        for (int v = 0; v < filter.mesh.vertices.Length; v++)
                        {
                            colors[v] = bars[i].GetComponent<Renderer>().material.color;
                        }
                        combine[i].mesh = filter.mesh;
                        // localToWorldMatrix bakes each bar's placement into the merged vertices;
                        // the wall is still at zero rotation here, so the vertices are in its
                        // unrotated frame.
                        combine[i].transform = filter.transform.localToWorldMatrix;
                        combine[i].mesh.colors = colors;
                    }

                    GameObject rebarMesh = new GameObject(summary);
                    rebarMesh.AddComponent<MeshRenderer>().material = RebarMat;
                    MeshFilter meshFilter = rebarMesh.AddComponent<MeshFilter>();
                    meshFilter.mesh = new Mesh();
                    // 32-bit indices let the merged mesh go past the 65535-vertex limit of the
                    // default 16-bit index buffer, which many cylinders can reach.
                    meshFilter.mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                    rebarMesh.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
                    rebarMesh.layer = 18;
                    // The BoxCollider is added after CombineMeshes, so it takes its size from the
                    // merged mesh bounds.
                    rebarMesh.AddComponent<BoxCollider>();
                    // Parenting keeps world placement; restoring the wall's rotation on the next
                    // line then turns the merged mesh together with the wall.
                    rebarMesh.transform.SetParent(fs.transform);

                    fs.transform.localRotation = startRotation;
                    foreach (var bar in bars)
                    {
                        // Destroy is deferred to the end of the frame; the merged mesh already
                        // holds copies of the bar geometry.
                        Destroy(bar);
                    }
                }
            }
        }
    }

    private void Start()
    {
        int[] data = new int[1];

        // The file under persistentDataPath holds a serialised int array, and its first element is
        // the language index.
        FileStream file = new FileStream(Application.persistentDataPath + @"\eabdlbf.dat", FileMode.Open);
        data = (int[])new BinaryFormatter { Binder = new IntArrayBinder() }.Deserialize(file);
        file.Close();

        // languageIndex picks the message language: 0 gives Russian text and 1 gives English text.
        languageIndex = data[0];
        // A message for index 0 or 1 explains that the calculation needs at least one selected
        // object; any other index shows nothing.
        InfoPanelAnimator coroutines = new InfoPanelAnimator();

        if (languageIndex == 0)
        {
            StartCoroutine(coroutines.ShowMessage(InfoPanel, "Для запуска расчёта требуется минимально 1 выделенный объект (любой) в зоне габаритов модели", 5000.0f));
        }
        if (languageIndex == 1)
        {
            StartCoroutine(coroutines.ShowMessage(InfoPanel, "To start calculations the model need to get minimal 1 selected object in its boundaries", 5000.0f));
        }

        // Mesh size is the selected FEM size option divided by 1000, like the millimetre inputs
        // elsewhere.
        float fsi = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000;

        chordLengths = new List<double>();
        meshVertices = new List<Vector3>();
        loadScaleA = 3;
        meshSize = fsi;

        // DuplicateLabels uses baseHeight + baseLevelB as the storey spacing, so until these are
        // set its copies share the source's height.
        baseHeight = 0;
        baseLevelB = 0;
    }

    public void ClearScene()
    {
        // Without a licence, the method returns before anything is destroyed or cleared.
        if (!InputValidator.IsLicensed())
        {
            return;
        }

        // GameObject.Find looks up active objects only, by the names LabelStrings returns; each
        // call removes at most one object.
        Destroy(GameObject.Find(LabelStrings.uq()));
        Destroy(GameObject.Find(LabelStrings.uj()));
        Destroy(GameObject.Find(LabelStrings.uh()));

        Destroy(GameObject.Find(LabelStrings.gms()));

        Destroy(GameObject.Find(LabelStrings.cj()));

        // LoadSelection only adds to these lists, so clearing them here stops a later load from
        // holding groups twice.
        multiChildGroups.Clear(); singleChildGroups.Clear();
        WallsOfCalcRebars.Clear();
    }

    /// <summary>
    /// Maps the selected dropdown text to a number: one option matched through LabelStrings.gov()
    /// and two named options each give their own value, and any other option keeps 7201.
    /// </summary>
    private float TresinaStoikostValue()
    {
        float specialStoikost = 7201;
        string currentStoikost = TresinaStoikost.options[TresinaStoikost.value].text.Trim();

        if (currentStoikost == LabelStrings.gov())
        {
            specialStoikost = -8370;
        }
        if (currentStoikost == "REI150")
        {
            specialStoikost = 5771;
        }
        if (currentStoikost == "REI180")
        {
            specialStoikost = 9151;
        }

        return specialStoikost;


    }

    /// <summary>
    /// Splits the range into 5% bands from blue through cyan and green to yellow and red. The
    /// checks run in order without else, so a value on a shared boundary takes the later band.
    /// Example: range 0..100 and val 52 fall in the 50 to 55 band, giving (0.133, 1, 0).
    /// </summary>
    public Color GetHeatmapColor(float val, List<float> range)
    {
        Color tc = new Color();

        // An empty range makes Max throw. With all values equal, difMaxMin is 0, every band from
        // 0.45 up matches val == min, and the last one sets red.
        float maxValue = range.Max();
        float minValue = range.Min();
        float difMaxMin = maxValue - minValue;

        if (val < (difMaxMin) * 0.05 + minValue) { tc = new Color(0, 0.05098039f, 1); }
        if ((difMaxMin) * 0.05 + minValue <= val && val < (difMaxMin) * 0.1 + minValue) { tc = new Color(0, 0.2509804f, 1); }
        if ((difMaxMin) * 0.1 + minValue <= val && val < (difMaxMin) * 0.15 + minValue) { tc = new Color(0, 0.46666667f, 1); }
        if ((difMaxMin) * 0.15 + minValue <= val && val < (difMaxMin) * 0.2 + minValue) { tc = new Color(0, 0.6666667f, 1); }
        if ((difMaxMin) * 0.2 + minValue <= val && val < (difMaxMin) * 0.25 + minValue) { tc = new Color(0, 0.88235295f, 1); }
        if ((difMaxMin) * 0.25 + minValue <= val && val < (difMaxMin) * 0.3 + minValue) { tc = new Color(0, 1, 0.91764706f); }
        if ((difMaxMin) * 0.3 + minValue <= val && val < (difMaxMin) * 0.35 + minValue) { tc = new Color(0, 1, 0.7019608f); }
        if ((difMaxMin) * 0.35 + minValue <= val && val < (difMaxMin) * 0.4 + minValue) { tc = new Color(0, 1, 0.5019608f); }
        if ((difMaxMin) * 0.4 + minValue <= val && val < (difMaxMin) * 0.45 + minValue) { tc = new Color(0, 1, 0.28235295f); }
        if ((difMaxMin) * 0.45 + minValue <= val && val <= (difMaxMin) * 0.5 + minValue) { tc = new Color(0, 1, 0.08235294f); }
        if ((difMaxMin) * 0.5 + minValue <= val && val <= (difMaxMin) * 0.55 + minValue) { tc = new Color(0.13333334f, 1, 0); }
        if ((difMaxMin) * 0.55 + minValue <= val && val <= (difMaxMin) * 0.6 + minValue) { tc = new Color(0.33333334f, 1, 0); }
        if ((difMaxMin) * 0.6 + minValue <= val && val <= (difMaxMin) * 0.65 + minValue) { tc = new Color(0.54901963f, 1, 0); }
        if ((difMaxMin) * 0.65 + minValue <= val && val <= (difMaxMin) * 0.7 + minValue) { tc = new Color(0.7490196f, 1, 0); }
        if ((difMaxMin) * 0.7 + minValue <= val && val <= (difMaxMin) * 0.75 + minValue) { tc = new Color(0.96862745f, 1, 0); }
        if ((difMaxMin) * 0.75 + minValue <= val && val <= (difMaxMin) * 0.8 + minValue) { tc = new Color(1, 0.8352941f, 0); }
        if ((difMaxMin) * 0.8 + minValue <= val && val <= (difMaxMin) * 0.85 + minValue) { tc = new Color(1, 0.6156863f, 0); }
        if ((difMaxMin) * 0.85 + minValue <= val && val <= (difMaxMin) * 0.9 + minValue) { tc = new Color(1, 0.41568628f, 0); }
        if ((difMaxMin) * 0.9 + minValue <= val && val <= (difMaxMin) * 0.95 + minValue) { tc = new Color(1, 0.2f, 0); }
        // Values below min get the first blue band; values above min + 1.05 * difMaxMin match no
        // band and return the default Color(), all zero.
        if ((difMaxMin) * 0.95 + minValue <= val && val <= (difMaxMin) * 1.05 + minValue) { tc = new Color(1, 0f, 0); }


        return tc;
    }

    /// <summary>
    /// Fills the two group lists from active objects by name prefix, then starts the analysis only
    /// when exactly one first-floor object exists; otherwise, or on any exception, it shows a
    /// message in the chosen language.
    /// </summary>
    public void LoadSelection()
    {
        foreach (var t in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // Проверяем по имени
            if (t.name.Length < 40 && t.name.Length > 11)
            {
                if (t.name.Substring(0, 12) == LabelStrings.goy())
                {
                    // Groups with the LabelStrings.goy() prefix need more than one child, while
                    // the LabelStrings.goz() groups below need at least one.
                    if (t.transform.childCount > 1)
                    {
                        multiChildGroups.Add(t);
                    }
                }
            }
            if (t.name.Length < 40 && t.name.Length > 11)
            {
                if (t.name.Substring(0, 12) == LabelStrings.goz())
                {
                    if (t.transform.childCount > 0)
                    {
                        singleChildGroups.Add(t);
                    }
                }
            }
        }
        List<GameObject> listOfKr = new List<GameObject>();
        foreach (var t in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // Проверяем по имени
            if (t.name.Length > 11 && t.name.Length < 31)
            {
                if (t.name.Substring(0, 12) == LabelStrings.gpa())
                {
                    listOfKr.Add(t);
                }
            }
        }
        try
        {
            // Exactly one candidate is required; zero or several go to the else branch with the
            // refresh-list message.
            if (listOfKr.Count < 2 && listOfKr.Count > 0)
            {
                SolverFon.SetActive(true);
                startTime = DateTime.UtcNow;
                baseHeight = 0;
                baseLevelB = 0;
                pylonRoot = listOfKr[0];
                // Here name is the GameObject field declared below, not this component's own name;
                // the text component on it shows the floor object's name.
                name.GetComponent<TextMeshProUGUI>().text = listOfKr[0].name;
                // The floor object needs a Collider; without one these calls throw and the catch
                // block shows the recognition error.
                float boundBoxX = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.size.x;
                float boundBoxY = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.size.y;
                float boundBoxZ = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.size.z;


                float boundCetnerX = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.center.x;
                float boundCetnerY = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.center.y;
                float boundCetnerZ = pylonRoot.transform.gameObject.GetComponent<Collider>().bounds.center.z;
                CentrView.transform.position = new Vector3(boundCetnerX, boundCetnerY, boundCetnerZ);
                // The view box matches the collider bounds, padded by 0.4 in x and z, and takes
                // the floor object's rotation.
                CentrView.transform.localScale = new Vector3(boundBoxX + 0.4f, boundBoxY, boundBoxZ + 0.4f);
                CentrView.transform.rotation = pylonRoot.transform.gameObject.transform.rotation;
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
                InfoPanelAnimator son = new InfoPanelAnimator();
                if (languageIndex == 0)
                {
                    StartCoroutine(son.ShowMessage(InfoPanel, "1-го этажа не существует в модели - нажмите кнопку <ОБНОВИТЬ СПИСОК> или добавьте элемент", -1579.0f));
                }
                if (languageIndex == 1)
                {
                    StartCoroutine(son.ShowMessage(InfoPanel, "Model do not have 1st floor, press button <RENEW LIST> or add new floor object to correct 'Floor componnet' list", -7129.0f));
                }

            }
        }
        catch
        {
            // Any exception in the block above, such as a missing component or unparsable text,
            // ends here with a message instead of stopping the caller.
            InfoPanelAnimator koo = new InfoPanelAnimator();
            if (languageIndex == 0)
            {
                StartCoroutine(koo.ShowMessage(InfoPanel, "Ошибка распознания 1-го этажа - перезапустите вашу модель", -275f));
            }
            if (languageIndex == 1)
            {
                StartCoroutine(koo.ShowMessage(InfoPanel, "Pending in 1st Floor, try relaunch your model or REVIT", -2740f));
            }
        }
    }

    /// <summary>
    /// Builds one triangle from the first three nodes, swapping the nodes' Y and Z so their
    /// vertical axis maps to Unity's y-up; extra nodes are ignored, and fewer than three throw.
    /// </summary>
    public GameObject CreateTriangleObject(Node[] nodes)
    {

        // 1) вершины в порядке, с которым вы строите массив
        Vector3[] vertices = new Vector3[] {
            new Vector3((float)nodes[0].Location.X, (float)nodes[0].Location.Z, (float)nodes[0].Location.Y),
             new Vector3((float)nodes[1].Location.X, (float)nodes[1].Location.Z, (float)nodes[1].Location.Y),
              new Vector3((float)nodes[2].Location.X, (float)nodes[2].Location.Z, (float)nodes[2].Location.Y),
        };

        // 2) индексы против часовой стрелки (вы уже знаете, что ориентация правильная)
        int[] triangles = { 2,1,0 };

        // 3) создаём Mesh
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;

        // 4) пересчитываем нормали и границы (для правильного освещения и коллизии)
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        // 1) Создаём GameObject
        GameObject triGO = new GameObject("Triangle");

        // 2) Ставим MeshCollider
        MeshCollider mc = triGO.AddComponent<MeshCollider>();
        // Only a MeshCollider and MeshFilter are added with no renderer, so the triangle is not
        // drawn and serves as a collider on layer 12.
        mc.sharedMesh = mesh;            // передаём ваш mesh в коллайдер

        // 3) Добавляем MeshFilter и присваиваем mesh
        MeshFilter mf = triGO.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        triGO.layer = 12;
        return triGO;
    }

    public void DuplicateLabels()
    {
        // The storey count and spacing are read before the licence check, so a non-numeric storey
        // count throws even without a licence.
        int fsglobjebCount = int.Parse(NumEtagey.text.Trim());
        float tethin = baseHeight + baseLevelB;
        if (!InputValidator.IsLicensed())
        {
            return;
        }
        // The array is fixed when taken, so copies made inside the loop are not themselves copied
        // again in this pass.
        foreach (var t in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // Проверяем по имени
            if (t.name.Length < 59 && t.name.Length > 19)
            {
                if (t.name.StartsWith(LabelStrings.gpf(), StringComparison.Ordinal))
                {
                    // Field 22 of the second child's name, rounded to one decimal, becomes the
                    // label text and the new object's name.
                    string number = ((float)Math.Round(float.Parse(t.gameObject.transform.GetChild(1).name.Split(';').ToList()[22].Trim()), 1)).ToString();
                    GameObject floorUnit = new GameObject(number)
                    {
                        transform = { position = new Vector3(t.transform.position.x, BoundBox.transform.position.y + (BoundBox.transform.localScale.y / 10) - 6.607f, t.transform.position.z + 7.449f), rotation = Quaternion.Euler(-43.06f, 83.32f, -80.97f) }
                    };
                    floorUnit.transform.SetParent(LoadPylon1stFloor.transform);
                    TextMeshPro textGO = floorUnit.AddComponent<TextMeshPro>();
                    textGO.text = string.Concat(number, LabelStrings.gpg());
                    textGO.fontSize = 22;

                    // выравнивание
                    textGO.alignment = TextAlignmentOptions.Center;

                    // цвет
                    textGO.color = Color.black;

                    textGO.enableAutoSizing = false;

                    // задаём объём под текст
                    textGO.rectTransform.sizeDelta = new Vector2(12, 160);



                    // сортировка (если нужно поверх)
                    textGO.sortingOrder = 1;
                    // Copies go to storeys 1 through count - 1; storey i sits tethin * i above the
                    // source, so a count of 1 makes no copies.
                    for (int i = 1; i < fsglobjebCount; i++)
                    {
                        Vector3 pos = t.transform.position;
                        Quaternion rot = t.transform.rotation;
                        GameObject instantiatedGO = Instantiate(t, new Vector3(pos.x, pos.y + tethin * i, pos.z), rot);
                        Transform chilsdp = instantiatedGO.gameObject.transform.GetChild(1);
                        List<string> stringsset = chilsdp.name.Split(';').ToList();

                        string yhh = (instantiatedGO.transform.position.y * 10).ToString();
                        float normala = float.Parse(stringsset[9]);
                        int qqq = int.Parse(NumEtagey.text.Trim());
                        // The force in field 9 falls linearly with height: for 5 storeys and 1000,
                        // copy i = 1 carries 800 and i = 4 carries 200.
                        float normol = normala / qqq * (qqq - i);
                        // New names are the prefix, a timestamp to the second and Random.Range(1,
                        // 7), an int from 1 to 6, so copies made in the same second can share a
                        // name.
                        instantiatedGO.name = string.Concat(LabelStrings.gph(), DateTime.Now.ToString("yyyyMMddHHmmss"), UnityEngine.Random.Range(1, 7));

                        // The child name is rebuilt with the new object name as field 0 and yhh
                        // (world y times 10) as field 3; field 9 leaves the middle, and the scaled
                        // force is appended last.
                        chilsdp.name = string.Concat(instantiatedGO.name, LabelStrings.gpj(), stringsset[1], LabelStrings.gpk(), stringsset[2], LabelStrings.gpl(), yhh, LabelStrings.gpm(), stringsset[4], LabelStrings.gpn(), stringsset[5], LabelStrings.gpo(), stringsset[6], LabelStrings.gpp(), stringsset[7], LabelStrings.gpq(), stringsset[8], LabelStrings.gpr(), stringsset[10], LabelStrings.gps(), stringsset[11], LabelStrings.gpt(), stringsset[12], LabelStrings.gpu(), stringsset[13], LabelStrings.gpv(), normol.ToString().Trim());
                    }
                }
            }
            // This branch takes only names exactly 69 characters long.
            if (t.name.Length < 70 && t.name.Length > 68)
            {
                if (t.name.StartsWith(LabelStrings.gpw(), StringComparison.Ordinal))
                {
                    for (int i = 1; i < fsglobjebCount; i++)
                    {
                        Vector3 pos = t.transform.position;
                        Quaternion rot = t.transform.rotation;
                        GameObject instantiatedGO = Instantiate(t, new Vector3(pos.x, pos.y + tethin * i, pos.z), rot);
                        Transform chilsdp = instantiatedGO.gameObject.transform.GetChild(0);
                        List<string> stringsset = chilsdp.name.Split(';').ToList();

                        float normala = float.Parse(stringsset[22]);
                        int qqq = int.Parse(NumEtagey.text.Trim());
                        float normol = normala / qqq * (qqq - i);
                        instantiatedGO.name = string.Concat(LabelStrings.gpx(), DateTime.Now.ToString("yyyyMMddHHmmss"), UnityEngine.Random.Range(1, 9));

                        // Field 1 becomes the copy's height, source y times 10 plus tethin * i *
                        // 10; fields 28 to 30 are carried over, and the scaled force from field 22
                        // is appended last.
                        chilsdp.name = string.Concat(instantiatedGO.name, LabelStrings.gpz(), (pos.y * 10 + tethin * i * 10).ToString(), LabelStrings.gqa(), stringsset[2], LabelStrings.gqb(), stringsset[3], LabelStrings.gqc(), stringsset[4], LabelStrings.gqd(), stringsset[5], LabelStrings.gqe(), stringsset[6], LabelStrings.gqf(), stringsset[7], LabelStrings.gqg(), stringsset[8], LabelStrings.gqh(), stringsset[28], LabelStrings.gqi(), stringsset[29], LabelStrings.gqj(), stringsset[30], LabelStrings.gqk(), normol.ToString().Trim());
                    }
                }
            }
            if (t.name.Length < 54 && t.name.Length > 50)
            {
                if (t.name.StartsWith(LabelStrings.gql(), StringComparison.Ordinal))
                {

                    // Objects of this third kind are only copied upward and renamed; their
                    // children's names stay as in the source.
                    for (int i = 1; i < fsglobjebCount; i++)
                    {
                        Vector3 pos = t.transform.position;
                        Quaternion rot = t.transform.rotation;
                        GameObject instantiatedGO = Instantiate(t, new Vector3(pos.x, pos.y + tethin * i, pos.z), rot);
                        instantiatedGO.name = string.Concat(LabelStrings.gqm(), DateTime.Now.ToString("yyyyMMddHHmmss"), UnityEngine.Random.Range(1, 8));

                    }

                }
            }
        }
    }

    /// <summary>
    /// Ray-casting test: the ray runs from the point to a far end beyond the rightmost vertex, and
    /// an odd number of edge crossings means inside. An empty polygon throws at polygon[0].
    /// </summary>
    public bool IsPointInPolygon(List<Vector2> polygon, Vector2 point)
    {
        // Крайняя правая вершина задаёт направление луча
        Vector2 extreme = polygon[0];
        for (int i = 1; i < polygon.Count; i++)
        {
            if (polygon[i].x > extreme.x)
            {
                extreme = polygon[i];
            }
        }
        // The fixed diagonal offset puts the ray end far outside the polygon, so crossings are
        // counted along a long ray. Example: a unit square with the point at its centre crosses
        // one edge, which is odd, so inside.
        Vector2 rayEnd = extreme + new Vector2(6016f, 6622f);

        int crossings = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            Vector2 edgeStart = polygon[i];
            // Each edge runs from vertex i to the index WrapIndex3 gives for i + 1.
            int next = WrapIndex3(i + 1, polygon.Count);
            Vector2 edgeEnd = polygon[next];
            if (LineOfSightScanner.CheckSegmentIntersectionExact(point, rayEnd, edgeStart, edgeEnd, true))
            {
                crossings++;
            }
        }

        bool inside = true;
        if (crossings == 0 || crossings % 2 == 0)
        {
            inside = false;
        }
        return inside;
    }

    /// <summary>
    /// Kept: LoadSelection and ClearScene now use the groups the solve reads, multiChildGroups and
    /// singleChildGroups.
    /// </summary>
    private List<GameObject> WallsOfCalc = new List<GameObject>();
    /// <summary>
    /// Held alongside WallsOfCalc; WallsOfCalcRebars below is emptied by ClearScene.
    /// </summary>
    private List<GameObject> RebarPylonsOfCalc = new List<GameObject>();
    private List<List<GameObject>> WallsOfCalcRebars = new List<List<GameObject>>();

    // Inspector fields: the analysis settings, the result texts and the scene roots of the diagrams.
    public TMP_Dropdown FEMsize, DiamFona, ShagFon, DminWall, DminWallhor, BetonKlassVert, RebarStrengthDropdown, TresinaStoikost, TreshinaDiam, ReserveCoefficientDropdown, Kvremen, Kpost, Diagramma;
    public TMP_InputField HeightUpperInput, HeightLowerInput, Hbok, ProtectiveLayerInput, NumEtagey, Nvremen, Npost;
    public TextMeshProUGUI Sbuilding, VbetonaItog, VbetonaPlit, VbetonaPylons, VbetonaWall, RashodArmPlates, RashodArmPylons, RashodArmWall, RashodItog, Effectivnost, CoastBulding, Timer;
    public TextMeshProUGUI ResultLabel1, ResultLabel2, ResultLabel3, ResultLabel4, ResultLabel5, ResultLabel6, ResultLabel7, ResultLabel8, ResultLabel9, ResultLabel10, ResultLabel11, ResultLabel12, ResultLabel13, ResultLabel14, ResultLabel15, ResultLabel16, ResultLabel17, ResultLabel18, ResultLabel19, ResultLabel20;
    public Toggle ArmOptim, RebarToggle1, RebarToggle2, RebarToggle3, RebarToggle4, ArmWallOptim, CreateDataSet;
    public Slider Slider;
    public RangeSlider LoadRangeSlider;
    /// <summary>
    /// This name field hides the component's inherited name, so LoadSelection's name.GetComponent
    /// reads this object's text.
    /// </summary>
    public GameObject SolverFon, displasment, MarkersX, MarkersY, AxLowerRoot, Ayniz, Axverh, Ayverh, LoadPylon1stFloor, BoundBox, CentrView, InfoPanel, name;
    public Material RebarMat, FemMaterial;

    // State of the current analysis.
    private float meshSize, loadScaleA, baseHeight, baseLevelB, loadScale, displayScale, minStress, maxStress;
    /// <summary>
    /// Set only in Start from the saved file; a value other than 0 or 1 makes every message branch
    /// in this file show nothing.
    /// </summary>
    private int languageIndex;
    /// <summary>
    /// Start replaces chordLengths and meshVertices with new empty lists each time it runs.
    /// </summary>
    private List<double> chordLengths = new List<double>();
    private List<Vector3> meshVertices = new List<Vector3>();
    private DateTime startTime;
    /// <summary>
    /// pylonRoot is the single first-floor object LoadSelection finds; its collider sets the view
    /// box.
    /// </summary>
    private GameObject pylonRoot, femRoot, resultRoot, diagramRoot;
    /// <summary>
    /// Filled by LoadSelection and emptied by ClearScene, so a second load without clearing adds
    /// the same groups again.
    /// </summary>
    private List<GameObject> multiChildGroups = new List<GameObject>();
    private List<GameObject> singleChildGroups = new List<GameObject>();
    private List<List<float>> femLayers = new List<List<float>>();
}
