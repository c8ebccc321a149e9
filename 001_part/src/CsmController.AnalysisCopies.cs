/*
 * Runs one structural analysis pass for the single tagged zone object in the scene and draws the
 * resulting diagrams. RunAnalysis2 reads loads, coefficients, floor count and cell size from the
 * UI. It rebuilds the finite-element grid, turns it into feature rows on the CPU or through a
 * compute shader, and derives slab, mass and wind figures. It then runs three prediction passes,
 * for deflection and the two moment directions, and hands each result to BuildNetwork.
 * BuildStructureVisuals turns a value table into smoothed, coloured cell geometry, optional export
 * files and the summary fields that RunAnalysis2 later adds up. ApplyDiagramSelection shows
 * exactly one of the diagram groups at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using System.Text;
using System.IO;

public partial class CsmController : MonoBehaviour
{

    public void RunAnalysis2()
    {
        // The run is refused unless the progress bar is green; savedIndex 0 or 1 picks which
        // message is shown, and any other index returns silently.
        if (progressBar.color != Color.green)
        {
            InfoPanelAnimator infoAnimator = new InfoPanelAnimator();
            if (savedIndex == 0) StartCoroutine(infoAnimator.ShowMessage(InfoPanel, AppText.LabelStrings.xg(), 2655));
            if (savedIndex == 1) StartCoroutine(infoAnimator.ShowMessage(InfoPanel, AppText.LabelStrings.xh(), -1708));
            return;
        }

        if (!InputValidator.IsLicensed()) return;

        // The start time is stored in a field so the elapsed-seconds label at the end covers the
        // whole run, including everything done in between.
        CalcStartedUtc = DateTime.UtcNow;

        // All numeric inputs are parsed before any scene state is cleared, so a bad entry throws
        // here and leaves the previous model untouched. float.Parse uses the current culture, so
        // the decimal separator must match it.
        VremenLoad = float.Parse(Nvremen.text.Trim());
        PostLoad = float.Parse(Npost.text.Trim());
        VremenCoefficient = float.Parse(Kvremen.options[Kvremen.value].text.Trim());
        PostCoefficient = float.Parse(Kpost.options[Kpost.value].text.Trim());
        int floorCount = int.Parse(NumEtagey.text.Trim());
        // The dropdown value is divided by 1000 to get the cell size in metres. For example, "250"
        // gives 0.25.
        float cellSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000;

        ZoneObjects.Clear();
        ClearFemNet();

        List<GameObject> zoneCandidates = new List<GameObject>();
        // Only active objects are scanned, sorted by instance ID. A zone must have a name 5 to 16
        // characters long whose first four characters equal the label prefix.
        foreach (GameObject gameObject in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (gameObject.name.Length > 4 && gameObject.name.Length < 17 && gameObject.name.Substring(0, 4) == AppText.LabelStrings.xi())
            {
                zoneCandidates.Add(gameObject);
            }
        }
        ZoneObjectCount = zoneCandidates.Count;
        // The first matching object becomes the model; its first child's name is split on
        // underscores and needs at least three parts.
        FemObject = zoneCandidates[0];
        List<string> nameParts = ((FemObject.transform.GetChild(0).gameObject).name).Split('_').ToList();
        // Both elevations come from that child name in millimetres. For a child named with parts
        // "…_12000_200", the top elevation is 12000 / 1000 - 5 = 7 and the base elevation is 200 /
        // 1000 = 0.2.
        BaseElevation = float.Parse(nameParts[2].Trim()) / 1000;
        topElevation = float.Parse(nameParts[1].Trim()) / 1000 - 5;
        // One slider value sets the display scale of all three diagrams in a fixed ratio. For
        // example, 100 gives 0.1 for deflection, 0.2 for moment X and 1 for moment Y.
        float sliderValue = float.Parse(SliderIndex.options[SliderIndex.value].text.Trim());
        float deltaScale = sliderValue / 1000;
        float momentXScale = sliderValue / 500;
        float momentYScale = sliderValue / 100;

        // The model is rebuilt and analysed only when at most one zone object was found. With
        // more, this block is skipped, but the summary, hiding and reset steps after it still run.
        if (ZoneObjectCount >= 0 && ZoneObjectCount <= 1)
        {
            // RebuildFemModel has to run before the next line, which reads the rebuilt
            // pilonPoints, and before the feature rows are computed from PylonPoints.
            RebuildFemModel();
            NumFEM.text = pilonPoints.Count.ToString();

            double[][] features = new double[pilonPoints.Count][];
            // Mode 0 builds the feature rows on the CPU over the full index range. Mode 1 passes
            // the same centres and neighbour groups to a compute shader extractor.
            if (ComputeModeDropdown.value == 0) features = ComputeFemRows(0, pilonPoints.Count, PylonPoints);
            if (ComputeModeDropdown.value == 1)
            {
                FeatureExtractor extractor = new FeatureExtractor
                {
                    shader = computeShaderData,
                    centers = pilonPoints,
                    neighborGroups = PylonPoints,
                    referencePoints = ParseNamedPoints(PylonPoints)
                };
                extractor.ExtractFeatures();
                features = extractor.featureRows;
            }

            string[] featureTexts = Array.ConvertAll(features[0], e => e.ToString());
            string.Join(AppText.LabelStrings.xj(), featureTexts);

            // pointCount is the total of all neighbour group sizes, not the number of centres. For
            // example, a cell size of 0.5 with 400 centres gives an area of 100; with 50 points
            // Beton = 16 / (100 / 50) = 8.
            int pointCount = PylonPoints.Sum(e => e.Count);
            float slabArea = cellSize * cellSize * pilonPoints.Count;
            Beton = 16 / (slabArea / pointCount);
            Betonoemkost.text = Math.Round(Beton, 4).ToString();

            // Every input of the building model is assigned before UpdateBuildingMassAndResponse
            // is called. The frequency, displacement and acceleration it produces are read
            // straight afterwards.
            BuildingData.structuralElements = PylonObjects;
            BuildingData.numFloors = floorCount;
            // The floor weight is cell count times cell area times slab thickness times the fixed
            // factors. The summed load uses the same area; for example, loads 2 and 3 on 400 cells
            // of 0.25 give 5 × 400 × 0.0625 = 125.
            BuildingData.weightFloor = pilonPoints.Count * cellSize * cellSize * BaseElevation * 2700 * 2400 * 9.81f;
            BuildingData.sumLoads = (VremenLoad + PostLoad) * pilonPoints.Count * cellSize * cellSize;
            BuildingData.slabThickness = BaseElevation;
            BuildingData.windDirection = new Vector3(ZoneBoxSlider.WindX, 0, ZoneBoxSlider.WindZ);
            BuildingData.windPressure = float.Parse(WindPresure.text.Trim());
            // The modulus field is entered in units scaled by 10^9, so an entry of 30 becomes
            // 3e10.
            BuildingData.modulusOfElasticity = float.Parse(YngModules.text.Trim()) * 1000000000;
            BuildingData.dragCoefficient = float.Parse(WindResist.text.Trim());
            BuildingData.UpdateBuildingMassAndResponse();
            ConcreteFactorText.text = Math.Round(BuildingData.naturalFrequency, 3).ToString();
            // Displacement is shown multiplied by 1000 and rounded to a whole number; for example,
            // 0.0123 is shown as 12.
            DisWind.text = Math.Round((BuildingData.maxDisplacement * 1000), 0).ToString();
            Uskorenie.text = Math.Round(BuildingData.maxAcceleration, 3).ToString();

            // Eccentricities are computed and shown only when the seismic toggle exists and is on.
            // Otherwise the three labels get fixed texts, provided the index label exists.
            if (BuildingData != null && SeismicToggle != null && SeismicToggle.isOn)
            {
                BuildingData.ComputeEccentricityUnitScaled();
                if (ElasticityText != null)
                {
                    ExText.text = BuildingData.seismicEccentricityX.ToString(AppText.LabelStrings.xk(), CultureInfo.InvariantCulture);
                    EyText.text = BuildingData.seismicEccentricityZ.ToString(AppText.LabelStrings.xl(), CultureInfo.InvariantCulture);
                    ElasticityText.text = BuildingData.seismicEccentricityIndex.ToString(AppText.LabelStrings.xm(), CultureInfo.InvariantCulture);
                }
            }
            else if (ElasticityText != null)
            {
                ExText.text = AppText.LabelStrings.xn();
                EyText.text = AppText.LabelStrings.xo();
                ElasticityText.text = AppText.LabelStrings.xp();
            }

            if (ComputeModeDropdown.value == 0)
            {
                // Each prediction pass has its own try block with an empty catch, so an exception
                // in one pass skips only that diagram and the others still run. Only the time
                // spent inside the predictor, not drawing, is added to ElapsedMilliseconds.
                try
                {
                    DateTime deltaStart = DateTime.UtcNow;
                    NeuralPredictor deltaPredictor = new NeuralPredictor
                    {
                        Weights1 = weights1,
                        Weights2 = weights2,
                        Weights3 = weights3,
                        Weights4 = weights4,
                        Inputs = features
                    };
                    // Each of the three CPU passes uses the same feature rows with its own four
                    // weight matrices. It hands its output rows to BuildNetwork with a distinct
                    // first argument, label and scale.
                    deltaPredictor.RunAll();
                    double[][] deltaRows = deltaPredictor.Outputs;
                    DateTime deltaEnd = DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(deltaEnd - deltaStart).TotalMilliseconds;
                    BuildNetwork(1000, deltaRows, AppText.LabelStrings.xq(), deltaScale);
                }
                catch { }
                try
                {
                    DateTime momentXStart = DateTime.UtcNow;
                    NeuralPredictor momentXPredictor = new NeuralPredictor
                    {
                        Weights1 = weights1Mx,
                        Weights2 = weights2Mx,
                        Weights3 = weights3Mx,
                        Weights4 = weights4Mx,
                        Inputs = features
                    };
                    momentXPredictor.RunAll();
                    double[][] momentXRows = momentXPredictor.Outputs;
                    DateTime momentXEnd = DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(momentXEnd - momentXStart).TotalMilliseconds;
                    BuildNetwork(8000, momentXRows, AppText.LabelStrings.xr(), momentXScale);
                }
                catch { }
                try
                {
                    DateTime momentYStart = DateTime.UtcNow;
                    NeuralPredictor momentYPredictor = new NeuralPredictor
                    {
                        Weights1 = weights1My,
                        Weights2 = weights2My,
                        Weights3 = weights3My,
                        Weights4 = weights4My,
                        Inputs = features
                    };
                    momentYPredictor.RunAll();
                    double[][] momentYRows = momentYPredictor.Outputs;
                    DateTime momentYEnd = DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(momentYEnd - momentYStart).TotalMilliseconds;
                    BuildNetwork(6000, momentYRows, AppText.LabelStrings.xs(), momentYScale);
                }
                catch { }
            }
            if (ComputeModeDropdown.value == 1)
            {

                try
                {
                    DateTime deltaGpuStart = DateTime.UtcNow;

                    // The GPU solver's shader is picked by SharedState.Mode: 1, 0 and 2 each map
                    // to a different shader, and any other mode leaves it unassigned.
                    ComputeSolver deltaSolver = new ComputeSolver();
                    if (SharedState.Mode == 1) deltaSolver.shader = FEMnetV2;
                    if (SharedState.Mode == 0) deltaSolver.shader = FEMnetPRO;
                    if (SharedState.Mode == 2) deltaSolver.shader = FEMnetMini;

                    // The GPU pass takes the four weight matrices and the four bias vectors of the
                    // deflection set. Its four scale and limit constants differ from those of the
                    // two moment passes.
                    deltaSolver.sourceRows = features;
                    deltaSolver.weightMatrix = weights1;
                    deltaSolver.kernelMatrix = weights2;
                    deltaSolver.gridMatrix = weights3;
                    deltaSolver.mapMatrix = weights4;
                    deltaSolver.biasVector = bias1;
                    deltaSolver.scaleVector = bias2;
                    deltaSolver.thresholdVector = bias3;
                    deltaSolver.rateVector = bias4;
                    deltaSolver.positiveScale = 1000;
                    deltaSolver.negativeScale = 2000;
                    deltaSolver.positiveLimit = 3000;
                    deltaSolver.negativeLimit = 8000;
                    deltaSolver.Execute();
                    DateTime deltaGpuEnd = DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(deltaGpuEnd - deltaGpuStart).TotalMilliseconds;
                    double[][] deltaGpuRows = deltaSolver.resultRows;
                    BuildNetwork(2000, deltaGpuRows, AppText.LabelStrings.xt(), deltaScale);
                }
                catch { }

                try
                {
                    DateTime momentXGpuStart = DateTime.UtcNow;

                    ComputeSolver momentXSolver = new ComputeSolver();
                    if (SharedState.Mode == 1) momentXSolver.shader = FEMnetV2;
                    if (SharedState.Mode == 0) momentXSolver.shader = FEMnetPRO;
                    if (SharedState.Mode == 2) momentXSolver.shader = FEMnetMini;

                    momentXSolver.sourceRows = features;
                    // This moment pass uses the Mx weight and bias set and its own constants, but
                    // otherwise follows the same timing, execute and hand-off steps as the
                    // deflection pass.
                    momentXSolver.weightMatrix = weights1Mx;
                    momentXSolver.kernelMatrix = weights2Mx;
                    momentXSolver.gridMatrix = weights3Mx;
                    momentXSolver.mapMatrix = weights4Mx;
                    momentXSolver.biasVector = bias1Mx;
                    momentXSolver.scaleVector = bias2Mx;
                    momentXSolver.thresholdVector = bias3Mx;
                    momentXSolver.rateVector = bias4Mx;
                    momentXSolver.positiveScale = 9000;
                    momentXSolver.negativeScale = 4000;
                    momentXSolver.positiveLimit = 6000;
                    momentXSolver.negativeLimit = 7000;
                    momentXSolver.Execute();
                    DateTime momentXGpuEnd = DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(momentXGpuEnd - momentXGpuStart).TotalMilliseconds;
                    double[][] momentXGpuRows = momentXSolver.resultRows;
                    BuildNetwork(7000, momentXGpuRows, AppText.LabelStrings.xu(), momentXScale);
                }
                catch { }

                try
                {
                    DateTime momentYGpuStart = DateTime.UtcNow;

                    ComputeSolver momentYSolver = new ComputeSolver();
                    if (SharedState.Mode == 1) momentYSolver.shader = FEMnetV2;
                    if (SharedState.Mode == 0) momentYSolver.shader = FEMnetPRO;
                    if (SharedState.Mode == 2) momentYSolver.shader = FEMnetMini;

                    momentYSolver.sourceRows = features;
                    // This pass uses the My weight and bias set and passes 6000 as BuildNetwork's
                    // first argument, the same value the CPU My pass uses.
                    momentYSolver.weightMatrix = weights1My;
                    momentYSolver.kernelMatrix = weights2My;
                    momentYSolver.gridMatrix = weights3My;
                    momentYSolver.mapMatrix = weights4My;
                    momentYSolver.biasVector = bias1My;
                    momentYSolver.scaleVector = bias2My;
                    momentYSolver.thresholdVector = bias3My;
                    momentYSolver.rateVector = bias4My;
                    momentYSolver.positiveScale = 7000;
                    momentYSolver.negativeScale = 4000;
                    momentYSolver.positiveLimit = 5000;
                    momentYSolver.negativeLimit = 6000;
                    momentYSolver.Execute();
                    DateTime momentYGpuEnd = DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(momentYGpuEnd - momentYGpuStart).TotalMilliseconds;
                    double[][] momentYGpuRows = momentYSolver.resultRows;
                    BuildNetwork(6000, momentYGpuRows, AppText.LabelStrings.xv(), momentYScale);
                }
                catch { }
            }
            else
            {
                // This else pairs only with the mode 1 check above. It therefore runs for every
                // other dropdown value, including mode 0 right after the three CPU passes.
                InfoPanelAnimator warningAnimator = new InfoPanelAnimator();
                if (savedIndex == 0) StartCoroutine(warningAnimator.ShowMessage(InfoPanel, AppText.LabelStrings.xw(), 6000));
                if (savedIndex == 1) StartCoroutine(warningAnimator.ShowMessage(InfoPanel, AppText.LabelStrings.xx(), 7480));
            }

        }

        // The moment and deflection terms in this sum are written only in the mode 1 branch of
        // BuildStructureVisuals. In other modes, the values left from an earlier run or the field
        // defaults are added.
        Summary = Beton + SummaAbsMx + SummaAbsMy + SummaDim + SummaMx + SummaMy;
        SumPokazatel.text = Math.Round(Summary, 4).ToString();

        // The source zone object is hidden once its diagrams exist, and clearing is enabled only
        // after a completed run.
        FemObject.SetActive(false);
        ClearButton.interactable = true;
        PereklychenieIpyr();
        ComputeZoneLoadLabelsDefault();

        DateTime timerEnd = DateTime.UtcNow;
        // The label joins whole seconds since CalcStartedUtc with the milliseconds summed across
        // the prediction passes. The sum is reset to zero so the next run starts counting afresh.
        timer.text = ((int)(timerEnd - CalcStartedUtc).TotalSeconds).ToString() + AppText.LabelStrings.xy() + ElapsedMilliseconds.ToString() + AppText.LabelStrings.xz();
        ElapsedMilliseconds = 0;
    }

    /// <summary>
    /// Turns a table of rows (value, x, z) into cell geometry, coloured per point. The mode string
    /// picks how values map to height, and the dropdown picks CPU or compute shader for smoothing,
    /// colouring, drawing and export. heightScale also becomes the colorizer's sample count on the
    /// GPU path.
    /// </summary>
    public void BuildStructureVisuals(float smoothing, double[][] table, string mode, float heightScale)
    {
        PanelRenderState state = new PanelRenderState();
        state.Features = table;
        state.HeightScale = heightScale;
        state.Owner = this;
        GameObject container = new GameObject(AppText.LabelStrings.ya());
        List<GameObject> createdObjects = new List<GameObject>();
        Vector3[] rawPoints = new Vector3[table.Length];

        // In this mode, values below 10 are treated as zero, and height is -value / 1000 - 5. For
        // example, 2500 maps to -7.5, while 8 maps to -5.
        if (mode == AppText.LabelStrings.yb())
        {
            for (int i = 0; i < table.Length; i++)
            {
                double rawValue = table[i][0];
                if (rawValue < 10.000) rawValue = 0;
                rawPoints[i] = new Vector3((float)table[i][1], -(float)rawValue / 1000 - 5, (float)table[i][2]);
            }
        }
        // The other two modes use value / 500 + 10, so a value of 1000 lands at height 12.
        if (mode == AppText.LabelStrings.yc())
        {
            for (int i = 0; i < table.Length; i++) rawPoints[i] = new Vector3((float)table[i][1], (float)table[i][0] / 500 + 10, (float)table[i][2]);
        }
        if (mode == AppText.LabelStrings.yd())
        {
            for (int i = 0; i < table.Length; i++) rawPoints[i] = new Vector3((float)table[i][1], (float)table[i][0] / 500 + 10, (float)table[i][2]);
        }

        // Points is replaced by the smoother's or kernel's output; neither is assigned for a
        // dropdown value other than 0 or 1.
        state.Points = new Vector3[rawPoints.Length];
        if (ComputeModeDropdown.value == 0)
        {
            CpuSmoother smoother = new CpuSmoother
            {
                smoothness = smoothing,
                points = rawPoints
            };
            state.Points = smoother.bgl();
        }
        if (ComputeModeDropdown.value == 1)
        {
            VectorKernelRunner kernelRunner = new VectorKernelRunner
            {
                shader = computeShader,
                threshold = smoothing,
                inputPoints = rawPoints
            };
            kernelRunner.Execute();
            state.Points = kernelRunner.outputPoints;
        }

        state.ZoneAreas = new List<float>();
        // ZoneAreas keeps only the smoothed heights. The range labels, summary figures and
        // colorizer below all read these, not the raw table values.
        foreach (Vector3 p in state.Points) { state.ZoneAreas.Add(p.y); }

        float cellSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000;
        GameObject template = GameObject.CreatePrimitive(PrimitiveType.Cube);
        template.transform.localScale = new Vector3(cellSize, 0.1f, cellSize);
        // The fourth material found under the resource path is used, so at least four materials
        // must exist there.
        Material material = Resources.LoadAll<Material>(AppText.LabelStrings.ye())[3];
        template.GetComponent<MeshRenderer>().material = material;

        // Both arrays are sized to the point count before the parallel or GPU step fills them; the
        // drawing loops read them by the same index.
        state.AdjustedPoints = new Vector3[state.ZoneAreas.Count];
        state.Colors = new Color[state.ZoneAreas.Count];

        if (ComputeModeDropdown.value == 0)
        {
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };
            // state.ProcessPoint is called once per index with up to one worker per processor
            // core, so the calls can run concurrently.
            Parallel.For(0, state.ZoneAreas.Count, parallelOptions, state.ProcessPoint);
        }
        if (ComputeModeDropdown.value == 1)
        {
            PointColorizer colorizer = new PointColorizer
            {
                shader = computeShader,
                values = state.ZoneAreas,
                points = state.Points,
                sampleCount = (int)state.HeightScale
            };
            colorizer.Colorize();
            state.AdjustedPoints = colorizer.resultPositions;
            state.Colors = colorizer.resultColors;
        }

        if (ComputeModeDropdown.value == 0)
        {
            // The three modes set cell height differently: a flat 0.1, the adjusted height times
            // 100, or the adjusted height times 55.
            if (mode == AppText.LabelStrings.yf())
            {
                for (int i = 0; i < state.AdjustedPoints.Length; i++)
                {
                    GameObject cell = GameObject.Instantiate(template, state.AdjustedPoints[i], Quaternion.identity);
                    cell.transform.localScale = new Vector3(cellSize, 0.1f, cellSize);
                    cell.GetComponent<MeshRenderer>().material.color = state.Colors[i];
                    createdObjects.Add(cell);
                }
            }
            if (mode == AppText.LabelStrings.yg())
            {
                for (int i = 0; i < state.AdjustedPoints.Length; i++)
                {
                    GameObject cell = GameObject.Instantiate(template, state.AdjustedPoints[i], Quaternion.identity);
                    cell.transform.localScale = new Vector3(cellSize, state.AdjustedPoints[i].y * 100, cellSize);
                    cell.GetComponent<MeshRenderer>().material.color = state.Colors[i];
                    createdObjects.Add(cell);
                }
            }
            if (mode == AppText.LabelStrings.yh())
            {
                for (int i = 0; i < state.AdjustedPoints.Length; i++)
                {
                    GameObject cell = GameObject.Instantiate(template, state.AdjustedPoints[i], Quaternion.identity);
                    cell.transform.localScale = new Vector3(cellSize, state.AdjustedPoints[i].y * 55, cellSize);
                    cell.GetComponent<MeshRenderer>().material.color = state.Colors[i];
                    createdObjects.Add(cell);
                }
            }
            // The template cube is destroyed once all copies exist. The shared point lists that
            // RunAnalysis2 built its features from are emptied at this point.
            Destroy(template);
            PylonPoints.Clear();
            pilonPoints.Clear();

            float vremen = float.Parse(Nvremen.text.Trim());
            float post = float.Parse(Npost.text.Trim());
            float vremenFactor = float.Parse(Kvremen.options[Kvremen.value].text.Trim());
            float postFactor = float.Parse(Kpost.options[Kpost.value].text.Trim());
            float thickness = BaseElevation;

            // Two loads are built from slab thickness and the two load entries, one of them with
            // each entry divided by its coefficient. For example, t = 0.2, loads 200 and 100 with
            // coefficients 2 and 1 give 800 and 700. These in turn give a moment factor of 800 /
            // 1500 ≈ 0.533 and a deflection factor of 700 / 1000 × 5000 = 3500.
            float fullLoad = thickness * 2500 + vremen + post;
            float reducedLoad = thickness * 2500 + vremen / vremenFactor + post / postFactor;
            float momentFactor = fullLoad / 1500;
            float deltaFactor = reducedLoad / 1000 * (1000 / thickness);
            if (mode == AppText.LabelStrings.yi())
            {
                // The range label undoes the display offset of each mode (10, 4.5 or 5.5) and
                // rescales by 1000 and the factor. An empty point set makes Max throw here.
                float maxValue = (state.ZoneAreas.Max() - 10) * 1000 * deltaFactor;
                float minValue = (state.ZoneAreas.Min() - 10) * 1000 * deltaFactor;
                string rangeText = minValue.ToString() + AppText.LabelStrings.yj() + maxValue.ToString();
                // Each diagram's cubes are merged into one object at a fixed offset and the top
                // elevation. It is parented under that diagram's group, which
                // ApplyDiagramSelection later switches on or off.
                CombineMeshesToObject(createdObjects, new Vector3(-0.5f, topElevation, 0), rangeText).transform.SetParent(displasment.transform);
            }
            if (mode == AppText.LabelStrings.yk())
            {
                float maxValue = (state.ZoneAreas.Max() - 4.5f) * 1000 * momentFactor;
                float minValue = (state.ZoneAreas.Min() - 4.5f) * 1000 * momentFactor;
                string rangeText = minValue.ToString() + AppText.LabelStrings.yl() + maxValue.ToString();
                CombineMeshesToObject(createdObjects, new Vector3(1, topElevation, 4.5f), rangeText).transform.SetParent(GroupMx.transform);
            }
            if (mode == AppText.LabelStrings.ym())
            {
                float maxValue = (state.ZoneAreas.Max() - 5.5f) * 1000 * momentFactor;
                float minValue = (state.ZoneAreas.Min() - 5.5f) * 1000 * momentFactor;
                string rangeText = minValue.ToString() + AppText.LabelStrings.yn() + maxValue.ToString();
                CombineMeshesToObject(createdObjects, new Vector3(1, topElevation, -4), rangeText).transform.SetParent(GroupMy.transform);
            }

            if (CreateFEMNETdata.isOn)
            {
                // The export scale defaults to 4000 and is replaced per mode. Each exported value
                // is (height - 12) × scale, so a point at height 12 always exports as 0.
                float scaleFactor = 4000;
                if (mode == AppText.LabelStrings.yo())
                {
                    scaleFactor = 1000 * deltaFactor;
                }
                if (mode == AppText.LabelStrings.yp())
                {
                    scaleFactor = 1500 * momentFactor;
                }
                if (mode == AppText.LabelStrings.yq())
                {
                    scaleFactor = -4000 * momentFactor;
                }
                List<List<string>> rows = new List<List<string>>();
                for (int i = 0; i < state.Points.Length; i++)
                {
                    List<string> row = new List<string>();
                    row.Add(state.Points[i].x.ToString(CultureInfo.InvariantCulture));
                    row.Add(state.Points[i].z.ToString(CultureInfo.InvariantCulture));
                    row.Add(((state.Points[i].y - 12) * scaleFactor).ToString(CultureInfo.InvariantCulture));
                    rows.Add(row);
                }
                string folder = Application.persistentDataPath + AppText.LabelStrings.yr();
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.ys());
                }
                string fileName = NameSaveFile.text.Trim();
                StringBuilder emptyLine = new StringBuilder();
                // The file is opened in append mode, so repeated runs with the same name and mode
                // add rows rather than replace them. Each row is x, z and the scaled value written
                // with invariant culture and joined by the separator label.
                StreamWriter writer = new StreamWriter(Application.persistentDataPath + AppText.LabelStrings.yt() + fileName + AppText.LabelStrings.yu() + mode + AppText.LabelStrings.yv(), true);
                for (int i = 0; i < rows.Count; i++)
                {
                    for (int l = 0; l < rows[i].Count; l++)
                    {
                        if (l < rows[i].Count - 1)
                        {
                            writer.Write(rows[i][l] + AppText.LabelStrings.yw());
                        }
                        if (l == rows[i].Count - 1)
                        {
                            writer.Write(rows[i][l]);
                        }
                    }
                    // The StringBuilder is empty, so this writes only a line break after each row.
                    writer.WriteLine(emptyLine);
                }
                writer.Close();
            }

            Destroy(container);
            // The per-point cubes are destroyed once they have been handed to
            // CombineMeshesToObject.
            for (int j = 0; j < createdObjects.Count; j++) Destroy(createdObjects[j]);
        }
        if (ComputeModeDropdown.value == 1)
        {
            Destroy(template);
            PylonPoints.Clear();
            pilonPoints.Clear();


            float thickness = BaseElevation;

            // This branch uses the load fields cached by RunAnalysis2 instead of parsing the text
            // fields again. Its moment factor is negative (full load / -1700), and its deflection
            // factor divides by 1500 rather than 1000.
            float fullLoad = thickness * 2500 + VremenLoad + PostLoad;
            float reducedLoad = thickness * 2500 + VremenLoad / VremenCoefficient + PostLoad / PostCoefficient;
            float momentFactor = fullLoad / -1700;
            float deltaFactor = reducedLoad / 1500 * (1000 / thickness);
            if (CreateFEMNETdata.isOn)
            {
                // The directory is filled in only on first use and is then reused by later calls;
                // the file name is read again on every call.
                if (string.IsNullOrWhiteSpace(saveDirectory))
                {
                    saveDirectory = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.yx(), AppText.LabelStrings.yy());
                }

                baseFileName = NameSaveFile.text.Trim();

                ExportPointsToFile(state.Points, saveDirectory, baseFileName, mode, deltaFactor, momentFactor, false);
            }
            // The label height is read again from the first child's name; for example, a second
            // part of 12000 gives 12000 / 10000 - 0.1 = 1.1.
            float labelHeight = float.Parse(FemObject.transform.GetChild(0).gameObject.name.Split('_').ToList()[1].Trim()) / 10000 - 0.1f;

            if (mode == AppText.LabelStrings.yz())
            {
                float maxValue = (state.ZoneAreas.Max() - 10) * 1000 * deltaFactor;
                float minValue = (state.ZoneAreas.Min() - 10) * 1000 * deltaFactor;
                string rangeText = minValue.ToString() + AppText.LabelStrings.za() + maxValue.ToString();

                // The renderer's distance limit is five cell sizes; for example, a cell size of
                // 0.25 gives 1.25.
                DebugPlaneRenderer planeRenderer = new DebugPlaneRenderer
                {
                    debugPlanePrefab = FEMnetTextures,
                    maxDistance = 4 * cellSize + cellSize
                };
                planeRenderer.RenderPointTexture(state.AdjustedPoints, state.Colors, FemObject, computeShaderTextures, -5, rangeText, labelHeight, displasment.transform);
                // SummaDim averages |height - 5| and scales it by -500. For example, heights 6 and
                // 3 give (1 + 2) × -500 / 2 = -750.
                SummaDim = state.ZoneAreas.Sum(v => Mathf.Abs(v - 5)) * -500 / state.ZoneAreas.Count;
                ProgibPokazatel.text = Math.Round(SummaDim, 4).ToString();
            }
            if (mode == AppText.LabelStrings.zb())
            {
                float maxValue = (state.ZoneAreas.Max() - 10) * 1000 * momentFactor;
                float minValue = (state.ZoneAreas.Min() - 10) * 1000 * momentFactor;
                string rangeText = minValue.ToString() + AppText.LabelStrings.zc() + maxValue.ToString();

                DebugPlaneRenderer planeRenderer = new DebugPlaneRenderer
                {
                    debugPlanePrefab = FEMnetTextures,
                    maxDistance = 4 * cellSize + cellSize
                };
                planeRenderer.RenderPointTexture(state.AdjustedPoints, state.Colors, FemObject, computeShaderTextures, 5, rangeText, labelHeight, GroupMx.transform);
                // SummaMx is the absolute value of the mean signed offset from 5, and SummaAbsMx
                // is the mean absolute offset. For heights 6 and 3, these are |(1 - 2) / 2| = 0.5
                // and 3 / 2 = 1.5.
                SummaMx = Math.Abs(state.ZoneAreas.Sum(v => v - 5) / state.ZoneAreas.Count);
                MxPokazatel.text = Math.Round(SummaMx, 4).ToString();
                SummaAbsMx = state.ZoneAreas.Sum(v => Mathf.Abs(v - 5)) / state.ZoneAreas.Count;
                MxAbsPokazatel.text = Math.Round(SummaAbsMx, 4).ToString();
            }
            if (mode == AppText.LabelStrings.zd())
            {
                float maxValue = (state.ZoneAreas.Max() - 10) * 1000 * momentFactor;
                float minValue = (state.ZoneAreas.Min() - 10) * 1000 * momentFactor;
                string rangeText = minValue.ToString() + AppText.LabelStrings.ze() + maxValue.ToString();

                DebugPlaneRenderer planeRenderer = new DebugPlaneRenderer
                {
                    debugPlanePrefab = FEMnetTextures,
                    maxDistance = 4 * cellSize + cellSize
                };
                planeRenderer.RenderPointTexture(state.AdjustedPoints, state.Colors, FemObject, computeShaderTextures, -5, rangeText, labelHeight, GroupMy.transform);
                // The My figures use the same two averages as the Mx ones. Both feed the overall
                // Summary total in RunAnalysis2.
                SummaMy = Math.Abs(state.ZoneAreas.Sum(v => v - 5) / state.ZoneAreas.Count);
                MyPokazatel.text = Math.Round(SummaMy, 4).ToString();
                SummaAbsMy = state.ZoneAreas.Sum(v => Mathf.Abs(v - 5)) / state.ZoneAreas.Count;
                MyAbsPokazatel.text = Math.Round(SummaAbsMy, 4).ToString();
            }
        }
    }

    /// <summary>
    /// Dropdown values 0 to 8 are handled: 0 hides all eight groups, and each of 1 to 8 activates
    /// one group, hides the others, and starts ShowInfoCoroutine for the one shown. Any other value
    /// leaves the current visibility unchanged.
    /// </summary>
    public void ApplyDiagramSelection()
    {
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
            // The coroutine is started only after the group is activated, because Unity does not
            // run coroutines on inactive objects; here it is started from this controller.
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
}
