/*
 * Imports three CSV tables (nodes, elements, rebar), turns them into regular grids of four
 * reinforcement values, and draws each grid as a field of colored 3D boxes under its own container
 * object. RunImport drives the whole path. It reads the grid step from a dropdown, checks the
 * files, loads and combines the tables, fills GridX, GridZ and the four value grids, builds box
 * meshes through BuildDiagrams, optionally builds zones, then shows only the diagram chosen in
 * Diagramma. The scale and opacity sliders act later and rebuild from the stored grids without
 * reading the files again. Box colors come from a cached set of 20 materials whose index is both
 * the color bucket and the mesh submesh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using TMPro;

public partial class LiraTableImporter : MonoBehaviour
{
    // ========== Пути к CSV ==========
    public string NodesPath;
    public string ElementsPath;
    public string RebarPath;

    public TMP_Dropdown Diagramma;
    public GameObject ParentDiagrams;
    public GameObject Diagram1;
    public GameObject Diagram2;
    public GameObject Diagram3;
    public GameObject Diagram4;
    public GameObject Diagram5;
    private GameObject legend5;

    private LiraSingularityPostprocessor.Result lastResult;
    private Material[] layerMaterials;
    private bool hasZoneResult;

    // ========== Zone Marker / Панель маркировки схемы ==========
    public TMP_InputField ZoneDiametersInput, ZoneStepsInput, ZoneCutLengthsInput;
    public TMP_InputField ZoneMaxWidthInput, ZoneGapLengthInput;
    public TMP_InputField ZoneMinLengthInput, ZoneMinWidthInput;
    public TMP_InputField ZoneMaxLengthInput, ZoneMinCellsInput;
    public Toggle ZoneUseCutLengthsToggle, ZoneAutoBuildToggle, ZoneShowLabelsToggle;
    public TMP_InputField ZoneLabelSizeInput; 
    public TMP_InputField ZoneMergeGapInput;

    public TMP_Text SelectedZoneInfoText;
    public bool ZoneDebugLogging;//Debug
    public bool ZoneDebugVerboseCells;

    // ===== Наклон армирования по осям (градусы вокруг вертикали) =====
    public TMP_InputField RebarXAngleInput;
    public TMP_InputField RebarYAngleInput;

    // ==== Маркировка фона: Min-диаметры и шаги по осям X/Y для top/bottom ====
    public TMP_Dropdown BgTopXDiameterDropdown, BgTopXStepDropdown;
    public TMP_Dropdown BgTopYDiameterDropdown, BgTopYStepDropdown;
    public TMP_Dropdown BgBottomXDiameterDropdown, BgBottomXStepDropdown;
    public TMP_Dropdown BgBottomYDiameterDropdown, BgBottomYStepDropdown;

    public Material ZoneMaterialTemplate;
    public Material ZoneErrorMaterialTemplate;
    public Material ZoneLineMaterialTemplate;
    public Material ZoneCutLengthProblemMaterialTemplate;
    public Slider ZoneOpacitySlider;

    public string LastSavedZonesJsonPath;
    // File selection buttons (assign in Inspector).
    public UnityEngine.UI.Button NodesButton;
    public UnityEngine.UI.Button ElementsButton;
    public UnityEngine.UI.Button RebarButton;
    // Colors restored when a CSV is NOT selected yet or its file is missing.
    private Color defaultNodesColor, defaultElementsColor, defaultRebarColor;

    public TMP_Dropdown FEMsize;
    /// <summary>
    /// Negative values are clamped to zero wherever this is used, and zero flattens every box to
    /// the 0.001 minimum height.
    /// </summary>
    public float RebarScale = 1.0f;           // множитель высоты столбиков армирования
    // Слайдер Scale на панели Маркировщика: задаётся в инспекторе, значение читается
    // в RunImport(). При изменении вручную обновляет RebarScale в реальном времени.
    public UnityEngine.UI.Slider RebarScaleSlider;
    /// <summary>
    /// The bottom face of every box sits at this height; box centers are raised by half their own
    /// height above it.
    /// </summary>
    public float BaseElevationMeters = 2.0f;
    public Material BoxMaterial;             // опционально: материал столбиков

    public bool DestroyOnClear = true;
    public GameObject BoxPrefab;

    public RebarMerger LayerMeshCombiner;

    public float CameraTopDownYaw = 180f;
    private Coroutine pendingCoroutine;

    // === опорная сетка для объёмных столбиков ===
    public double[] GridX, GridZ;
    public double[,] GridAsxTop, GridAsyTop, GridAsxBot, GridAsyBot;
    private GameObject diagramsRoot;
    private const string rebarFieldRootName = "RebarFieldRoot";
    private GameObject legendRoot, legend1, legend2, legend3, legend4;
    private Material materialSlot1, materialSlot2, materialSlot3, materialSlot4, materialSlot5, materialSlot6, materialSlot7, materialSlot8;
    private double cachedMetric1, cachedMetric2, cachedMetric3, cachedMetric4, cachedMetric5, cachedMetric6;
    private int cachedCount1, cachedCount2;
    private ZoneMarker pendingSelection;
    /// <summary>
    /// Written into the label size field whenever that field is empty.
    /// </summary>
    private const float DefaultLabelSize = 15f;
    private const float unitScale = 1f;

    // Поля суммарной арматуры (TEXT)
    public TextMeshProUGUI LegendLabel1, LegendLabel2, LegendLabel3, LegendLabel4, LegendLabel5, LegendLabel6, LegendLabel7, LegendLabel8, LegendLabel9, LegendLabel10, LegendLabel11, LegendLabel12, LegendLabel13, LegendLabel14, LegendLabel15, LegendLabel16, LegendLabel17, LegendLabel18, LegendLabel19, LegendLabel20;

    // Единая палитра
    Material[] boxMaterials;

    private Coroutine activeCoroutine;

    /// <summary>
    /// Read-only view of rebarZones for callers outside this class.
    /// </summary>
    public IReadOnlyList<RebarZoneData> Zones => rebarZones;

    private void Awake()
    {
        ApplyLabelSizeDefault();
        // The designer colors are captured before RefreshImportButtons overwrites them, so a
        // button whose file later goes missing can return to its original color.
        if (NodesButton) if (NodesButton.image) defaultNodesColor = NodesButton.image.color;
        if (ElementsButton) if (ElementsButton.image) defaultElementsColor = ElementsButton.image.color;
        if (RebarButton) if (RebarButton.image) defaultRebarColor = RebarButton.image.color;
        RefreshImportButtons();
        ApplyOpacitySettings();
        ApplyRebarScaleSettings(); 
    }

    /// <summary>
    /// Removes the listeners added by ApplyOpacitySettings and ApplyRebarScaleSettings so the
    /// sliders stop calling into this component after it is gone.
    /// </summary>
    private void OnDestroy()
    {
        if (ZoneOpacitySlider != null)
            ZoneOpacitySlider.onValueChanged.RemoveListener(OnOpacityChanged);
        if (RebarScaleSlider != null)
            RebarScaleSlider.onValueChanged.RemoveListener(OnRebarScaleChanged);
    }

    private void ApplyRebarScaleSettings()
    {
        if (RebarScaleSlider == null) return;
        RebarScale = Mathf.Max(0f, RebarScale);
        RebarScaleSlider.wholeNumbers = false;
        // Removing before adding keeps exactly one subscription even though RunImport calls this
        // on every import. SetValueWithoutNotify moves the handle without firing
        // OnRebarScaleChanged, which would otherwise rebuild every diagram just for syncing.
        RebarScaleSlider.onValueChanged.RemoveListener(OnRebarScaleChanged);
        RebarScaleSlider.SetValueWithoutNotify(RebarScale);
        RebarScaleSlider.onValueChanged.AddListener(OnRebarScaleChanged);
    }

    private void OnRebarScaleChanged(float v)
    {
        // Слайдер ставит RebarScale в реальном времени. Кнопу Генерировать жать НЕ надо:
        // просто просим текущие слои переиграть с новым масштабом.
        RebarScale = Mathf.Max(0f, v);
        // Without grids there is nothing to redraw yet; the new scale is simply kept, and
        // RunImport reads the slider again anyway.
        if (GridX == null || GridZ == null || GridAsxTop == null) return;
        // Rebuilds from the stored grids, so moving the slider never rereads the CSV files; zones
        // are rebuilt only when some already exist.
        BuildDiagrams();
        if (rebarZones != null && rebarZones.Count > 0)
            BuildZones();
    }

    /// <summary>
    /// OnValidate runs in the editor when inspector values change, so the label size field is
    /// filled even outside play mode.
    /// </summary>
    private void OnValidate()
    {
        ApplyLabelSizeDefault();
    }

    // Если поле размера подписи пустое — подставляем значение по умолчанию
    private void ApplyLabelSizeDefault()
    {
        if (ZoneLabelSizeInput != null && string.IsNullOrWhiteSpace(ZoneLabelSizeInput.text))
            ZoneLabelSizeInput.text = DefaultLabelSize.ToString(CultureInfo.InvariantCulture);
    }

    // ---------- Zone opacity slider support ----------
    private void ApplyOpacitySettings()
    {
        if (ZoneOpacitySlider == null) return;
        ZoneOpacity = Mathf.Clamp01(ZoneOpacity);
        ZoneOpacitySlider.minValue = 0f;
        ZoneOpacitySlider.maxValue = 1f;
        ZoneOpacitySlider.wholeNumbers = false;
        ZoneOpacitySlider.onValueChanged.RemoveListener(OnOpacityChanged);
        ZoneOpacitySlider.SetValueWithoutNotify(ZoneOpacity);
        ZoneOpacitySlider.onValueChanged.AddListener(OnOpacityChanged);
    }

    private void OnOpacityChanged(float v)
    {
        // Clamp01 keeps the value in range, e.g. 1.3 becomes 1 and -0.2 becomes 0.
        ZoneOpacity = Mathf.Clamp01(v);
        ClampOpacityAndApply(); // пересобрать подложки с новым цветом
    }
    // Кнопка (на UI или ПКМ): полная перестройка + (по желанию) первичная разметка
    public void RunImport()
    {
        // Summary, messages and the pending selection are cleared up front, so info from a
        // previous run is gone even if this run fails early.
        ResetSummaryValues();
        ClearMessages();
        pendingSelection = null;
        RefreshSelectedZoneInfo();
        try
        {
            // Шаг сетки читаем из Dropdown (мм).
            {
                // The dropdown text is a step in millimeters, e.g. "250" gives StepMeters 0.25.
                // The parse sits inside the try, so non-numeric text ends in the catch message
                // like any other failure.
                string StepDay = FEMsize.options[FEMsize.value].text;
                StepMeters = double.Parse(StepDay.Trim()) / 1000.0;
            }
            // All three files are checked before ClearAll runs, so a missing path leaves the
            // previous scene untouched.
            if (string.IsNullOrEmpty(NodesPath) || !File.Exists(NodesPath))
                throw new Exception(AppText.LabelStrings.cbr());
            if (string.IsNullOrEmpty(ElementsPath) || !File.Exists(ElementsPath))
                throw new Exception(AppText.LabelStrings.cbs());
            if (string.IsNullOrEmpty(RebarPath) || !File.Exists(RebarPath))
                throw new Exception(AppText.LabelStrings.cbt());

            // Слайдер Scale — источник RebarScale при импорте.
            if (RebarScaleSlider != null) RebarScale = RebarScaleSlider.value;
            ApplyRebarScaleSettings();
            debugOutputEnabled = DebugVerbose;
            ClearAll();
            ResetSummaryValues();
            ClearMessages();

            // таблица нод
            var nodes = LoadNodes(NodesPath);
            // таблица элементов
            var elems = LoadElements(ElementsPath);
            // таблица Rebar4
            var rebars = LoadRebar4(RebarPath);

            // The three tables are combined into records; element centers and ids come back
            // alongside and are kept in ElemCentersXZ and ElemIds.
            var recs = BuildRecsFromRebar(elems, nodes, rebars,
                                          out var elemCenters, out var eids);
            ElemCentersXZ = elemCenters;
            ElemIds = eids;

            // No records means no grid can be built, so the run stops here with a message.
            if (recs.Count == 0)
                throw new Exception(AppText.LabelStrings.cbu());

            // Fills the axis arrays and the four value grids on the StepMeters spacing; every
            // later draw, including the scale slider rebuild, reads these fields.
            BuildGrids(recs, StepMeters,
                                    out GridX, out GridZ,
                                    out GridAsxTop, out GridAsyTop,
                                    out GridAsxBot, out GridAsyBot);

            LogInfo(string.Format(AppText.LabelStrings.cbv(), GridX.Length, GridZ.Length, recs.Count, StepMeters));

            //3-D столбики
            BuildDiagrams();
            // Zones are built automatically when the toggle is missing or on; otherwise only the
            // boxes are drawn.
            if (ZoneAutoBuildToggle == null || ZoneAutoBuildToggle.isOn)
            {
                BuildZones();
            }
            
            // BuildDiagrams leaves every container active, so this call narrows the view back to
            // the selection in Diagramma.
            PereklychenieIpyr();
        }
        catch (Exception ex)
        {
            // Every exception ends up both in the on-screen message list and in the Unity console
            // with its stack trace; nothing is rethrown.
            string Msg = AppText.LabelStrings.cbw() + ex.Message;
            // Ошибка построения маркировки показывается в Маркировщике.
            AddMessage(Msg, false);
            RefreshSelectedZoneInfo();
            UnityEngine.Debug.LogError(AppText.LabelStrings.cbx() + ex.Message + AppText.LabelStrings.wb() + ex.StackTrace, this);
        }
    }
    // Выбор CSV-файла для поля (nodes / elements / rebar).
    public void PickCsvFile(string Kam)
    {
        string БАЗОВЫЙПУТЬ = OpenSave.OpenFileWithExtensions(AppText.LabelStrings.cby());
        // An empty result, such as a cancelled dialog, changes nothing.
        if (!string.IsNullOrEmpty(БАЗОВЫЙПУТЬ))
        {
            // The key is compared in lower case against known field names, and the rebar path
            // accepts two keys. An unknown key logs a warning and returns before
            // RefreshImportButtons, leaving all paths unchanged.
            string k = Kam.ToLowerInvariant();
            if (k == AppText.LabelStrings.cbz()) NodesPath = БАЗОВЫЙПУТЬ;
            else if (k == AppText.LabelStrings.cca()) ElementsPath = БАЗОВЫЙПУТЬ;
            else if (k == AppText.LabelStrings.ccb() || k == AppText.LabelStrings.ccc()) RebarPath = БАЗОВЫЙПУТЬ;
            else
            {
                UnityEngine.Debug.LogWarning(AppText.LabelStrings.ccd() + Kam);
                return;
            }
            UnityEngine.Debug.Log(AppText.LabelStrings.cce() + Kam + AppText.LabelStrings.ccf() + БАЗОВЫЙПУТЬ);
            RefreshImportButtons();
        }
    }

    // === helpers for UI ===
    public void PickNodesCsv() { PickCsvFile(AppText.LabelStrings.cbz()); }
    public void PickElementsCsv() { PickCsvFile(AppText.LabelStrings.cca()); }
    public void PickRebarCsv() { PickCsvFile(AppText.LabelStrings.ccb()); }

    // Цвет кнопки по факту файла (зелёный OK / нейтральный). Вызывается после выбора и в Awake.
    private void RefreshImportButtons()
    {
        // A button shows OkColor only while its path is set and the file exists at this moment;
        // otherwise it returns to the color captured in Awake.
        if (NodesButton != null && NodesButton.image != null)
            NodesButton.image.color = (!string.IsNullOrEmpty(NodesPath) && File.Exists(NodesPath)) ? OkColor : defaultNodesColor;
        if (ElementsButton != null && ElementsButton.image != null)
            ElementsButton.image.color = (!string.IsNullOrEmpty(ElementsPath) && File.Exists(ElementsPath)) ? OkColor : defaultElementsColor;
        if (RebarButton != null && RebarButton.image != null)
            RebarButton.image.color = (!string.IsNullOrEmpty(RebarPath) && File.Exists(RebarPath)) ? OkColor : defaultRebarColor;
    }
    //--------Переключение отображаемой диаграммы по Diagramma
    public void PereklychenieIpyr()
    {
        if (Diagramma == null) return;
        // Локальные ссылки для активной категории
        GameObject AsRootActive = null;
        GameObject RebarRootActive = null;

        // a1) Отключаем только CSV-панели
        if (Diagram1) Diagram1.SetActive(false);
        if (Diagram2) Diagram2.SetActive(false);
        if (Diagram3) Diagram3.SetActive(false);
        if (Diagram4) Diagram4.SetActive(false);
        if (Diagram5) Diagram5.SetActive(false);

        // a2) Отключаем слои арматуры
        if (legend1) legend1.SetActive(false);
        if (legend2) legend2.SetActive(false);
        if (legend3) legend3.SetActive(false);
        if (legend4) legend4.SetActive(false);
        if (legend5) legend5.SetActive(false);

        switch (Diagramma.value)
        {
            // Value 0 turns the 3D view off and blanks all twenty summary labels, so each of them
            // must be assigned in the inspector.
            case 0:
                // Выключили 3D — чистим итоги
                LegendLabel1.text = AppText.LabelStrings.wt(); LegendLabel2.text = AppText.LabelStrings.wt(); LegendLabel3.text = AppText.LabelStrings.wt(); LegendLabel4.text = AppText.LabelStrings.wt();
                LegendLabel5.text = AppText.LabelStrings.wt(); LegendLabel6.text = AppText.LabelStrings.wt(); LegendLabel7.text = AppText.LabelStrings.wt(); LegendLabel8.text = AppText.LabelStrings.wt();
                LegendLabel9.text = AppText.LabelStrings.wt(); LegendLabel10.text = AppText.LabelStrings.wt(); LegendLabel11.text = AppText.LabelStrings.wt(); LegendLabel12.text = AppText.LabelStrings.wt();
                LegendLabel13.text = AppText.LabelStrings.wt(); LegendLabel14.text = AppText.LabelStrings.wt(); LegendLabel15.text = AppText.LabelStrings.wt(); LegendLabel16.text = AppText.LabelStrings.wt();
                LegendLabel17.text = AppText.LabelStrings.wt(); LegendLabel18.text = AppText.LabelStrings.wt(); LegendLabel19.text = AppText.LabelStrings.wt(); LegendLabel20.text = AppText.LabelStrings.wt();
                break;

            // Values 1 to 4 show the containers that BuildDiagrams filled from GridAsxBot,
            // GridAsxTop, GridAsyBot and GridAsyTop in that order. RevealDiagram runs as a
            // coroutine, so its effect spreads over later frames.
            case 1:
                if (Diagram1)
                {
                    Diagram1.SetActive(true);
                    StartCoroutine(RevealDiagram(Diagram1));
                    AsRootActive = Diagram1;
                }
                if (legend1) { legend1.SetActive(true); RebarRootActive = legend1; }
                break;

            case 2:
                if (Diagram2)
                {
                    Diagram2.SetActive(true);
                    StartCoroutine(RevealDiagram(Diagram2));
                    AsRootActive = Diagram2;
                }
                if (legend2) { legend2.SetActive(true); RebarRootActive = legend2; }
                break;

            case 3:
                if (Diagram3)
                {
                    Diagram3.SetActive(true);
                    StartCoroutine(RevealDiagram(Diagram3));
                    AsRootActive = Diagram3;
                }
                if (legend3) { legend3.SetActive(true); RebarRootActive = legend3; }
                break;

            case 4:
                if (Diagram4)
                {
                    Diagram4.SetActive(true);
                    StartCoroutine(RevealDiagram(Diagram4));
                    AsRootActive = Diagram4;
                }
                if (legend4) { legend4.SetActive(true); RebarRootActive = legend4; }
                break;

            case 5:
                // Diagram5 is never filled by BuildDiagrams; its content comes from
                // ShowCombinedDiagram instead.
                if (Diagram5)
                {
                    Diagram5.SetActive(true);
                    ShowCombinedDiagram();
                    AsRootActive = Diagram5;
                }
                if (legend5) { legend5.SetActive(true); RebarRootActive = legend5; }
                break;
        }
        // Summary labels are recomputed from the roots activated above; a value with no matching
        // case passes two null roots.
        if (Diagramma.value != 0)
            UpdateSummaryLabels(AsRootActive, RebarRootActive);
    }

    // Построение 3D-диаграмм армирования по сетке.
    public void BuildDiagrams()
    {
        // Only GridX, GridZ and GridAsxTop are checked here. The other three grids go to
        // BuildDiagramMesh, which skips any that is null.
        if (GridX == null || GridZ == null || GridAsxTop == null)
        {
            LogWarning(AppText.LabelStrings.ccg());
            return;
        }

        // Containers are parented and activated before drawing; PereklychenieIpyr hides the
        // unselected ones afterwards.
        PrepareDiagramParents();
        // Without ParentDiagrams, a fresh root object is created on each call.
        diagramsRoot = ParentDiagrams != null ? ParentDiagrams : new GameObject(AppText.LabelStrings.cch());

        EnsureBoxMaterials();
        BuildDiagramMesh(GridAsxBot, Diagram1);
        BuildDiagramMesh(GridAsxTop, Diagram2);
        BuildDiagramMesh(GridAsyBot, Diagram3);
        BuildDiagramMesh(GridAsyTop, Diagram4);
    }

    // Привязывает контейнеры диаграмм к ParentDiagrams и включает их.
    private void PrepareDiagramParents()
    {
        // Passing false to SetParent keeps local position, rotation and scale, so containers
        // follow the parent's placement. With no ParentDiagrams they move to the scene root.
        Transform Tro = ParentDiagrams != null ? ParentDiagrams.transform : null;
        if (Diagram1 != null) { Diagram1.transform.SetParent(Tro, false); Diagram1.SetActive(true); }
        if (Diagram2 != null) { Diagram2.transform.SetParent(Tro, false); Diagram2.SetActive(true); }
        if (Diagram3 != null) { Diagram3.transform.SetParent(Tro, false); Diagram3.SetActive(true); }
        if (Diagram4 != null) { Diagram4.transform.SetParent(Tro, false); Diagram4.SetActive(true); }
        if (Diagram5 != null) { Diagram5.transform.SetParent(Tro, false); Diagram5.SetActive(true); }

        // EnsureRebarLayerRoots is called before legend1 to legend4 are activated; legend5 is left
        // as it is here.
        EnsureRebarLayerRoots();
        if (legend1 != null) legend1.SetActive(true);
        if (legend2 != null) legend2.SetActive(true);
        if (legend3 != null) legend3.SetActive(true);
        if (legend4 != null) legend4.SetActive(true);
    }

    // ===================== БОКСы (вместо DrawText) =====================

    private void EnsureBoxMaterials()
    {
        // 20 цветов палитры.
        if (boxMaterials != null && boxMaterials.Length == 20) return;
        // The cache is reused once it holds 20 materials, so new materials are not created on
        // every draw. Index i of boxMaterials is color bucket i and submesh i of every diagram
        // mesh.
        boxMaterials = new Material[20];
        // With BoxMaterial assigned, each slot is a copy of it with its own color; without it a
        // shader is looked up by name. heatPalette must provide at least 20 colors.
        Shader VahgaBaseline = BoxMaterial != null ? BoxMaterial.shader : Shader.Find(AppText.LabelStrings.vy());
        for (int i = 0; i < 20; i++)
        {
            Material m = BoxMaterial != null ? new Material(BoxMaterial) : new Material(VahgaBaseline);
            m.color = heatPalette[i];
            boxMaterials[i] = m;
        }
    }

    /// <summary>
    /// Splits [min, max] into 20 equal buckets. Example: min 0, max 10, v 5 gives floor(5 / 10 *
    /// 20) = 10; v 10 gives 20, clamped to 19; values below min clamp to 0. The 1e-6 floor on the
    /// range prevents division by zero when min equals max.
    /// </summary>
    private static int GetColorBucket(float v, float min, float max)
    {
        float d = Mathf.Max(1e-6f, max - min);
        return Mathf.Clamp((int)Mathf.Floor((v - min) / d * 20f), 0, 19);
    }
    /// <summary>
    /// Uses the min and max of the whole list, so the list must be non-empty: Enumerable.Min and
    /// Max throw InvalidOperationException on an empty sequence.
    /// </summary>
    public Color GetBucketColor(float v, List<float> list)
    {
        float min = list.Min(), max = list.Max();
        return heatPalette[GetColorBucket(v, min, max)];
    }

    // ===================== 3D ПОСТРОЕНИЕ =====================
    private void BuildDiagramMesh(double[,] mat, GameObject Olli)
    {
        // A missing container or grid is skipped silently.
        if (Olli == null || mat == null) return;

        // This first pass gathers the range and count over non-NaN cells only, so NaN holes affect
        // neither the color scale nor the buffer sizes.
        int CountX = mat.GetLength(0);
        int CountZ = mat.GetLength(1);

        // minMax
        float minVal = float.PositiveInfinity;
        float maxVal = float.NegativeInfinity;
        int validCount = 0;

        for (int i = 0; i < CountX; i++)
        {
            for (int j = 0; j < CountZ; j++)
            {
                double val = mat[i, j];
                if (double.IsNaN(val)) continue;
                float fv = (float)val;
                if (fv < minVal) minVal = fv;
                if (fv > maxVal) maxVal = fv;
                validCount++;
            }
        }

        Olli.transform.SetParent(ParentDiagrams != null ? ParentDiagrams.transform : null, false);
        // ClearMesh destroys the previous mesh and child objects, including the old value label,
        // before a new mesh is assigned. Repeated rebuilds from the scale slider therefore do not
        // pile up meshes.
        ClearMesh(Olli);
        MeshFilter BadFilter = Olli.GetComponent<MeshFilter>();
        if (BadFilter == null) BadFilter = Olli.AddComponent<MeshFilter>();
        MeshRenderer BadRend = Olli.GetComponent<MeshRenderer>();
        if (BadRend == null) BadRend = Olli.AddComponent<MeshRenderer>();

        // A grid of only NaN cells leaves the container with no mesh and a disabled renderer, plus
        // a warning.
        if (!float.IsFinite(minVal) || validCount == 0)
        {
            BadFilter.sharedMesh = null;
            BadRend.sharedMaterials = Array.Empty<Material>();
            BadRend.enabled = false;
            LogWarning(Olli.name + AppText.LabelStrings.cci());
            return;
        }

        // Equal min and max are widened by 1e-6 so the range is never zero; every cell then falls
        // into bucket 0.
        if (Mathf.Approximately(maxVal, minVal)) maxVal = minVal + 1e-6f;
        EnsureBoxMaterials();

        float Devocka = (float)StepMeters;
        float Parno = BaseElevationMeters;
        float RebarScaleSafe = Mathf.Max(0f, RebarScale);
        var vertices = new List<Vector3>(validCount * 24);
        var normals = new List<Vector3>(validCount * 24);
        var uvs = new List<Vector2>(validCount * 24);
        // Falls back to 20 slots if no materials exist. Each slot's triangle list becomes one
        // submesh, and each box goes wholly into the list of its color.
        int palette = boxMaterials != null ? boxMaterials.Length : 20;
        var trianglesByPalette = new List<int>[palette];
        // Capacity guesses assume 24 vertices and 36 indices per box, spread evenly over the
        // slots.
        for (int p = 0; p < palette; p++) trianglesByPalette[p] = new List<int>(Mathf.Max(32, validCount * 36 / palette + 32));

        for (int i = 0; i < CountX; i++)
        {
            for (int j = 0; j < CountZ; j++)
            {
                double val = mat[i, j];
                if (double.IsNaN(val)) continue;
                float v = (float)val;
                // Height is value times scale, and zero or negative results become 0.001 so every
                // valid cell still shows a thin box. Example: v 2, scale 1.5 and
                // BaseElevationMeters 2 give h 3 and center y 3.5, so the box spans 2 to 5.
                float h = v * RebarScaleSafe;
                if (h <= 0f) h = 0.001f;

                float cx = (float)GridX[i];
                float cz = (float)GridZ[j];
                float y = Parno + h * 0.5f; // низ столбика на уровне BaseElevationMeters
                int colorIndex = GetColorBucket(v, minVal, maxVal);
                if (colorIndex < 0) colorIndex = 0;
                if (colorIndex >= trianglesByPalette.Length) colorIndex = trianglesByPalette.Length - 1;

                // The box footprint is a StepMeters square centered on GridX[i], GridZ[j], so
                // boxes on neighboring grid cells touch.
                AddBoxFaces(new Vector3(cx, y, cz), new Vector3(Devocka, h, Devocka), vertices, normals, uvs, trianglesByPalette[colorIndex]);
            }
        }

        var mesh = new Mesh();
        mesh.name = Olli.name + AppText.LabelStrings.ccj();
        // 32-bit indices are needed because each box adds 24 vertices; 16-bit indices cap a mesh
        // at 65,535 vertices, about 2,730 boxes.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        // Submesh p is drawn with boxMaterials[p], so the triangle lists and the materials must
        // keep the same length and order.
        mesh.subMeshCount = trianglesByPalette.Length;
        for (int p = 0; p < trianglesByPalette.Length; p++)
            mesh.SetTriangles(trianglesByPalette[p], p, true);
        mesh.RecalculateBounds();

        BadFilter.sharedMesh = mesh;
        BadRend.sharedMaterials = boxMaterials;
        BadRend.enabled = true;
        // Runs after ClearMesh has removed the old children, so the container holds a single range
        // label.
        AddValueLabel(Olli, minVal, maxVal);

        LogInfo(string.Format(AppText.LabelStrings.cck(), Olli.name, validCount, FormatValueRange(minVal, maxVal)));
    }

    /// <summary>
    /// Builds an axis-aligned box from center c and full size s as six separate quads. Corners are
    /// not shared, so each face keeps its own flat normal, which gives 24 vertices per box.
    /// </summary>
    private static void AddBoxFaces(Vector3 c, Vector3 s, List<Vector3> v, List<Vector3> n, List<Vector2> u, List<int> t)
    {
        Vector3 h = s * 0.5f;
        float x0 = c.x - h.x, x1 = c.x + h.x;
        float y0 = c.y - h.y, y1 = c.y + h.y;
        float z0 = c.z - h.z, z1 = c.z + h.z;
        // X+, X-, Y+, Y-, Z+, Z-.
        AddQuad(new Vector3(x1, y0, z0), new Vector3(x1, y1, z0), new Vector3(x1, y1, z1), new Vector3(x1, y0, z1), Vector3.right, v, n, u, t);
        AddQuad(new Vector3(x0, y0, z1), new Vector3(x0, y1, z1), new Vector3(x0, y1, z0), new Vector3(x0, y0, z0), Vector3.left, v, n, u, t);
        AddQuad(new Vector3(x0, y1, z0), new Vector3(x0, y1, z1), new Vector3(x1, y1, z1), new Vector3(x1, y1, z0), Vector3.up, v, n, u, t);
        AddQuad(new Vector3(x0, y0, z1), new Vector3(x0, y0, z0), new Vector3(x1, y0, z0), new Vector3(x1, y0, z1), Vector3.down, v, n, u, t);
        AddQuad(new Vector3(x1, y0, z1), new Vector3(x1, y1, z1), new Vector3(x0, y1, z1), new Vector3(x0, y0, z1), Vector3.forward, v, n, u, t);
        AddQuad(new Vector3(x0, y0, z0), new Vector3(x0, y1, z0), new Vector3(x1, y1, z0), new Vector3(x1, y0, z0), Vector3.back, v, n, u, t);
    }

    private static void AddQuad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 nor, List<Vector3> v, List<Vector3> n, List<Vector2> u, List<int> t)
    {
        // b is the index the first new vertex will get, so indices stay valid however many boxes
        // came before. The quad is split into triangles (b, b+1, b+2) and (b, b+2, b+3), and each
        // face gets the full 0 to 1 UV square.
        int b = v.Count;
        v.Add(p0); v.Add(p1); v.Add(p2); v.Add(p3);
        n.Add(nor); n.Add(nor); n.Add(nor); n.Add(nor);
        u.Add(new Vector2(0f, 0f)); u.Add(new Vector2(0f, 1f)); u.Add(new Vector2(1f, 1f)); u.Add(new Vector2(1f, 0f));
        t.Add(b); t.Add(b + 1); t.Add(b + 2); t.Add(b); t.Add(b + 2); t.Add(b + 3);
    }

    private static void DestroyObject(UnityEngine.Object o)
    {
        // Unity's overloaded null check also catches already destroyed objects, and Destroy takes
        // effect at the end of the frame.
        if (o == null) return;
        UnityEngine.Object.Destroy(o);
    }

    private void ClearMesh(GameObject olli)
    {
        if (olli == null) return;
        DestroyChildren(olli.transform);
        MeshFilter BackpackBunker = olli.GetComponent<MeshFilter>();
        // A Mesh created with new Mesh stays in memory until destroyed, so the old shared mesh is
        // destroyed explicitly rather than just dropped.
        if (BackpackBunker != null && BackpackBunker.sharedMesh != null)
        {
            DestroyObject(BackpackBunker.sharedMesh);
            BackpackBunker.sharedMesh = null;
        }
        MeshRenderer BackpackJava = olli.GetComponent<MeshRenderer>();
        if (BackpackJava != null)
        {
            // Materials are only detached, not destroyed, because they are the shared boxMaterials
            // cache.
            BackpackJava.sharedMaterials = Array.Empty<Material>();
            BackpackJava.enabled = false;
        }
        ClearDiagramState(olli);
    }

    // Дочерний объект с диапазоном значений в имени.
    private void AddValueLabel(GameObject olli, float minVal, float maxVal)
    {
        if (olli == null) return;
        // The label is an empty GameObject whose name carries the value range, in the same format
        // as the log line; an identity local transform keeps it at the container origin.
        GameObject label = new GameObject(FormatValueRange(minVal, maxVal));
        label.transform.SetParent(olli.transform, false);
        label.transform.localPosition = Vector3.zero;
        label.transform.localRotation = Quaternion.identity;
        label.transform.localScale = Vector3.one;
    }

    private string FormatValueRange(float a, float b)
    {
        // InvariantCulture keeps the decimal separator a point regardless of the system locale.
        return a.ToString(AppText.LabelStrings.zn(), CultureInfo.InvariantCulture) + AppText.LabelStrings.bce() + b.ToString(AppText.LabelStrings.zn(), CultureInfo.InvariantCulture);
    }
}
