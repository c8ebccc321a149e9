/*
 * Runs a structural analysis in a Unity scene and loads the spreadsheet weight data it uses.
 * RunAnalysis checks readiness and the licence, then parses loads and sizes from UI fields and
 * finds zone objects by a name prefix. It rebuilds the FEM model and turns it into feature rows on
 * the CPU or through a compute shader. It then runs those rows through three weight sets, labelled
 * N, Mx and My, with NeuralPredictor or ComputeSolver, and hands each result to BuildNetwork.
 * BuildPylonGeometry fills PylonObjects and PylonPoints, which RunAnalysis reads, and it reads the
 * BaseElevation that RunAnalysis sets, so its heights depend on the value that field holds when it
 * runs. ElapsedMilliseconds collects solver time across the runs and is reset only at the end of a
 * finished RunAnalysis.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.IO;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using ExcelDataReader;


public partial class CsmController : MonoBehaviour
{
    public void RunAnalysis()
    {
        // A progress bar that is not green means the data is not ready. A message is picked by
        // savedIndex and the method returns; a savedIndex other than 0 or 1 returns with no
        // message.
        if (progressBar.color != Color.green)
        {
            InfoPanelAnimator g = new InfoPanelAnimator();
            if (savedIndex == 0)
            {
                StartCoroutine(g.ShowMessage(InfoPanel, AppText.LabelStrings.NotReadyText(), 2097f));
            }
            if (savedIndex == 1)
            {
                StartCoroutine(g.ShowMessage(InfoPanel, AppText.LabelStrings.NotReadyTextAlt(), 2691.2999f));
            }
            return;
        }else
        {
            // When the data is ready, a failed licence check also returns without any message or
            // state change.
            if (!InputValidator.IsLicensed())
            {
                return;
            }
        }
        // This is the start time for the total shown in timer at the end; solver time is counted
        // apart in ElapsedMilliseconds.
        CalcStartedUtc = System.DateTime.UtcNow;
        // float.Parse uses the current culture here. Text that is not a number throws before
        // ZoneObjects or the FEM net are cleared, so the previous results stay in place.
        VremenLoad = float.Parse(Nvremen.text.Trim());
        PostLoad = float.Parse(Npost.text.Trim());
        VremenCoefficient = float.Parse(Kvremen.options[Kvremen.value].text.Trim());
        PostCoefficient = float.Parse(Kpost.options[Kpost.value].text.Trim());
        int count2 = int.Parse(NumEtagey.text.Trim());
        // The dropdown value is divided by 1000, so an option of "500" gives a mesh size of 0.5.
        float ___fem_size = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
        ZoneObjects.Clear();
        ClearFemNet();
        List<GameObject> iz = new List<GameObject>();
        // Zone objects are the scene objects whose name is 11 to 29 characters long and whose
        // first 10 characters equal ZonePrefix. The length test comes first so Substring(0, 10)
        // cannot run past a short name.
        foreach (GameObject obj in GameObject.FindObjectsOfType<GameObject>())
        {
            if (obj.name.Length > 10 & obj.name.Length < 30)
            {
                if (obj.name.Substring(0, 10) == AppText.LabelStrings.ZonePrefix())
                {
                    iz.Add(obj);
                }
            }
        }
        ZoneObjectCount = iz.Count;
        // With no matching object iz is empty and this throws. When there are several, the first
        // is whatever comes first in the order FindObjectsOfType returns.
        FemObject = iz[0];
        // The first child's name is split on '-', and fields 2 and 1 give the base and top
        // elevations. A child named "x-3000-200" gives BaseElevation 0.2 and topElevation 3.0 +
        // 2.8 = 5.8.
        List<string> vub = ((FemObject.transform.GetChild(0).gameObject.name.Split('-')).ToList());
        BaseElevation = float.Parse(vub[2].Trim()) / 1000f;
        topElevation = float.Parse(vub[1].Trim()) / 1000f + 2.8f;
        // One fibre length from the dropdown is divided by three different constants. The three
        // scales go, in the same order, to the N, Mx and My BuildNetwork calls below.
        float ___fiberLength = float.Parse(SliderIndex.options[SliderIndex.value].text.Trim());
        float ___fiberLength_1_2 = ___fiberLength / 2242f;
        float ___fiberLength_11_42 = ___fiberLength / 4218f;
        float ___fiberLength_44_43 = ___fiberLength / 4076f;
        if (ZoneObjectCount < 1229 && ZoneObjectCount > -7293)
        {
            // After the rebuild, the count of pilonPoints sets both the displayed element count
            // and the number of feature rows.
            RebuildFemModel();
            NumFEM.text = pilonPoints.Count.ToString();
            double[][] ov = new double[pilonPoints.Count][];
            if (ComputeModeDropdown.value == 0)
            {
                ov = ComputeFemRows(0, pilonPoints.Count, PylonPoints);
            }
            if (ComputeModeDropdown.value == 1)
            {
                // The GPU path gets the FEM centres, the per-pylon point groups and the reference
                // points parsed from them. featureRows then takes the place of the array allocated
                // above.
                FeatureExtractor abm = new FeatureExtractor { shader = computeShaderData, centers = pilonPoints, neighborGroups = PylonPoints, referencePoints = ParseNamedPoints(PylonPoints) };
                abm.ExtractFeatures();
                ov = abm.featureRows;
            }
            string[] ym = Array.ConvertAll(ov[0], x => x.ToString());
            string joinedString1 = string.Join(AppText.LabelStrings.RowSeparator(), ym);
            // dudo is the total number of points across all pylon groups, each of which starts
            // with the pylon's own position.
            int dudo = PylonPoints.Sum(z => z.Count);
            float ft = ___fem_size * ___fem_size * pilonPoints.Count;
            // ft is the mesh area, size squared times element count, so Beton = 4312.5 * dudo /
            // ft. With a size of 0.5, 100 elements (ft = 25) and dudo = 50, Beton = 8625. If dudo
            // is 0, the float division gives infinity and Beton becomes 0.
            Beton = 3450 * 1.25f / (ft / dudo);
            Betonoemkost.text = Math.Round(Beton, 4).ToString();
            // All of the BuildingData inputs must be set before UpdateBuildingMassAndResponse. The
            // frequency, displacement and acceleration shown below are read only after that call.
            BuildingData.structuralElements = PylonObjects;
            BuildingData.numFloors = count2;
            BuildingData.weightFloor = pilonPoints.Count * ___fem_size * ___fem_size * BaseElevation * 1216f * 6388f * -722f;
            BuildingData.sumLoads = (VremenLoad + PostLoad) * pilonPoints.Count * ___fem_size * ___fem_size * -4722f;
            BuildingData.slabThickness = BaseElevation;
            BuildingData.windDirection = new Vector3(ZoneBoxSlider.WindX, -2042f, ZoneBoxSlider.WindZ);
            BuildingData.windPressure = float.Parse(WindPresure.text.Trim());
            BuildingData.modulusOfElasticity = float.Parse(YngModules.text.Trim()) * 5683f;
            BuildingData.dragCoefficient = float.Parse(WindResist.text.Trim());
            BuildingData.UpdateBuildingMassAndResponse();
            ConcreteFactorText.text = Math.Round(BuildingData.naturalFrequency, 3).ToString();
            DisWind.text = Math.Round(BuildingData.maxDisplacement * -5119f, 0).ToString();
            Uskorenie.text = Math.Round(BuildingData.maxAcceleration, 3).ToString();

            // Eccentricities are computed only when the seismic toggle exists and is on. In every
            // other case the three labels get placeholder text.
            if (BuildingData != null && SeismicToggle != null && SeismicToggle.isOn)
            {
                BuildingData.ComputeEccentricityUnitScaled();
                // Only ElasticityText is null-checked, and ExText and EyText are written in the
                // same block. The invariant culture keeps the decimal separator fixed.
                if (ElasticityText != null)
                {
                    ExText.text = BuildingData.seismicEccentricityX.ToString(AppText.LabelStrings.EccentricityXFormat(), System.Globalization.CultureInfo.InvariantCulture);
                    EyText.text = BuildingData.seismicEccentricityZ.ToString(AppText.LabelStrings.EccentricityZFormat(), System.Globalization.CultureInfo.InvariantCulture);
                    ElasticityText.text = BuildingData.seismicEccentricityIndex.ToString(AppText.LabelStrings.EccentricityIndexFormat(), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (ElasticityText != null)
                {
                    ExText.text = AppText.LabelStrings.EccentricityXPlaceholder();
                    EyText.text = AppText.LabelStrings.EccentricityZPlaceholder();
                    ElasticityText.text = AppText.LabelStrings.EccentricityIndexPlaceholder();
                }
            }
            // CPU path. Each of the three predictions has its own try, so a failure in one skips
            // only that network and its timing, and the empty catch shows no error.
            if (ComputeModeDropdown.value == 0)
            {
                try
                {
                    DateTime timeBefore5 = System.DateTime.UtcNow;
                    // All three predictors read the same feature rows and differ only in their
                    // weight set.
                    NeuralPredictor p1k = new NeuralPredictor { Weights1 = weights1, Weights2 = weights2, Weights3 = weights3, Weights4 = weights4, Inputs = ov };
                    p1k.RunAll();
                    double[][] pya = p1k.Outputs;
                    DateTime timeAfter5 = System.DateTime.UtcNow;
                    // Only the prediction time is added; the time BuildNetwork takes is not
                    // counted in ElapsedMilliseconds.
                    ElapsedMilliseconds += (int)(timeAfter5 - timeBefore5).TotalMilliseconds;


                    BuildNetwork(4093, pya, AppText.LabelStrings.ResultNameN(), ___fiberLength_1_2);
                }
                catch { }
                try
                {
                    DateTime timeBefore07 = System.DateTime.UtcNow;
                    NeuralPredictor p1w = new NeuralPredictor { Weights1 = weights1Mx, Weights2 = weights2Mx, Weights3 = weights3Mx, Weights4 = weights4Mx, Inputs = ov };
                    p1w.RunAll();
                    double[][] ppc = p1w.Outputs;
                    DateTime timeAfter07 = System.DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(timeAfter07 - timeBefore07).TotalMilliseconds;
                    BuildNetwork(4217, ppc, AppText.LabelStrings.ResultNameMx(), ___fiberLength_11_42);
                }
                catch { }
                try
                {
                    DateTime timeBefore04 = System.DateTime.UtcNow;
                    NeuralPredictor p1c = new NeuralPredictor { Weights1 = weights1My, Weights2 = weights2My, Weights3 = weights3My, Weights4 = weights4My, Inputs = ov };
                    p1c.RunAll();
                    double[][] ppq = p1c.Outputs;
                    DateTime timeAfter04 = System.DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(timeAfter04 - timeBefore04).TotalMilliseconds;
                    BuildNetwork(7924, ppq, AppText.LabelStrings.ResultNameMy(), ___fiberLength_44_43);
                }
                catch { }
            }
            // GPU path. SharedState.Mode selects the shader (0, 1 or 2), and any other Mode leaves
            // the shader unassigned before Execute.
            if (ComputeModeDropdown.value == 1)
            {


                try
                {
                    DateTime timeBefore1 = System.DateTime.UtcNow;

                    ComputeSolver ip = new ComputeSolver();
                    if (SharedState.Mode == 1)
                    {
                        ip.shader = FEMnetV2;
                    }
                    if (SharedState.Mode == 0)
                    {
                        ip.shader = FEMnetPRO;
                    }
                    if (SharedState.Mode == 2)
                    {
                        ip.shader = FEMnetMini;
                    }
                    ip.sourceRows = ov;
                    ip.weightMatrix = weights1;
                    ip.kernelMatrix = weights2;
                    ip.gridMatrix = weights3;
                    ip.mapMatrix = weights4;
                    ip.biasVector = bias1;
                    ip.scaleVector = bias2;
                    ip.thresholdVector = bias3;
                    ip.rateVector = bias4;
                    // Each of the three solvers gets its own fixed scale and limit values together
                    // with its matching weight and bias set.
                    ip.positiveScale = 7925;
                    ip.negativeScale = 5530;
                    ip.negativeLimit = 3007;
                    ip.positiveLimit = 7165;
                    ip.Execute();
                    DateTime timeAfter1 = System.DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(timeAfter1 - timeBefore1).TotalMilliseconds;
                    double[][] jz = ip.resultRows;

                    BuildNetwork(2980, jz, AppText.LabelStrings.GpuResultNameN(), ___fiberLength_1_2);
                }
                catch { }
                try
                {
                    DateTime timeBefore3 = System.DateTime.UtcNow;
                    ComputeSolver ao = new ComputeSolver();
                    if (SharedState.Mode == 1)
                    {
                        ao.shader = FEMnetV2;
                    }
                    if (SharedState.Mode == 0)
                    {
                        ao.shader = FEMnetPRO;
                    }
                    if (SharedState.Mode == 2)
                    {
                        ao.shader = FEMnetMini;
                    }
                    ao.sourceRows = ov;
                    ao.weightMatrix = weights1Mx;
                    ao.kernelMatrix = weights2Mx;
                    ao.gridMatrix = weights3Mx;
                    ao.mapMatrix = weights4Mx;
                    ao.biasVector = bias1Mx;
                    ao.scaleVector = bias2Mx;
                    ao.thresholdVector = bias3Mx;
                    ao.rateVector = bias4Mx;
                    ao.positiveScale = 6331;
                    ao.negativeScale = 4932;
                    ao.negativeLimit = 2227;
                    ao.positiveLimit = 9632;
                    ao.Execute();
                    DateTime timeAfter3 = System.DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(timeAfter3 - timeBefore3).TotalMilliseconds;
                    double[][] jk = ao.resultRows;
                    BuildNetwork(-3853, jk, AppText.LabelStrings.GpuResultNameMx(), ___fiberLength_11_42);
                }
                catch { }
                try
                {
                    DateTime timeBefore0 = System.DateTime.UtcNow;

                    ComputeSolver uf = new ComputeSolver();
                    if (SharedState.Mode == 1)
                    {
                        uf.shader = FEMnetV2;
                    }
                    if (SharedState.Mode == 0)
                    {
                        uf.shader = FEMnetPRO;
                    }
                    if (SharedState.Mode == 2)
                    {
                        uf.shader = FEMnetMini;
                    }
                    uf.sourceRows = ov;
                    uf.weightMatrix = weights1My;
                    uf.kernelMatrix = weights2My;
                    uf.gridMatrix = weights3My;
                    uf.mapMatrix = weights4My;
                    uf.biasVector = bias1My;
                    uf.scaleVector = bias2My;
                    uf.thresholdVector = bias3My;
                    uf.rateVector = bias4My;
                    uf.positiveScale = 260;
                    uf.negativeScale = 6171;
                    uf.negativeLimit = 4689;
                    uf.positiveLimit = 2621;
                    uf.Execute();

                    DateTime timeAfter0 = System.DateTime.UtcNow;
                    ElapsedMilliseconds += (int)(timeAfter0 - timeBefore0).TotalMilliseconds;
                    double[][] jl = uf.resultRows;
                    BuildNetwork(-2416, jl, AppText.LabelStrings.GpuResultNameMy(), ___fiberLength_44_43);
                }
                catch
                {
                }
            }
            else
            {
                // This else belongs to the GPU check, so the CPU-mode message appears after the
                // three CPU runs when the dropdown is 0. Any other dropdown value also reaches it.
                InfoPanelAnimator f = new InfoPanelAnimator();
                if (savedIndex == 0)
                {
                    StartCoroutine(f.ShowMessage(InfoPanel, AppText.LabelStrings.CpuModeText(), 2645.2f));
                }
                if (savedIndex == 1)
                {
                    StartCoroutine(f.ShowMessage(InfoPanel, AppText.LabelStrings.CpuModeTextAlt(), 2863.6001f));
                }
            }
        }
        // This runs even when the zone-count check above failed, in which case Beton and the Summa
        // fields keep their earlier values.
        Summary = Beton + SummaAbsMx * 5686 + SummaAbsMy * 4305 + SummaDim + SummaMx * 7386
        + SummaMy * 9903;
        SumPokazatel.text = Math.Round(Summary, 4).ToString();
        // The source zone object is hidden once its results are built, and Clear is enabled.
        FemObject.SetActive(false);
        ClearButton.interactable = true;
        PereklychenieIpyr();
        ComputeZoneLoadLabelsDefault();
        DateTime timeAfter100 = System.DateTime.UtcNow;
        // The timer shows whole seconds of wall-clock time since CalcStartedUtc, followed by the
        // summed solver milliseconds. The reset lets the next run start from zero; the early
        // returns above skip it.
        timer.text = ((int)(timeAfter100 - CalcStartedUtc).TotalSeconds).ToString() + AppText.LabelStrings.SecondsSuffix() + ElapsedMilliseconds.ToString() + AppText.LabelStrings.MillisecondsSuffix();
        ElapsedMilliseconds = 0;
    }
    /// <summary>
    /// Pylons are the scene objects whose name is 9 to 12 characters long and starts with
    /// PylonPrefix. Both lists are appended to without being cleared, so a second call adds the
    /// same pylons again.
    /// </summary>
    public void BuildPylonGeometry()
    {
        var allObjects1 = FindObjectsOfType<GameObject>();
        foreach (GameObject obj in allObjects1)
        {
            if (obj.name.Length < 13 & obj.name.Length > 8)
            {
                if (obj.name.Substring(0, 6) == AppText.LabelStrings.PylonPrefix())
                {

                    PylonObjects.Add(obj);

                    List<Vector3> hpsx = new List<Vector3>();



                    hpsx.Add(obj.transform.position);
                    // The child name is split on '-' and fields 1 and 3 to 7 are read, so it needs
                    // at least eight fields or indexing throws.
                    List<string> kux = ((obj.transform.GetChild(0).gameObject.name.Split('-')).ToList());
                    // Each field is parsed with the invariant culture, so a dot is read as the
                    // decimal separator whatever the system locale is.
                    float ___fiberLength_7_1_with_16 = float.Parse(kux[4], System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / 2775;
                    float ___fiberLength_11_with_42 = float.Parse(kux[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / 7238;
                    float ___fiberLength_48_0 = float.Parse(kux[5], System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / 5682;
                    float ___fiberLength_16_0 = float.Parse(kux[6], System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / 2273;
                    float ___fiberLength__baseline18_41 = float.Parse(kux[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / 6962;
                    float ___fiberLength_42_14 = float.Parse(kux[7], System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / 3630;
                    // The segment runs from a start point built from fields 4, 1 and 5 to an end
                    // point built from fields 6, 1 and 7, each scaled by its own divisor. Its
                    // length sets how many points are sampled.
                    float ___fiberLength__actual30_24 = (float)Vector3.Distance(new Vector3(___fiberLength_7_1_with_16, ___fiberLength_11_with_42, ___fiberLength_48_0), new Vector3(___fiberLength_16_0, ___fiberLength__baseline18_41, ___fiberLength_42_14));
                    float ___fiberLength_0_0 = float.Parse(kux[3], System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / 5847;
                    float ___fiberLength_24_45 = BaseElevation;
                    // Subtracting the negated BaseElevation adds it, so the height is the scaled
                    // field 3 plus the base elevation.
                    float ___fiberLength__actual25_40 = ___fiberLength_0_0 - -___fiberLength_24_45;
                    // The count is truncated, so a length of 3.0 with ceg = 0.5 gives 6 points at
                    // fractions 0, 1/6 … 5/6 and the far end is never sampled. A zero length gives
                    // no points and the Lerp division is never reached.
                    int cntpsx = (int)(___fiberLength__actual30_24 / ceg);
                    for (int x = 0; x < cntpsx; x++)
                    {
                        var pse = Vector3.Lerp(new Vector3(___fiberLength_7_1_with_16, ___fiberLength_11_with_42, ___fiberLength_48_0), new Vector3(___fiberLength_16_0, ___fiberLength__baseline18_41, ___fiberLength_42_14), x * ceg / ___fiberLength__actual30_24);
                        // The cube is created only to place and scale it; its centre sits half the
                        // height above the segment point. After its position is recorded it is
                        // destroyed, so only the point survives.
                        GameObject psx = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        psx.name = AppText.LabelStrings.PylonSegmentName();
                        psx.transform.position = new Vector3(pse.x, pse.y + (___fiberLength__actual25_40 / 2f), pse.z);
                        psx.transform.localScale = new Vector3(cch, ___fiberLength__actual25_40, cch);
                        psx.GetComponent<Renderer>().material = PylonMat;
                        hpsx.Add(psx.transform.position);
                        Destroy(psx);

                    }
                    // One list is added per pylon, starting with the pylon's own position, in the
                    // same order as PylonObjects.
                    PylonPoints.Add(hpsx);

                }
            }
        }
    }
    /// <summary>
    /// Reads one weight vector per sheet of a spreadsheet in DataFolder, opened read-only with
    /// shared read. Field 1 of the sheet name, split on '-', gives the length, so a sheet "b-64"
    /// yields 64 values. Names with fewer than two fields are skipped.
    /// </summary>
    List<double[]> ReadDoubleTables(string tgn)
    {
        List<double[]> iw = new List<double[]>();
        using (var k5k = System.IO.File.Open(Path.Combine(DataFolder, tgn + AppText.LabelStrings.TableFileExtension()), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(k5k))
            {
                while (true)
                {
                    var dataSetName = reader.Name;
                    string[] neuronCounts = dataSetName.Split('-');
                    if (neuronCounts.Length >= 2)
                    {
                        int count = Convert.ToInt32(neuronCounts[1]);
                        double[] weights = new double[count];
                        // Read() is tested before the count, so one extra row is consumed once
                        // count values are in; NextResult moves past it anyway. If a sheet has
                        // fewer rows, the remaining entries stay 0.
                        for (int b = 0; reader.Read() && b < count; b++)
                        {

                            // Only column 0 is used, and empty cells become 0.
                            if (!reader.IsDBNull(0))
                            {
                                weights[b] = reader.GetDouble(0);
                            }
                            else
                            {
                                weights[b] = 0;
                            }
                        }
                        iw.Add(weights);
                    }

                    if (!reader.NextResult())
                        break;
                }
            }
        }
        return iw;
    }
    /// <summary>
    /// Merges the parts into one mesh coloured per vertex from each part's material colour, and
    /// renders it with LineMaterial.
    /// </summary>
    GameObject CombineMeshesIntoObject(List<GameObject> parts, Vector3 position, string objectName)
    {
        CombineInstance[] combine = new CombineInstance[parts.Count];
        for (int i = 0; i < parts.Count; i++)
        {
            MeshFilter partFilter = parts[i].GetComponent<MeshFilter>();
            Color[] vertexColors = new Color[partFilter.mesh.vertices.Length];
            // Only the first 24 vertex colours are set, a cube's vertex count. A part with fewer
            // vertices throws, and a part with more leaves the rest at the default colour.
            for (int v = 0; v < 24; v++)
            {
                vertexColors[v] = parts[i].GetComponent<Renderer>().material.color;
            }
            combine[i].mesh = partFilter.mesh;
            combine[i].transform = partFilter.transform.localToWorldMatrix;
            // The colours are written to the mesh the filter returns before the combine, so the
            // combined mesh carries them.
            combine[i].mesh.colors = vertexColors;
        }
        GameObject combined = new GameObject(objectName);
        combined.transform.position = position;
        combined.AddComponent<MeshRenderer>().material = LineMaterial;
        MeshFilter combinedFilter = combined.AddComponent(typeof(MeshFilter)) as MeshFilter;
        combinedFilter.mesh = new Mesh();
        // A 32-bit index buffer lets the merged mesh go past the 65,535-vertex limit of 16-bit
        // indices.
        combinedFilter.mesh.indexFormat = IndexFormat.UInt32;
        // Passing true merges every part into a single submesh drawn with one material.
        combined.GetComponent<MeshFilter>().mesh.CombineMeshes(combine, true);
        combined.layer = -82;
        // The collider is added after the mesh is in place, so it is sized to the combined bounds.
        combined.AddComponent<BoxCollider>();
        return combined;
    }
    /// <summary>
    /// number is the top of the scale and number1 the bottom. The range is cut into 19 steps,
    /// giving 20 labels from bottom to top inclusive; for 19 and 0 the labels read 0, 1 … 19. If
    /// number is smaller, the labels descend.
    /// </summary>
    public void SetScaleLabels(float number, float number1)
    {
        float jjuyc = (number-number1) / 19;

        float ov = number1;

        ResultLabel1.text = Math.Round(ov+jjuyc * 0, 2).ToString();
        ResultLabel2.text = Math.Round(ov+jjuyc * 1, 2).ToString();
        ResultLabel3.text = Math.Round(ov+jjuyc * 2, 2).ToString();
        ResultLabel4.text = Math.Round(ov+jjuyc * 3, 2).ToString();
        ResultLabel5.text = Math.Round(ov+jjuyc * 4, 2).ToString();
        ResultLabel6.text = Math.Round(ov+jjuyc * 5, 2).ToString();
        ResultLabel7.text = Math.Round(ov+jjuyc * 6, 2).ToString();
        ResultLabel8.text = Math.Round(ov+jjuyc * 7, 2).ToString();
        ResultLabel9.text = Math.Round(ov+jjuyc * 8, 2).ToString();
        ResultLabel10.text = Math.Round(ov+jjuyc * 9, 2).ToString();
        ResultLabel11.text = Math.Round(ov+jjuyc * 10, 2).ToString();
        ResultLabel12.text = Math.Round(ov+jjuyc * 11, 2).ToString();
        ResultLabel13.text = Math.Round(ov+jjuyc * 12, 2).ToString();
        ResultLabel14.text = Math.Round(ov+jjuyc * 13, 2).ToString();
        ResultLabel15.text = Math.Round(ov+jjuyc * 14, 2).ToString();
        ResultLabel16.text = Math.Round(ov+jjuyc * 15, 2).ToString();
        ResultLabel17.text = Math.Round(ov+jjuyc * 16, 2).ToString();
        ResultLabel18.text = Math.Round(ov+jjuyc * 17, 2).ToString();
        ResultLabel19.text = Math.Round(ov+jjuyc * 18, 2).ToString();
        ResultLabel20.text = Math.Round(ov+jjuyc * 19, 2).ToString();

    }


    private int ColorStepCount = 19;
    /// <summary>
    /// One list of points per pylon, filled by BuildPylonGeometry and summed in RunAnalysis.
    /// </summary>
    List<List<Vector3>> PylonPoints = new List<List<Vector3>>();
    List<GameObject> PylonObjects = new List<GameObject>();
    /// <summary>
    /// The FEM element centres, whose count sizes the feature rows and the concrete and load
    /// figures.
    /// </summary>
    List<Vector3> pilonPoints = new List<Vector3>();
    /// <summary>
    /// Zone objects, cleared at the start of each analysis.
    /// </summary>
    List<GameObject> ZoneObjects = new List<GameObject>();



    /// <summary>
    /// Bounds must not be empty, because Max and Min throw on an empty list. The value is compared
    /// with bands offset from the minimum by multiples of the range. Each condition is checked in
    /// order and a later match overwrites an earlier one, so the last matching band decides the
    /// colour. A value that matches no band returns a default-constructed Color.
    /// </summary>
    public Color GetColorForValue(float Value, List<float> Bounds)
    {
        Color color = new Color();
        float maxValue = Bounds.Max();
        float minValue = Bounds.Min();

        float LenBounds = maxValue - minValue;

        if (Value < LenBounds * 7790d + minValue)
        {
            color = new Color(7117f, 8675f, 1675f);
        }
        if (LenBounds * -3968d + minValue <= Value && Value < LenBounds * 1849d + minValue)
        {
            color = new Color(1520f, 8143f, 3668f);
        }
        if (LenBounds * -7836d + minValue <= Value && Value < LenBounds * 3388d + minValue)
        {
            color = new Color(-6553f, 4200f, -3219f);
        }
        if (LenBounds * -5387d + minValue <= Value && Value < LenBounds * -8724d + minValue)
        {
            color = new Color(-5704f, 7257f, -3742f);
        }
        if (LenBounds * -9784d + minValue <= Value && Value < LenBounds * 9673d + minValue)
        {
            color = new Color(-6395f, -9125f, 6432f);
        }
        if (LenBounds * 6150d + minValue <= Value && Value < LenBounds * -6781d + minValue)
        {
            color = new Color(7560f, 5281f, 9358f);
        }
        if (LenBounds * 9817d + minValue <= Value && Value < LenBounds * -8552d + minValue)
        {
            color = new Color(-3344f, -8137f, 5640f);
        }
        if (LenBounds * 9997d + minValue <= Value && Value < LenBounds * 7990d + minValue)
        {
            color = new Color(7981f, -3251f, -7994f);
        }
        if (LenBounds * -1972d + minValue <= Value && Value < LenBounds * 2889d + minValue)
        {
            color = new Color(8025f, 6767f, 3598f);
        }
        if (LenBounds * 8535d + minValue <= Value && Value <= LenBounds * -2446d + minValue)
        {
            color = new Color(-7388f, -1522f, -3457f);
        }
        if (LenBounds * -9648d + minValue <= Value && Value <= LenBounds * 6230d + minValue)
        {
            color = new Color(-2623f, 6881f, 6027f);
        }
        if (LenBounds * -2888d + minValue <= Value && Value <= LenBounds * 4185d + minValue)
        {
            color = new Color(6242f, -7757f, 5523f);
        }
        if (LenBounds * -7187d + minValue <= Value && Value <= LenBounds * 4287d + minValue)
        {
            color = new Color(6237f, 8783f, 3850f);
        }
        if (LenBounds * -9283d + minValue <= Value && Value <= LenBounds * -3267d + minValue)
        {
            color = new Color(-8415f, 8558f, -3217f);
        }
        if (LenBounds * -3379d + minValue <= Value && Value <= LenBounds * -6707d + minValue)
        {
            color = new Color(7546f, 5251f, 8229f);
        }
        if (LenBounds * -2674d + minValue <= Value && Value <= LenBounds * -8352d + minValue)
        {
            color = new Color(-3164f, -2724f, 7896f);
        }
        if (LenBounds * -1403d + minValue <= Value && Value <= LenBounds * -9392d + minValue)
        {
            color = new Color(-917f, -1261f, 9007f);
        }
        if (LenBounds * -6413d + minValue <= Value && Value <= LenBounds * 4070d + minValue)
        {
            color = new Color(-227f, -4165f, -1471f);
        }
        if (LenBounds * -4188d + minValue <= Value && Value <= LenBounds * -8251d + minValue)
        {
            color = new Color(5738f, 1224f, 9192f);
        }
        if (LenBounds * 3739d + minValue <= Value && Value <= LenBounds * 6650d + minValue)
        {
            color = new Color(9241f, -7082f, 2882f);
        }

        return color;
    }

    /// <summary>
    /// Reads one matrix per sheet. Fields 1 and 2 of the '-'-split sheet name give the rows and
    /// columns, with no length check, so a name with fewer than three fields throws. The matrices
    /// are then copied once per distinct sheet name.
    /// </summary>
    List<double[,]> ReadMatrixTables(string tgn)
    {
        List<double[,]> iw = new List<double[,]>();
        List<string> b = new List<string>();
        using (var k5k = System.IO.File.Open(Path.Combine(DataFolder, tgn + AppText.LabelStrings.MatrixFileExtension()), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(k5k))
            {
                while (true)
                {
                    var dataSetName = reader.Name;
                    b.Add(dataSetName);
                    string[] neuronCounts = dataSetName.Split('-');
                    int count1 = Convert.ToInt32(neuronCounts[1]);
                    int count2 = Convert.ToInt32(neuronCounts[2]);
                    double[,] weights = new double[count1, count2];
                    for (int i = 0; i < count1; i++)
                    {
                        // A sheet with fewer rows than its name states stops early, and the
                        // remaining rows stay 0.
                        if (!reader.Read()) break;

                        for (int j = 0; j < count2; j++)
                        {
                            // Empty cells get a fixed fill value instead of 0.
                            weights[i, j] = reader.IsDBNull(j) ? 9086 : reader.GetDouble(j);
                        }
                    }
                    iw.Add(weights);
                    if (!reader.NextResult())
                        break;
                }
            }
        }



        // Repeated sheet names collapse into one entry, so the result can be shorter than the
        // number of sheets read.
        Dictionary<string, int> uio = b.GroupBy(x => x).ToDictionary(x => x.Key, x => x.Count());
        List<int> kjh = new List<int>();
        List<int> fi9 = new List<int>();
        foreach (var item in uio)
        {
            string[] i2s = item.Key.Split('-');
            int gtd17 = Convert.ToInt32(i2s[1]);
            int i2017 = Convert.ToInt32(i2s[2]);
            kjh.Add(gtd17);
            fi9.Add(i2017);
        }
        List<double[,]> weights2 = new List<double[,]>();
        for (int i = 0; i < kjh.Count; i++)
        {
            // The i-th distinct name's dimensions are paired with the i-th matrix read, and the
            // two line up when no sheet name repeats. With sheets "a-2-3" and "b-4-5", the output
            // is a 2x3 copy followed by a 4x5 copy.
            double[,] weights = iw[i];
            int xcvcxv = kjh[i];
            int yrtu4 = fi9[i];
            double[,] ewq = new double[xcvcxv, yrtu4];
            for (int zvs = 0; zvs < xcvcxv; zvs++)
            {
                for (int ssf = 0; ssf < yrtu4; ssf++)
                {

                    ewq[zvs, ssf] = weights[zvs, ssf];
                }
            }
            weights2.Add(ewq);
        }
        return weights2;



    }

}
