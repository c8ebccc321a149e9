/*
 * Runs one structural calculation from UI inputs and writes the results back to UI text fields.
 * FEMnetData1 first finds the single zone object in the scene. It then calls RebuildFemModel,
 * which fills pilonPoints and PylonPoints. Those points become input rows for three network
 * passes, on the CPU through NeuralPredictor or on the GPU through ComputeSolver, and each pass's
 * output goes to BuildNetwork. BuildingData is filled along the way for the mass, wind and
 * optional seismic results. RebuildFemModel reads FemObject, BaseElevation and topElevation, so
 * FEMnetData1 must set them before calling it. CombineMeshesToObject merges colored meshes into
 * one object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public partial class CsmController : MonoBehaviour
{
    /// <summary>
    /// Entry point for a full run. Each early return leaves the scene untouched. Once past those
    /// returns, the run clears the previous net before building a new one.
    /// </summary>
    public void FEMnetData1()
    {
        // A progress bar that is not green means the scene is still loading or drawing. savedIndex
        // picks which of two messages explains this, and the method then stops.
        if (progressBar.color != Color.green)
        {
            InfoPanelAnimator tpp = new InfoPanelAnimator();
            if (savedIndex == 0) StartCoroutine(tpp.ShowMessage(InfoPanel, $"Выполнение расчетной схемы недоступно. Пожалуйства, дождитесь окончания процесса загрузки/очистки сцены", 5000.0f));
            if (savedIndex == 1) StartCoroutine(tpp.ShowMessage(InfoPanel, $"Выполнение расчетной схемы недоступно. Пожалуйства, дождитесь окончания процесса отрисовки", 5000.0f));
            return;
        }
        // An unlicensed run returns here without any message.
        if (!InputValidator.IsLicensed()) return;
        // Weights are reloaded on every run, so the passes below read the current weight and bias
        // arrays.
        LoadNetworkWeights();
        // Start of the whole run. The timer text at the end subtracts this time.
        CalcStartedUtc = DateTime.UtcNow;
        // float.Parse uses the current culture and throws on text it cannot read. A bad input
        // therefore stops the run before ZoneObjects or the FEM net are cleared.
        VremenLoad = float.Parse(Nvremen.text.Trim()); PostLoad = float.Parse(Npost.text.Trim()); VremenCoefficient = float.Parse(Kvremen.options[Kvremen.value].text.Trim()); PostCoefficient = float.Parse(Kpost.options[Kpost.value].text.Trim());
        var NUMETAGEY = int.Parse(NumEtagey.text.Trim());
        // The selected option is divided by 1000, so an option of 500 gives a cell size of 0.5.
        var sizeFEM = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
        ZoneObjects.Clear();
        ClearFemNet();
        List<GameObject> mylist = new List<GameObject>();
        // Candidates are active objects whose name is 13 to 39 characters long and starts with the
        // 12-character prefix compared below.
        GameObject[] obj = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID); foreach (GameObject item in obj)
        { if (item.name.Length > 12 && item.name.Length < 40 && item.name.Substring(0, 12) == AppText.LabelStrings.th()) { mylist.Add(item); } }
        // ZoneObjectCount decides below whether the calculation runs. The first candidate becomes
        // FemObject.
        ZoneObjectCount = mylist.Count; FemObject = mylist[0];
        // The first child's name holds ';'-separated fields. For example, "a;3300;200" gives
        // topElevation 3.3 - 0.05 = 3.25 and BaseElevation 0.2.
        var array = FemObject.transform.GetChild(0).gameObject.name.Split(';').ToList();
        BaseElevation = float.Parse(array[2].Trim()) / 1000f; topElevation = (float.Parse(array[1].Trim()) / 1000f) - 0.05f;
        float ValIDO_KoeffEk = float.Parse(SliderIndex.options[SliderIndex.value].text.Trim());
        // The first pass gets the coefficient divided by 5 and the other two get it unchanged. A
        // coefficient of 10 gives 2, 10 and 10.
        float KoeffOdna5t = ValIDO_KoeffEk / 5f, KoeffOdna1t = ValIDO_KoeffEk / 1f, KoeffOdna1t1 = ValIDO_KoeffEk / 1f;
        // Only exactly one zone object starts the calculation. Any other count skips straight to
        // the summary.
        if (ZoneObjectCount < 2 && ZoneObjectCount > 0)
        {
            // Refreshes pilonPoints and PylonPoints, which every later step here reads.
            RebuildFemModel();
            NumFEM.text = pilonPoints.Count.ToString();
            // Both modes replace this array with their own rows.
            double[][] InputsAll = new double[pilonPoints.Count][];
            if (ComputeModeDropdown.value == 0) InputsAll = ComputeFemRows(0, pilonPoints.Count, PylonPoints);
            // Same points as the CPU path, but the features are computed by a compute shader.
            if (ComputeModeDropdown.value == 1) { FeatureExtractor csc = new FeatureExtractor { shader = computeShaderData, centers = pilonPoints, neighborGroups = PylonPoints, referencePoints = ParseNamedPoints(PylonPoints) }; csc.ExtractFeatures(); InputsAll = csc.featureRows; }
            int numGGG = PylonPoints.Sum(x => x.Count);
            float areaWALL = sizeFEM * sizeFEM * pilonPoints.Count;
            // Beton equals group entries divided by area. With 100 points of size 0.5 the area is
            // 25, and 50 entries give 2.
            Beton = 1f / (areaWALL / numGGG);
            Betonoemkost.text = ((Math.Round(Beton, 4)).ToString());
            // Floor weight is the cell count times cell area times BaseElevation, times 2500 · 1.1
            // · 9.81. With 100 cells, size 0.5 and elevation 0.2 this is 134887.5.
            BuildingData.structuralElements = PylonObjects; BuildingData.numFloors = NUMETAGEY; BuildingData.weightFloor = pilonPoints.Count * sizeFEM * sizeFEM * BaseElevation * 2500f * 1.1f * 9.81f;
            // Applied loads use the same cell area, scaled by 9.81.
            BuildingData.sumLoads = (VremenLoad + PostLoad) * pilonPoints.Count * sizeFEM * sizeFEM * 9.81f; BuildingData.slabThickness = BaseElevation;
            BuildingData.windDirection = new Vector3(ZoneBoxSlider.WindX, 0, ZoneBoxSlider.WindZ); BuildingData.windPressure = float.Parse(WindPresure.text.Trim());
            // The modulus text is multiplied by 1e9, so an entry of 30 becomes 3e10.
            BuildingData.modulusOfElasticity = float.Parse(YngModules.text.Trim()) * 1e9f; BuildingData.dragCoefficient = float.Parse(WindResist.text.Trim());
            // UpdateBuildingMassAndResponse runs only after every field above is set, and its
            // outputs are read right after. Displacement is multiplied by 1000 before rounding.
            BuildingData.UpdateBuildingMassAndResponse(); ConcreteFactorText.text = (Math.Round(BuildingData.naturalFrequency, 3).ToString());
            DisWind.text = (Math.Round(BuildingData.maxDisplacement * 1000f, 0).ToString()); Uskorenie.text = (Math.Round(BuildingData.maxAcceleration, 3).ToString());
            // Eccentricity is computed only when the seismic toggle is on. Otherwise the three
            // fields show "-".
            if (BuildingData != null && SeismicToggle != null && SeismicToggle.isOn) { BuildingData.ComputeEccentricityUnitScaled(); if (ElasticityText != null) { ExText.text = BuildingData.seismicEccentricityX.ToString("F3", CultureInfo.InvariantCulture); EyText.text = BuildingData.seismicEccentricityZ.ToString("F3", CultureInfo.InvariantCulture); ElasticityText.text = BuildingData.seismicEccentricityIndex.ToString("F5", CultureInfo.InvariantCulture); } }
            else if (ElasticityText != null) { ExText.text = "-"; EyText.text = "-"; ElasticityText.text = "-"; }
            // CPU path: three predictor runs, each with its own weight set. Each run sits in its
            // own try, so a failure skips only that pass and its BuildNetwork call.
            if (ComputeModeDropdown.value == 0)
            {
                try { DateTime vremia3 = DateTime.UtcNow;
                    NeuralPredictor MX = new NeuralPredictor { Weights1 = weights1, Weights2 = weights2, Weights3 = weights3, Weights4 = weights4, Inputs = InputsAll }; MX.RunAll(); double[][] outputsMx = MX.Outputs;
                    // Only network time is added to ElapsedMilliseconds. BuildNetwork time is
                    // excluded.
                    DateTime vremia4 = DateTime.UtcNow; ElapsedMilliseconds += (int)(vremia4 - vremia3).TotalMilliseconds;
                    // The first pass uses 1.5 and the first label. The other two passes use 0.8.
                    BuildNetwork(1.5f, outputsMx, AppText.LabelStrings.wu(), KoeffOdna5t);
                }
                catch { } 
                try { DateTime vremia3 = DateTime.UtcNow;
                    NeuralPredictor MX1 = new NeuralPredictor { Weights1 = weights1Mx, Weights2 = weights2Mx, Weights3 = weights3Mx, Weights4 = weights4Mx, Inputs = InputsAll }; MX1.RunAll(); double[][] outputsMx1 = MX1.Outputs;
                    DateTime vremia4 = DateTime.UtcNow; ElapsedMilliseconds += (int)(vremia4 - vremia3).TotalMilliseconds;
                    BuildNetwork(0.8f, outputsMx1, AppText.LabelStrings.wv(), KoeffOdna1t);
                }
                catch { } 
                try { DateTime vremia5 = DateTime.UtcNow;
                    NeuralPredictor MX2 = new NeuralPredictor { Weights1 = weights1My, Weights2 = weights2My, Weights3 = weights3My, Weights4 = weights4My, Inputs = InputsAll }; MX2.RunAll(); double[][] outputsMx2 = MX2.Outputs;
                    DateTime vremia6 = DateTime.UtcNow; ElapsedMilliseconds += (int)(vremia6 - vremia5).TotalMilliseconds;
                    BuildNetwork(0.8f, outputsMx2, AppText.LabelStrings.ww(), KoeffOdna1t1);
                }
                catch { }
            }
            else if (ComputeModeDropdown.value == 1)
            {
                 try { DateTime vremia3 = DateTime.UtcNow;
                    // SharedState.Mode values 0, 1 and 2 each select a different shader for the
                    // solver.
                    ComputeSolver MX = new ComputeSolver(); if (SharedState.Mode == 1) { MX.shader = FEMnetV2; }
                    if (SharedState.Mode == 0) { MX.shader = FEMnetPRO; }
                    if (SharedState.Mode == 2) { MX.shader = FEMnetMini; }
                    MX.sourceRows = InputsAll; MX.weightMatrix = weights1;
                    // This pass uses scales 1 and 1 with limits 1000 and 0. The next two passes
                    // use 1.5 and 1.2 with limits 17 and -10.
                    MX.kernelMatrix = weights2; MX.gridMatrix = weights3; MX.mapMatrix = weights4; MX.biasVector = bias1; MX.scaleVector = bias2; MX.thresholdVector = bias3; MX.rateVector = bias4; MX.positiveScale = 1;
                    MX.negativeScale = 1; MX.positiveLimit = 1000; MX.negativeLimit = 0; MX.Execute(); DateTime vremia4 = DateTime.UtcNow; ElapsedMilliseconds += (int)(vremia4 - vremia3).TotalMilliseconds;
                    double[][] outputsMx = MX.resultRows;
                    BuildNetwork(1.5f, outputsMx, AppText.LabelStrings.wu(), KoeffOdna5t);
                }
                catch { } 
                try { DateTime vremia3 = DateTime.UtcNow;
                    ComputeSolver MX = new ComputeSolver(); if (SharedState.Mode == 1) { MX.shader = FEMnetV2; }
                    if (SharedState.Mode == 0) { MX.shader = FEMnetPRO; }
                    if (SharedState.Mode == 2) { MX.shader = FEMnetMini; }
                    MX.sourceRows = InputsAll; MX.weightMatrix = weights1Mx;
                    // This pass has the same structure as the first GPU pass but uses the Mx
                    // weight and bias sets.
                    MX.kernelMatrix = weights2Mx; MX.gridMatrix = weights3Mx; MX.mapMatrix = weights4Mx; MX.biasVector = bias1Mx; MX.scaleVector = bias2Mx; MX.thresholdVector = bias3Mx; MX.rateVector = bias4Mx; MX.positiveScale = 1.5;
                    MX.negativeScale = 1.2; MX.positiveLimit = 17; MX.negativeLimit = -10; MX.Execute(); DateTime vremia4 = DateTime.UtcNow; ElapsedMilliseconds += (int)(vremia4 - vremia3).TotalMilliseconds;
                    double[][] outputsMx = MX.resultRows;
                    BuildNetwork(0.8f, outputsMx, AppText.LabelStrings.wv(), KoeffOdna1t);
                }
                catch { } 
                try { DateTime vremia5 = DateTime.UtcNow;
                    ComputeSolver MX = new ComputeSolver(); if (SharedState.Mode == 1) { MX.shader = FEMnetV2; }
                    if (SharedState.Mode == 0) { MX.shader = FEMnetPRO; }
                    if (SharedState.Mode == 2) { MX.shader = FEMnetMini; }
                    MX.sourceRows = InputsAll; MX.weightMatrix = weights1My;
                    // This pass uses the My sets and the same scales and limits as the Mx pass.
                    MX.kernelMatrix = weights2My; MX.gridMatrix = weights3My; MX.mapMatrix = weights4My; MX.biasVector = bias1My; MX.scaleVector = bias2My; MX.thresholdVector = bias3My; MX.rateVector = bias4My; MX.positiveScale = 1.5;
                    MX.negativeScale = 1.2; MX.positiveLimit = 17; MX.negativeLimit = -10; MX.Execute(); DateTime vremia6 = DateTime.UtcNow; ElapsedMilliseconds += (int)(vremia6 - vremia5).TotalMilliseconds;
                    double[][] outputsMx2 = MX.resultRows;
                    BuildNetwork(0.8f, outputsMx2, AppText.LabelStrings.ww(), KoeffOdna1t1);
                }
                catch { }
            }
            else { InfoPanelAnimator tpp = new InfoPanelAnimator(); if (savedIndex == 0) StartCoroutine(tpp.ShowMessage(InfoPanel, $"Модель не обсчитана. Необходим CS_Video GPU для квантовых вычислений", 5000.0f)); if (savedIndex == 1) StartCoroutine(tpp.ShowMessage(InfoPanel, $"Невозможно рассчитать. Необходим CS_Video GPU для квантовых вычислений", 5000.0f)); }
        }
        // The four Summa moment terms are each weighted by 5, while Beton and SummaDim count once.
        // Beton 2, moment terms 0.1 each and SummaDim 0.1 give 4.1.
        Summary = Beton + SummaAbsMx * 5f + SummaAbsMy * 5f + SummaDim + SummaMx * 5f + SummaMy * 5f;
        SumPokazatel.text = (Math.Round(Summary, 4).ToString());
        // The timer shows whole seconds for the run and the accumulated network milliseconds.
        // ElapsedMilliseconds is then reset so the next run starts from zero.
        FemObject.SetActive(false); ClearButton.interactable = true; PereklychenieIpyr(); ComputeZoneLoadLabelsDefault(); DateTime dateTime44 = DateTime.UtcNow; timer.text = ((int)(dateTime44 - CalcStartedUtc).TotalSeconds).ToString() + " с. ( FEMnet " + ElapsedMilliseconds.ToString() + " мс. )"; ElapsedMilliseconds = 0;
    }
    /// <summary>
    /// Merges the given objects into one mesh object at position, tinting each source mesh with its
    /// renderer's material color.
    /// </summary>
    private GameObject CombineMeshesToObject(List<GameObject> gameObjects, Vector3 position, string nameOMGGG)
    {
        var combine = new CombineInstance[gameObjects.Count];
        for (var i = 0; i < gameObjects.Count; i++)
        {
            var meshFilter = gameObjects[i].GetComponent<MeshFilter>();
            // The color array matches the vertex count. Entries 0 through 23 receive the material
            // color.
            var colors = new Color[meshFilter.mesh.vertices.Length];
            colors[0] = gameObjects[i].GetComponent<Renderer>().material.color; colors[1] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[2] = gameObjects[i].GetComponent<Renderer>().material.color; colors[3] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[4] = gameObjects[i].GetComponent<Renderer>().material.color; colors[5] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[6] = gameObjects[i].GetComponent<Renderer>().material.color; colors[7] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[8] = gameObjects[i].GetComponent<Renderer>().material.color; colors[9] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[10] = gameObjects[i].GetComponent<Renderer>().material.color; colors[11] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[12] = gameObjects[i].GetComponent<Renderer>().material.color; colors[13] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[14] = gameObjects[i].GetComponent<Renderer>().material.color; colors[15] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[16] = gameObjects[i].GetComponent<Renderer>().material.color; colors[17] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[18] = gameObjects[i].GetComponent<Renderer>().material.color; colors[19] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[20] = gameObjects[i].GetComponent<Renderer>().material.color; colors[21] = gameObjects[i].GetComponent<Renderer>().material.color;
            colors[22] = gameObjects[i].GetComponent<Renderer>().material.color; colors[23] = gameObjects[i].GetComponent<Renderer>().material.color;
            // meshFilter.mesh is the filter's own mesh instance, so the colors set below land on
            // the mesh that CombineMeshes reads.
            combine[i].mesh = meshFilter.mesh;
            // World-space matrices place every part correctly in the merged mesh.
            combine[i].transform = meshFilter.transform.localToWorldMatrix;
            combine[i].mesh.colors = colors;
        }
        var obj = new GameObject(nameOMGGG); obj.transform.position = position;
        var meshRenderer = (MeshRenderer)obj.AddComponent(typeof(MeshRenderer)); meshRenderer.material = LineMaterial;
        var meshFilter2 = (MeshFilter)obj.AddComponent(typeof(MeshFilter));
        // 32-bit indices let the merged mesh go past 65535 vertices.
        meshFilter2.mesh = new Mesh(); meshFilter2.mesh.indexFormat = IndexFormat.UInt32;
        // Merging into one submesh lets the single LineMaterial draw everything.
        obj.GetComponent<MeshFilter>().mesh.CombineMeshes(combine, true);
        obj.layer = 14;
        // The collider is added after the mesh exists, so it sizes itself to the merged bounds.
        obj.AddComponent<BoxCollider>();
        return obj;
    }
    /// <summary>
    /// Rebuilds the grid, spans and zone visualization from FemObject. It reads BaseElevation and
    /// topElevation as set by FEMnetData1.
    /// </summary>
    public void RebuildFemModel()
    {
        var sizeFEM = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
        // Grid sampling must come first, since the span builders and the zone generator read the
        // points it produces.
        SampleGroundGrid(FemObject, sizeFEM);
        BuildCableSpans();
        BuildPylonSpans();
        NumFEM.text = pilonPoints.Count.ToString();
        // The resCSM option value is used as the zone generator's resolution scale.
        float ScaleZon = float.Parse(resCSM.options[resCSM.value].text.Trim());
        ZoneVoronoiVisualizer Generator = new ZoneVoronoiVisualizer();
        Generator.ListPoint = ParseNamedPoints(PylonPoints); Generator.ListWallsPilons = PylonPoints; Generator.ResolutionScale = ScaleZon;
        // The zone plane height is topElevation - BaseElevation - 0.05. With 3.25 and 0.2 that is
        // 3.0.
        Generator.PointYCoordinate = topElevation - BaseElevation - 0.05f; Generator.SCMshader = SCMshader; Generator.RefreshZones();
        visPlane = Generator.visPlane;
        allZoneAreas = new List<float>();
        // AreasText replaces the list created on the line above.
        allZoneAreas = Generator.AreasText;
        var maxValue = Generator.allZoneAreas.Max();
        var minValue = Generator.allZoneAreas.Min();
        // An empty object under CsmRoot records the area range in its name as "min - max".
        new GameObject(minValue.ToString() + " - " + maxValue.ToString()).transform.SetParent(CsmRoot.transform);
        // The zone plane is placed under CsmRoot.
        Generator.visPlane.transform.SetParent(CsmRoot.transform); Generator.visPlane.transform.SetParent(CsmRoot.transform);
    }
}
