/*
 * Builds the on-scene display of pile foundation results and gathers the load entries the analysis
 * works from. The pile and settlement rebuilds follow one pattern: find or create a named holder,
 * destroy its old children, colour each new child on a gradient between colorMin and colorMax
 * (piles only when colorizePiles is set), then optionally merge them into chunked meshes with a UI
 * caption. Load collection scans the scene for named objects and reads geometry and loads from
 * their names or measured bounds. It returns LoadEntry lists whose fields carry wall or element
 * data. The pile reaction range is kept in minReaction and maxReaction and the settlement range in
 * colorMin2 and cachedLimit for later display. ReleaseResources destroys what spawnedObjects
 * holds, then forces asset unloading and garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class PileFoundationController : MonoBehaviour
{
    public bool invertPylonYaw = true;

    public bool mergeCoincidentLoads = true;
    [Tooltip("Эпсилон для склейки совпадающих точек нагрузок (м)")]
    public float mergeEps = 0.001f;

    /// <summary>
    /// Read by ComputeReactionStats2: when true, min, max and midpoint are taken over |R|, so a
    /// reaction of -40 counts as 40.
    /// </summary>
    [Tooltip("Считать статистику по модулю реакции (|R|).")]
    public bool statsUseAbsolute = true;

    public float cellSize = 0.4f;
    public int maxGpuNodes = 8_000_000;

    /// <summary>
    /// Substring that CollectPileLoads matches against every scene object name, inactive objects
    /// included.
    /// </summary>
    public string slabNameMustContain = AppText.LabelStrings.th();
    /// <summary>
    /// CollectPileLoads keeps matching objects whose Y is within this distance of the lowest
    /// matching object.
    /// </summary>
    public float slabPickYTolerance = 1.0f;
    public float cellBoxHeight = 0.05f;
    public float yOffset = 0.02f;

    [Tooltip("Use WallConcrete-* objects as line loads on the slab.")]
    public bool enableWallLoads = true;

    [Tooltip("Tolerance by Y between wall base level hl and current slab top (m).")]
    public float wallLevelTolerance = 0.4f;

    public bool useDirectD = true;
    public float plateRigidityD = 1e6f;

    public float E_ton_per_m2 = 3.0e6f;
    public float nu = 0.2f;
    public float slabThickness = 0.30f;

    public Boundary boundary = Boundary.SimplySupported;

    /// <summary>
    /// Sets the X and Z scale of primitive piles, and is the marker width in
    /// RebuildSettlementMarkers2 when settlementMarkerDiameter is not positive.
    /// </summary>
    public float pileDiameter = 0.40f;
    /// <summary>
    /// BuildPileGrid turns this spacing into a step in mask cells by dividing it by the cell size
    /// and rounding.
    /// </summary>
    public float pileGridStep = 2.5f;
    /// <summary>
    /// BuildPileGrid divides this by defaultPileSettlement to get each pile's stiffness: 300 / 0.04
    /// = 7500. A non-positive settlement gives 0.
    /// </summary>
    public float defaultPileQmax = 300f;
    public float defaultPileSettlement = 0.04f;
    public bool placePilesAtSlabBottom = true;

    public float pylonNodeStep = 0.40f;

    public int iterations = 300;
    [Tooltip("Максимум итераций Jacobi за один GPU-батч. Меньше значение — стабильнее на слабых видеокартах.")]
    public int maxIterationsPerBatch = 2000;
    public float relax = 0.60f;
    public float wClamp = 0.5f;

    /// <summary>
    /// When true, wall and element loads are stored as negative magnitudes whatever sign the source
    /// value had.
    /// </summary>
    public bool loadsCompressionNegative = true;
    public bool reactionsCompressionNegative = true;

    public bool colorizePiles = true;
    /// <summary>
    /// Chooses |R| or signed R both for the pile colour scale and for the values stored in
    /// minReaction and maxReaction.
    /// </summary>
    public bool colorByAbsoluteReaction = true;
    public Color colorMin = Color.green;
    public Color colorMax = Color.red;

    [Tooltip("Гамма-коррекция распределения цветов. 1 = линейно, >1 смещает акцент к зелёному, <1 — к красному.")]
    public float colorGamma = 1.0f;

    [Tooltip("Диаметр визуальных элементов осадки (м), используют тот же цветовой градиент, что и сваи.")]
    public float settlementMarkerDiameter = 0.40f;

    [Tooltip("Высота визуальных элементов осадки (м).")]
    public float settlementMarkerHeight = 0.20f;

    [Tooltip("Сколько процентов свай удалять после каждого полного расчёта.")]
    public float optRemovePercent = 10f;

    [Tooltip("Сколько итераций последовательных полных расчётов выполнять.")]
    public int optIterations = 6;

    [Tooltip("Минимальное число свай, которое обязательно нужно сохранить (предохранитель).")]
    public int optMinPilesToKeep = 12;

    [Tooltip("Удалять по модулю реакции (|R|). Если выключено — по знаковому R.")]
    public bool optByAbsoluteReaction = true;

    public bool verbose = true;

    public int debugStepEvery = 100;
    public int debugMaxDumps = 5;
    public bool debugDumpKMap = true;
    public bool debugDumpBnearPiles = true;
    public int debugPileId = -1;

    /// <summary>
    /// NaN means no base height is set, and the visual rebuilds then use slabTopLevel as the base
    /// for piles and markers.
    /// </summary>
    private float baseHeight = float.NaN;

    /// <summary>
    /// Filled by TrackSpawnedObject. ReleaseResources destroys these objects with their meshes and
    /// materials, then empties the list.
    /// </summary>
    private readonly List<GameObject> spawnedObjects = new List<GameObject>();

    /// <summary>
    /// Recreates one pile per list entry under a holder whose name is a label prefix plus
    /// holderName. Each pile sits at its XZ position with its top 0.1 above the base level and is
    /// coloured by its reaction. Reactions are keyed by index into list, so a pile with no entry,
    /// or with a non-finite one, is drawn as 0. The method stores the range in minReaction and
    /// maxReaction. When createUi is set, it merges the children into chunked meshes captioned with
    /// that range.
    /// </summary>
    private void RebuildPileVisuals(List<Pile> list, Dictionary<int, float> reactions, string holderName, bool createUi)
    {
        string holderGoName = AppText.LabelStrings.boo() + holderName;
        GameObject holder;

        // Создаем холдер для свай В КАРКАСЕ, а не на сцене
        if (pilesParent != null)
        {
            // Ищем существующий холдер в каркасе
            holder = pilesParent.Find(holderGoName)?.gameObject; 

            // Transform.Find with a plain name looks only at direct children, so a holder placed
            // deeper under pilesParent is not reused and a new one is made.
            if (holder == null)
            {
                // Если нет - создаем новый как дочерний для pilesParent
                holder = new GameObject(holderGoName);
                holder.transform.SetParent(pilesParent, false); 
            }
        }
        else
        {
            // Оставляем оригинальное поведение, если pilesParent не назначен, но лучше назначить его в инспекторе!
            holder = GameObject.Find(holderGoName);
            // GameObject.Find sees only active objects, so an inactive holder of the same name is
            // not found and a second one is created.
            if (holder == null)
            {
                holder = new GameObject(holderGoName);
            }
        }

        Transform holderT = holder.transform;
        TrackObject(holder);

        // Чистим предыдущие дочки-сваи 
        for (int i = holderT.childCount - 1; i >= 0; i--)
        {
            // DestroyImmediate removes each child at once, and walking from the last index keeps
            // the indices still to visit valid. A deferred Destroy would leave the old piles
            // beside the new ones until the frame ends.
            Object.DestroyImmediate(holderT.GetChild(i).gameObject);
        }

        // Example: with baseHeight NaN and slabTopLevel 3.0, the pile top is at 3.1.
        float baseY = !float.IsNaN(baseHeight) ? baseHeight : slabTopLevel;
        const float eps = 0.1f;
        float pileTopY = baseY + eps;

        // --- СБОР ДАННЫХ ДЛЯ ИЗМЕРЕНИЯ И СТАТИСТИКИ ---
        var rvals = new List<float>(list.Count);
        // This first pass only gathers the values for the colour scale, so the range is known
        // before any pile is coloured.
        for (int i = 0; i < list.Count; i++)
        {
            float rv = reactions.TryGetValue(i, out var r) ? r : 0f;
            if (!float.IsFinite(rv)) rv = 0f;
            rvals.Add(colorByAbsoluteReaction ? Mathf.Abs(rv) : rv);
        }

        // An empty list gives a 0..1 range. rRange is floored at 1e-9, so equal reactions do not
        // divide by zero and all map to t = 0, the colorMin end.
        float rMin = rvals.Count > 0 ? rvals.Min() : 0f;
        float rMax = rvals.Count > 0 ? rvals.Max() : 1f;
        float rRange = Mathf.Max(1e-9f, rMax - rMin);

        minReaction = rMin;
        maxReaction = rMax;

        if (colorizePiles)
            LogMessage(string.Format(AppText.LabelStrings.bwk(), colorByAbsoluteReaction ? AppText.LabelStrings.bpo() : AppText.LabelStrings.bpn(), rMin, rMax, colorGamma));

        int placed = 0;
        for (int i = 0; i < list.Count; i++)
        {
            var pile = list[i];

            GameObject go;
            float yScale;
            // The shape depends on the active panel. SvaiPanel gives a cylinder of Y scale 1,
            // FondationPanel a cube of Y scale 2, and neither a cylinder of Y scale 1. With a
            // prefab, all three branches instantiate it under the holder and keep its own Y scale.
            if (SvaiPanel != null && SvaiPanel.activeInHierarchy)
            {
                go = pilePrefab != null ? Instantiate(pilePrefab, holderT) : GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                yScale = pilePrefab == null ? 1.0f : go.transform.localScale.y;
            }

            else if (FondationPanel != null && FondationPanel.activeInHierarchy)
            {
                go = pilePrefab != null ? Instantiate(pilePrefab, holderT) : GameObject.CreatePrimitive(PrimitiveType.Cube);
                yScale = pilePrefab == null ? 2.0f : go.transform.localScale.y;
            }

            else
            {
                go = pilePrefab != null ? Instantiate(pilePrefab, holderT) : GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                yScale = pilePrefab == null ? 1.0f : go.transform.localScale.y;
            }


            // Only primitives need reparenting and sizing, because CreatePrimitive puts them at
            // the scene root. A prefab keeps its own X and Z scale and ignores pileDiameter.
            if (pilePrefab == null)
            {
                go.transform.SetParent(holderT, false);
                go.transform.localScale = new Vector3(pileDiameter, yScale, pileDiameter);
            }

            // The centre sits half the Y scale below the top and is then shifted by
            // pileYExtraOffset. Example: top 3.1, Y scale 2 and offset 0 give a centre at 2.1. The
            // 2D position's y becomes world Z.
            float centerY = pileTopY - 0.5f * go.transform.localScale.y;
            centerY += pileYExtraOffset;
            go.transform.position = new Vector3(pile.Position.x, centerY, pile.Position.y);

            float r = reactions.TryGetValue(i, out var rr) ? rr : 0f;
            if (!float.IsFinite(r)) r = 0f;

            float val = colorByAbsoluteReaction ? Mathf.Abs(r) : r;
            // Example: rMin 10, rMax 110 and a value of 60 give t = 0.5.
            float colorT = (val - rMin) / rRange;
            colorT = Mathf.Clamp01(colorT);

            // Gamma applies only when it is positive and not 1, as t to the power 1/gamma. Gamma 2
            // turns t = 0.5 into about 0.71, which moves the colour toward colorMax. A gamma of 0
            // or below leaves t linear.
            if (colorGamma > 0f && Math.Abs(colorGamma - 1.0f) > 1e-6f)
            {
                colorT = Mathf.Pow(colorT, 1.0f / colorGamma);
            }

            Color c = Color.Lerp(colorMin, colorMax, colorT);

            if (colorizePiles) ApplyVertexColor(go, c);

            // The name carries the index and the signed reaction, so the value can be read in the
            // hierarchy.
            go.name = string.Format(AppText.LabelStrings.bwl(), i, r);
            placed++;
        }

        // This summary is logged whether or not colouring is on.
        Debug.Log(string.Format(AppText.LabelStrings.bwm(), holderName, placed, pileTopY, lastResidual));

        // --- ПЕРЕДАЧА ДАННЫХ ВО ВСТРОЕННЫЙ UI ---
        if (createUi)
        {
            string uiText = string.Format(AppText.LabelStrings.bqd(), minReaction, maxReaction);
            // The caption shows the min and max that were just stored.
            CombineChildMeshesChunked(holderT, uiText);
        }
    }

    // Метод для кнопки
    public void ChoiseIpyri()
    {
        UpdateStatsDisplay();
    }

    /// <summary>
    /// Returns the shorter and the longer horizontal side of the world bounds of the first child
    /// MeshRenderer, plus the yaw in degrees of the object's longer local axis. The bounds are
    /// axis-aligned in world space, so for a rotated object the spans are those of the enclosing
    /// box. With no MeshRenderer, the spans stay 4.8 and 5.4.
    /// </summary>
    private (float xWidth, float zWidth, float yawDeg) MeasureFootprint(GameObject pylonGo)
    {
        // Дефолт для Pylon 4.8 × 5.4 (если ничего не нашли)
        float defX = 4.8f;
        float defZ = 5.4f;

        // 1) Пытаемся оценить по mesh/renderer bounds
        var mr = pylonGo.GetComponentInChildren<MeshRenderer>();
        if (mr != null)
        {
            var b = mr.bounds;
            defX = b.size.x;
            defZ = b.size.z;
        }

        // 2) Если есть MeshFilter — можно попробовать выбрать “длинную” ось локально
        var mf = pylonGo.GetComponentInChildren<MeshFilter>();
        // preferX stays true when there is no mesh, so the local X axis is used for the yaw.
        bool preferX = true;
        if (mf != null && mf.sharedMesh != null)
        {
            var mb = mf.sharedMesh.bounds; // локальные
            Vector3 lossy = pylonGo.transform.lossyScale;

            // Multiplying the local mesh sizes by lossyScale compares the two sides in world
            // units. Equal sides pick X.
            float longLocal = Mathf.Abs(mb.size.x * lossy.x);
            float widthLocal = Mathf.Abs(mb.size.z * lossy.z);
            preferX = longLocal >= widthLocal;
        }

        // 3) Локальная “длинная” ось -> в мир
        Vector3 localDir = preferX ? Vector3.right : Vector3.forward;
        Vector3 worldDir = pylonGo.transform.TransformDirection(localDir);

        // проецируем в XZ
        worldDir.y = 0f;
        // A long axis pointing straight up has no XZ projection, so world X (yaw 0) is used
        // instead.
        if (worldDir.sqrMagnitude < 1e-6f)
            worldDir = Vector3.right;

        // Yaw is measured from world X toward world Z. A long axis mapped to world +Z gives 90,
        // and one mapped to -X gives 180.
        worldDir.Normalize();

        // угол поворота длинной оси в градусах
        float yawDeg = Mathf.Atan2(worldDir.z, worldDir.x) * Mathf.Rad2Deg;

        // минимум — как “эффективный шаг” вдоль поперечины
        float minSpan = Mathf.Min(defX, defZ);

        // максимум — длинная сторона
        float longSpan = Mathf.Max(defX, defZ);

        // The first item is the shorter span and the second the longer, whatever their direction,
        // despite the tuple names xWidth and zWidth.
        return (minSpan, longSpan, yawDeg);

    }

    private static void LogMessage(string message)
    {
        Debug.Log(AppText.LabelStrings.bqa() + message);
    }

    /// <summary>
    /// Rebuilds settlement markers like RebuildPileVisuals but always as cubes, reading each pile's
    /// Value as its settlement in metres. The holder is looked up only with GameObject.Find, not
    /// under pilesParent. Colour uses |s| divided by the largest |s| instead of a min-max range.
    /// The signed min and max, in mm, go to colorMin2 and cachedLimit for the caption.
    /// </summary>
    private void RebuildSettlementMarkers2(List<Pile> list, string holderName, bool createUi)
    {
        string holderGoName = AppText.LabelStrings.bwn() + holderName;
        GameObject holder = GameObject.Find(holderGoName);
        if (holder == null)
        {
            holder = new GameObject(holderGoName);
        }

        Transform holderT = holder.transform;
        TrackObject(holder);

        // Чистим предыдущие маркеры осадки
        for (int i = holderT.childCount - 1; i >= 0; i--)
        {
            Object.DestroyImmediate(holderT.GetChild(i).gameObject);
        }

        // A null or empty list returns after the old markers are removed, so the holder stays
        // empty and the stored mm range keeps its old values.
        if (list == null || list.Count == 0)
            return;

        // --- СТАТИСТИКА ОСАДОК ---
        float sMin = float.PositiveInfinity;
        float sMax = float.NegativeInfinity;
        float sAbsMax = 0f;
        foreach (var pile in list)
        {
            float s = pile.Value;
            // Non-finite settlements are left out of the statistics here and are placed later as
            // 0.
            if (!float.IsFinite(s)) continue;

            if (s < sMin) sMin = s;
            if (s > sMax) sMax = s;
            float sAbs = Mathf.Abs(s);
            if (sAbs > sAbsMax) sAbsMax = sAbs;
        }

        // Infinity remains only when no value was finite, so both ends reset to 0.
        if (float.IsInfinity(sMin) || float.IsInfinity(sMax))
        {
            sMin = sMax = 0f;
        }

        // м -> мм
        colorMin2 = sMin * 1000f;
        cachedLimit = sMax * 1000f;

        float baseY = !float.IsNaN(baseHeight) ? baseHeight : slabTopLevel;
        const float eps = 0.1f;
        float markerTopY = baseY + eps;

        int placed = 0;
        foreach (var pile in list)
        {
            float s = pile.Value;
            if (!float.IsFinite(s)) s = 0f;

            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.transform.SetParent(holderT, false);

            // A non-positive height falls back to 0.2 m, and a non-positive diameter falls back to
            // pileDiameter.
            float markerHeight = settlementMarkerHeight > 0f ? settlementMarkerHeight : 0.2f;
            float markerDiameter = settlementMarkerDiameter > 0f ? settlementMarkerDiameter : pileDiameter;
            go.transform.localScale = new Vector3(markerDiameter, markerHeight, markerDiameter);

            float centerY = markerTopY - 0.5f * markerHeight;
            go.transform.position = new Vector3(pile.Position.x, centerY, pile.Position.y);

            float sAbs = Mathf.Abs(s);
            // Example: settlements of -0.01 and -0.03 m give sAbsMax 0.03, so t is about 0.33 for
            // the first and 1 for the second. When all settlements are zero, every marker takes
            // colorMin.
            float colorT = sAbsMax > 0f ? Mathf.Clamp01(sAbs / sAbsMax) : 0f;

            if (colorGamma > 0f && Math.Abs(colorGamma - 1.0f) > 1e-6f)
            {
                colorT = Mathf.Pow(colorT, 1.0f / colorGamma);
            }

            Color c = Color.Lerp(colorMin, colorMax, colorT);
            // Markers are coloured whatever colorizePiles says.
            ApplyVertexColor(go, c);

            // The name uses the marker's running index and the settlement in mm.
            go.name = string.Format(AppText.LabelStrings.bwo(), placed, s * 1000f);
            placed++;
        }

        Debug.Log(string.Format(AppText.LabelStrings.bwp(), holderName, placed, sMin * 1000f, sMax * 1000f, sAbsMax * 1000f));

        if (createUi)
        {
            string uiText = string.Format(AppText.LabelStrings.bwq(), colorMin2, cachedLimit);
            CombineChildMeshesChunked(holderT, uiText);
        }
    }

    /// <summary>
    /// Checks the direct children first and then the object itself for a name containing a fixed
    /// label string. The first match in child order wins, and grandchildren are not searched. A
    /// null object or no match returns false with foundName null.
    /// </summary>
    private bool TryGetNameContaining(GameObject go, out string foundName)
    {
        foundName = null;
        if (go == null)
            return false;

        foreach (Transform child in go.transform)
        {
            if (child)
            {
                string childName = child.name;
                if (!string.IsNullOrEmpty(childName) && childName.Contains(AppText.LabelStrings.bwr()))
                {
                    foundName = childName;
                    return true;
                }
            }
        }

        if (!string.IsNullOrEmpty(go.name) && go.name.Contains(AppText.LabelStrings.bws()))
        {
            foundName = go.name;
            return true;
        }

        return false;
    }

    private void TrackSpawnedObject(GameObject go)
    {
        if (go == null)
            return;

        // Contains keeps each object in the list once. The check is linear in the list length.
        if (!spawnedObjects.Contains(go))
            spawnedObjects.Add(go);
    }

    /// <summary>
    /// Returns the minimum, the maximum and the middle value of the reactions, rounded to one
    /// decimal, using |R| when statsUseAbsolute is set. Non-finite values are skipped. For a null
    /// or empty dictionary, or one with no finite value, it writes placeholder texts to the three
    /// UI fields and returns zeros. Otherwise it leaves the UI texts alone.
    /// </summary>
    public (float min, float max, float avg) ComputeReactionStats2(Dictionary<int, float> dictReactions)
    {
        if (dictReactions == null || dictReactions.Count == 0)
        {
            if (uiMinText) uiMinText.text = AppText.LabelStrings.bwt();
            if (uiAvgText) uiAvgText.text = AppText.LabelStrings.bwu();
            if (uiMaxText) uiMaxText.text = AppText.LabelStrings.bwv();
            return (0f, 0f, 0f);
        }

        float minAbsReaction = float.MaxValue;
        float maxAbsReaction = float.MinValue;
        float sumAbsReaction = 0f;
        int validReactionsCount = 0;

        // --- СТАТИСТИКА ---
        foreach (var kvp in dictReactions)
        {
            float rValue = statsUseAbsolute ? Mathf.Abs(kvp.Value) : kvp.Value;
            if (!float.IsFinite(rValue)) continue;

            if (rValue < minAbsReaction) minAbsReaction = rValue;
            if (rValue > maxAbsReaction) maxAbsReaction = rValue;
            sumAbsReaction += rValue;
            validReactionsCount++;
        }

        if (validReactionsCount == 0)
        {
            if (uiMinText) uiMinText.text = AppText.LabelStrings.bww();
            if (uiAvgText) uiAvgText.text = AppText.LabelStrings.bwx();
            if (uiMaxText) uiMaxText.text = AppText.LabelStrings.bwy();
            return (0f, 0f, 0f);
        }

        // Вычисляем среднее и округляем до 1 знака после запятой согласно требованию
        float avgRaw = (maxAbsReaction + minAbsReaction) / 2f;

        // The third value is the midpoint of min and max, not the mean of all reactions: 10 and 50
        // give 30 even if most reactions are near 10. Rounding sends halves away from zero, so
        // 12.25 becomes 12.3.
        float rfMin = (float)Math.Round(minAbsReaction, 1, MidpointRounding.AwayFromZero);
        float rfMax = (float)Math.Round(maxAbsReaction, 1, MidpointRounding.AwayFromZero);
        float rMin = (float)Math.Round(avgRaw, 1, MidpointRounding.AwayFromZero);

        return (rfMin, rfMax, rMin);
    }

    // === Математическая проверка (Point in Polygon) ===
    private static bool IsPointInPolygon2(Vector2 p, List<Vector2> poly)
    {
        // Even-odd ray casting: a ray from p toward +X toggles isInside at each edge it crosses,
        // so an odd count means inside. An empty polygon gives false.
        bool isInside = false;
        int count = poly.Count;
        // j trails i by one and starts at the last vertex, so the closing edge from the last
        // vertex to the first is included.
        for (int i = 0, j = count - 1; i < count; j = i++)
        {
            var pi = poly[i];
            var pj = poly[j];

            // Проверяем, пересекает ли луч ребро полигона
            if ((pi.y > p.y) != (pj.y > p.y) &&
                (p.x < (pj.x - pi.x) * (p.y - pi.y) / (pj.y - pi.y + 1e-10f) + pi.x))
            {
                // Example: for a square spanning 0..2 with p at (1, 1), only the edge at x = 2 is
                // crossed to the right of p, giving one toggle, so p is inside.
                isInside = !isInside;
            }
        }
        return isInside;
    }

    private static void LogWarningMessage3(string message)
    {
        Debug.LogWarning(AppText.LabelStrings.bwz() + message);
    }

    /// <summary>
    /// Очищает созданные объекты, их меши и материалы, затем выгружает неиспользуемые ресурсы.
    /// </summary>
    public void ReleaseResources()
    {
        // UI texts are reset first. Any exception in this block is logged, and the unload and
        // collection below still run.
        try
        {
            timer.text = AppText.LabelStrings.bxa();
            NumFEM.text = AppText.LabelStrings.bxb();

            // Удаляем только динамически созданные объекты
            if (spawnedObjects != null && spawnedObjects.Count > 0)
            {
                // Walking backward with a try per object means a failing object is logged while
                // the rest are still destroyed.
                for (int i = spawnedObjects.Count - 1; i >= 0; i--)
                {
                    var go = spawnedObjects[i];
                    if (go)
                    {
                        try
                        {
                            // Уничтожаем меши и материалы, чтобы не держать память
                            var mfs = go.GetComponentsInChildren<MeshFilter>(true);
                            foreach (var mf in mfs)
                            {
                                // Object.Destroy is deferred to the end of the frame, so these
                                // assets remain until then. Children are searched with inactive
                                // ones included.
                                if (mf) { var m = mf.mesh; if (m) Object.Destroy(m); }
                            }

                            var rs = go.GetComponentsInChildren<Renderer>(true);
                            foreach (var r in rs)
                            {
                                if (r) { var mt = r.material; if (mt) Object.Destroy(mt); }
                            }

                            Object.Destroy(go);
                        }
                        catch (Exception ex) { Debug.LogWarning(AppText.LabelStrings.bxc() + go.name + AppText.LabelStrings.bxd() + ex.Message); }
                    }
                }
                // The bool check on go skips entries that were already destroyed elsewhere, and
                // the list is cleared either way.
                spawnedObjects.Clear();
            }

            // Если создавали запасной материал - уничтожаем его:
            if (fallbackMaterial != null)
            {
                Object.Destroy(fallbackMaterial);
                fallbackMaterial = null;
            }
        }
        catch (Exception ex) { Debug.LogWarning(AppText.LabelStrings.bxe() + ex.Message); }

        // Принудительная выгрузка памяти и garbage collector
        Resources.UnloadUnusedAssets();
        // UnloadUnusedAssets starts an asynchronous unload, and GC.Collect then runs a full
        // managed collection.
        GC.Collect();
    }

    /// <summary>
    /// Собирает нагрузки стен/колонн из имён дочерних объектов.
    /// Параметры в имени разделены символом ';' (метка WallBuilder), размеры и координаты заданы в мм.
    /// </summary>
    private List<LoadEntry> CollectWallLoads()
    {
        // Returns an empty list when wall loads are off or when no scene object, inactive ones
        // included, has a name containing the wall label.
        var all = new List<LoadEntry>();
        if (!enableWallLoads)
            return all;

        // This walks every Transform in the loaded scenes, so its cost grows with the scene.
        // Distinct drops repeats of the same GameObject.
        var wallRoots = Object.FindObjectsOfType<Transform>(true)
            .Where(x => x.gameObject.name.Contains(AppText.LabelStrings.ug()))
            .Select(x => x.gameObject)
            .Distinct()
            .ToList();

        if (wallRoots.Count == 0)
            return all;

        foreach (var wroot in wallRoots)
        {
            // Читаем параметры из имени дочернего объекта
            string name = null;
            // Only direct children are checked. The first whose name contains one label and starts
            // with another, ignoring case, supplies the data.
            foreach (Transform c in wroot.transform)
            {
                if (c && c.name.Contains(AppText.LabelStrings.bxf()) && c.name.StartsWith(AppText.LabelStrings.bxg(), StringComparison.OrdinalIgnoreCase))
                {
                    name = c.name;
                    break;
                }
            }
            if (string.IsNullOrEmpty(name))
                continue;

            // The name is WallBuilder's label, split on ';'. Fields 1, 2 and 4–7 are the base level
            // hl, the thickness and the end points x0, z0, x1, z1, all in mm. Field 3 (height) is
            // ignored and field 12, the line load N, is optional. A name with fewer than eight
            // fields, or with any required field that does not parse, is skipped.
            var parts = name.Split(';');
            if (parts.Length < 8)
                continue;

            if (!TryParseFloatInvariant(parts[1], out float Hl)) continue;   // hl
            if (!TryParseFloatInvariant(parts[2], out float RR)) continue;
            if (!TryParseFloatInvariant(parts[4], out float x0mm)) continue;
            if (!TryParseFloatInvariant(parts[5], out float z0mm)) continue;
            if (!TryParseFloatInvariant(parts[6], out float x1mm)) continue;
            if (!TryParseFloatInvariant(parts[7], out float z1mm)) continue;

            float load = 0f;
            if (parts.Length > 12)
                TryParseFloatInvariant(parts[12], out load);

            // мм → м
            float hl = Hl / 1000f;
            // Taking the absolute value means a negative thickness field still gives a positive
            // width.
            float thickness = Mathf.Abs(RR) / 1000f;
            float x0 = x0mm / 1000f;
            float z0 = z0mm / 1000f;
            float x1 = x1mm / 1000f;
            float z1 = z1mm / 1000f;

            // Фильтрация по уровню плиты
            if (Mathf.Abs(hl - slabTopLevel) > wallLevelTolerance)
                continue;

            // The level filter above works like this: hl 3000 mm is 3.0 m, which is kept for
            // slabTopLevel 3.2 with tolerance 0.4 but dropped for 3.5. Walls shorter than 1e-6 m
            // are skipped next.
            float dx = x1 - x0;
            float dz = z1 - z0;
            float length = Mathf.Sqrt(dx * dx + dz * dz);
            if (length < 1e-6f)
                continue; // нулевая длина — не передаём

            // The centre is the midpoint at height hl. The angle is measured from world X toward
            // Z, so a wall from (0, 0) to (0, 5) m gets 90 degrees.
            Vector3 center = new Vector3((x0 + x1) * 0.5f, hl, (z0 + z1) * 0.5f);
            float angleDeg = Mathf.Atan2(dz, dx) * Mathf.Rad2Deg;

            // A name with fewer than 13 fields keeps load 0 and is skipped unless minPylonLoadAbs
            // is negative. Loads at or below that threshold are dropped.
            float loadAbs = Mathf.Abs(load);
            if (loadAbs <= minPylonLoadAbs)
                continue;

            // Example: N = 20 on a 5 m wall with compression negative stores Area = -100.
            float q = loadsCompressionNegative ? -loadAbs : loadAbs;

            // The fields are used in their own way here: Length holds the wall thickness, Width
            // the wall length, Thickness the wall angle in degrees, and Area the signed total
            // load, the line load times the wall length.
            all.Add(new LoadEntry
            {
                Label = wroot.name,
                Center = center,
                Length = thickness,
                Width = length,
                Thickness = angleDeg,
                Area = q * length
            });
        }

        return all;
    }

    /// <summary>
    /// Places a pile on every step-th mask cell, counting rows and columns from index 0, wherever
    /// the mask is nonzero. The mask is read row-major as z * width + x and must hold at least
    /// width * height entries. Positions are cell corners offset from origin. Each pile's Radius
    /// field carries the stiffness defaultPileQmax / defaultPileSettlement.
    /// </summary>
    private List<Pile> BuildPileGrid(uint[] mask, Vector2 origin, int width, int height, float cell, out int step, out int count, out bool usedFallback)
    {
        usedFallback = false;
        count = 0;

        float stiffness = defaultPileSettlement > 0f ? defaultPileQmax / defaultPileSettlement : 0f;
        var piles = new List<Pile>(width * height / 4);

        // Example: a 2.5 m grid step over 0.4 m cells rounds 6.25 to 6. On a 20 × 10 grid maxStep
        // is 5, so step becomes 5. The step is never below 1 and never above half the shorter
        // side.
        int desiredStep = Mathf.Max(1, Mathf.RoundToInt(pileGridStep / cell));
        int maxStep = Mathf.Max(1, Mathf.Min(width, height) / 2);
        step = Mathf.Clamp(desiredStep, 1, maxStep);

        for (int z = 0; z < height; z += step)
        {
            for (int x = 0; x < width; x += step)
            {
                if (mask[z * width + x] != 0u)
                {
                    var pos = new Vector2(origin.x + x * cell, origin.y + z * cell);
                    piles.Add(new Pile { Position = pos, Radius = stiffness });
                }
            }
        }

        count = piles.Count;

        // Если ничего не попало — уменьшаем шаг
        if (piles.Count == 0 && step > 1)
        {
            // When the chosen step missed every masked cell, the step is halved down to 1, for
            // example 5, 2, 1, and s becomes 0 after 1 to end the loop. The first step that finds
            // any pile is kept and usedFallback is set. An all-zero mask returns an empty list.
            for (int s = Mathf.Max(1, step / 2); s >= 1; s = s > 1 ? Mathf.Max(1, s / 2) : 0)
            {
                for (int z = 0; z < height; z += s)
                {
                    for (int x = 0; x < width; x += s)
                    {
                        if (mask[z * width + x] != 0u)
                        {
                            var pos = new Vector2(origin.x + x * cell, origin.y + z * cell);
                            piles.Add(new Pile { Position = pos, Radius = stiffness });
                        }
                    }
                }

                if (piles.Count > 0)
                {
                    step = s;
                    usedFallback = true;
                    break;
                }
            }
        }

        return piles;
    }

    /// <summary>
    /// Same result as float.IsFinite: false for NaN and for both infinities.
    /// </summary>
    private static bool IsFiniteValue(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    /// <summary>
    /// Same search as TryGetNameContaining with a different label: direct children first, then the
    /// object itself.
    /// </summary>
    private bool TryGetSlabName(GameObject go, out string foundName)
    {
        foundName = null;
        if (go == null)
            return false;

        foreach (Transform child in go.transform)
        {
            if (child)
            {
                string childName = child.name;
                if (!string.IsNullOrEmpty(childName) && childName.Contains(AppText.LabelStrings.bxh()))
                {
                    foundName = childName;
                    return true;
                }
            }
        }

        if (!string.IsNullOrEmpty(go.name) && go.name.Contains(AppText.LabelStrings.bxi()))
        {
            foundName = go.name;
            return true;
        }

        return false;
    }

    // =======================================
    // РАСЧЕТ ФИЗИЧЕСКИХ ГАБАРИТОВ КВАДРАТА
    // =======================================
    private static Bounds ComputeFootprintBounds2(List<Vector2> a, float b)
    {
        // Builds an axis-aligned box around the 2D points, mapping 2D y to world Z and placing the
        // centre at height b. Width and depth are floored at 0.01 and the height is fixed at 0.01.
        // Example: points (0, 0) and (4, 2) with b = 1 give centre (2, 1, 1) and size (4, 0.01,
        // 2). An empty list throws from Enumerable.Min.
        float c = a.Min((Vector2 v) => v.x);
        float d = a.Max((Vector2 v) => v.x);
        float g = a.Min((Vector2 v) => v.y);
        float h = a.Max((Vector2 v) => v.y);
        return new Bounds(new Vector3((c + d) * 0.5f, b, (g + h) * 0.5f), new Vector3(Mathf.Max(0.01f, d - c), 0.01f, Mathf.Max(0.01f, h - g)));
    }

    /// <summary>
    /// Collects one load entry per scene object whose name contains slabNameMustContain and that
    /// lies within slabPickYTolerance of the lowest such object. Spans and yaw come from
    /// MeasureObjectFootprint. When a named child's data parses, its position and load replace the
    /// measured ones, and its size does too if both sides are positive. Area holds the signed load
    /// itself, not a load times a length as for walls.
    /// </summary>
    private List<LoadEntry> CollectPileLoads()
    {
        var candidates = Object.FindObjectsOfType<Transform>(true)
            .Where(t => t.gameObject.name.Contains(slabNameMustContain))
            .Select(t => t.gameObject)
            .Distinct()
            .ToList();

        // Returning early matters, because Min on an empty list would throw.
        if (candidates.Count == 0)
            return new List<LoadEntry>();

        // Example: candidates at Y 0, 0.5 and 3 with tolerance 1 keep the first two.
        float targetHeight = candidates.Min(go => go.transform.position.y);
        var atLevel = candidates
            .Where(go => Mathf.Abs(go.transform.position.y - targetHeight) <= slabPickYTolerance)
            .ToList();

        var result = new List<LoadEntry>(atLevel.Count);
        foreach (var go in atLevel)
        {
            var footprint = MeasureObjectFootprint(go);
            float spanMin = footprint.Item1;
            float spanMax = footprint.Item2;
            float yaw = footprint.Item3;

            float x = go.transform.position.x;
            float z = go.transform.position.z;
            float y = go.transform.position.y;
            float length = spanMin;
            float width = spanMax;
            float load = 0f;

            if (TryFindNamedTransform(go, out string dataName) &&
                ParseElementData(dataName, out float px, out float pz, out float py, out float rotation, out float pLength, out float pWidth, out float pLoad))
            {
                x = px;
                z = pz;
                y = py;
                if (pLength > 0f && pWidth > 0f)
                {
                    length = pLength;
                    width = pWidth;
                }
                load = pLoad;
            }

            // The load stays 0 when no element data parses.
            float q = loadsCompressionNegative ? -Mathf.Abs(load) : Mathf.Abs(load);
            var center = new Vector3(x, y, z);

            // DeltaAngle(0, yaw) brings the yaw into the range -180..180, so 270 is stored as -90.
            result.Add(new LoadEntry
            {
                Label = go.name,
                Center = center,
                Length = length,
                Width = width,
                Thickness = Mathf.DeltaAngle(0f, yaw),
                Area = q
            });
        }

        return result;
    }

    // =======================================
    // ГЕОМЕТРИЧЕСКИЙ РАСЧЕТ КВАДРАТА (Utility)
    // =======================================
    private static Bounds ComputeFootprintBoundsFlat(List<Vector2> a, float b)
    {
        // Same computation as ComputeFootprintBounds2, with the same 0.01 floors and the same
        // exception on an empty list.
        float c = a.Min((Vector2 v) => v.x);
        float d = a.Max((Vector2 v) => v.x);
        float g = a.Min((Vector2 v) => v.y);
        float h = a.Max((Vector2 v) => v.y);
        return new Bounds(new Vector3((c + d) * 0.5f, b, (g + h) * 0.5f), new Vector3(Mathf.Max(0.01f, d - c), 0.01f, Mathf.Max(0.01f, h - g)));
    }
}
