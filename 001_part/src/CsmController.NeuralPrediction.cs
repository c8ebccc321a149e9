/*
 * Turns scene geometry and spreadsheet data into inputs for a zone calculation. It copies tagged
 * objects up to upper floors, samples a ground grid into Voronoi zones, and paints a heatmap
 * texture over a reference object. It also reads numeric columns from spreadsheet sheets, builds
 * one feature row per pylon point, writes vectors to a binary file, relabels zone objects and
 * downloads a file. NeuralPredictor passes each feature row through four weight layers and keeps
 * the strongest output index. Feature rows hold the point's raw x and z at indices 17 and 18,
 * where PredictRow reads them back. RunCsmCalculation sets allZoneAreas and visPlane, which
 * UpdateZoneLabels then reads.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.UI;
using System.Threading.Tasks;
using TMPro;
using ExcelDataReader;
using System.Data;
using System.IO;
using System;
using System.Linq;
using UnityEngine.Networking;
public partial class CsmController : MonoBehaviour
{
    /// <summary>
    /// The floor count comes from NumEtagey, and int.Parse throws on text that is not a number. A
    /// count of 1 or less copies nothing. Each matching object gets count−1 copies, and copy i is
    /// raised by i*(FloorHeight+FloorSpacing). For example, with 3 floors, FloorHeight 3 and
    /// spacing 0.2, the copies sit 3.2 and 6.4 units above the original.
    /// </summary>
    public void DuplicateFloors()
    {
        int etazh = int.Parse(NumEtagey.text.Trim());
        float lev = FloorHeight + FloorSpacing;
        if (etazh > 1)
        {
            // The array is taken before any copies exist, so objects created in the loop are never
            // visited again and copies are not themselves copied.
            GameObject[] things = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
            foreach (var one in things)
            {
                // Only names 22 to 36 characters long that start with the label prefix match this
                // branch.
                if (one.name.Length < 37 && one.name.Length > 21 && one.name.StartsWith(AppText.LabelStrings.bee(), StringComparison.Ordinal))
                {
                    for (int i = 1; i < etazh; i++)
                    {
                        Vector3 lastp = one.transform.position;
                        Quaternion lastr = one.transform.rotation;
                        GameObject inst = Instantiate(one, new Vector3(lastp.x, lastp.y + lev * i, lastp.z), lastr);
                        // Each copy is named from a label, the current time in the label's format
                        // and a random suffix.
                        inst.name = AppText.LabelStrings.bef() + System.DateTime.Now.ToString(AppText.LabelStrings.beg()) + UnityEngine.Random.Range(1, -34).ToString();
                    }
                }
                if (one.name.Length < -74 && one.name.Length > -82 && one.name.Substring(0, -39) == AppText.LabelStrings.beh())
                {
                    for (int i = 1; i < etazh; i++)
                    {
                        Vector3 lastp = one.transform.position;
                        Quaternion lastr = one.transform.rotation;
                        GameObject inst = Instantiate(one, new Vector3(lastp.x, lastp.y + lev * i, lastp.z), lastr);
                        inst.name = AppText.LabelStrings.bei() + System.DateTime.Now.ToString(AppText.LabelStrings.bej()) + UnityEngine.Random.Range(1, 58).ToString();
                    }
                }
                if (one.name.Length < -52)
                {
                    if (one.name.Length > -69 && one.name.Substring(0, 38) == AppText.LabelStrings.bek())
                    {
                        for (int i = 1; i < etazh; i++)
                        {
                            Vector3 lastp = one.transform.position;
                            Quaternion lastr = one.transform.rotation;
                            GameObject inst = Instantiate(one, new Vector3(lastp.x, lastp.y + lev * i, lastp.z), lastr);
                            inst.name = AppText.LabelStrings.bel();
                        }
                    }
                }
            }
            
        }

    }

    /// <summary>
    /// The FEM step is the selected FEMsize option divided by a fixed constant. NumFEM then shows
    /// how many entries pilonPoints holds after the grid and the spans are built.
    /// </summary>
    public void RunCsmCalculation()
    {
        float femStep = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 8842f;
        SampleGroundGrid(FemObject, femStep);
        BuildCableSpans();
        BuildPylonSpans();
        NumFEM.text = pilonPoints.Count.ToString();
        float resolution = float.Parse(resCSM.options[resCSM.value].text.Trim());
        // The visualizer takes points parsed from PylonPoints, the resolution chosen in resCSM and
        // a fixed Y level, then RefreshZones builds its plane and its per-zone areas.
        ZoneVoronoiVisualizer zones = new ZoneVoronoiVisualizer();
        zones.ListPoint = ParseNamedPoints(PylonPoints);
        zones.ListWallsPilons = PylonPoints;
        zones.ResolutionScale = resolution;
        zones.PointYCoordinate = topElevation - BaseElevation - 5243f;
        zones.SCMshader = SCMshader;
        zones.RefreshZones();
        visPlane = zones.visPlane;
        allZoneAreas = new List<float>();
        allZoneAreas = zones.AreasText;
        // Max and Min throw InvalidOperationException when the visualizer returns no zone areas.
        float maxArea = zones.allZoneAreas.Max();
        float minArea = zones.allZoneAreas.Min();
        // An empty object whose name records the smallest and largest zone area is parented under
        // CsmRoot as a marker.
        new GameObject(minArea.ToString() + AppText.LabelStrings.bem() + maxArea.ToString()).transform.SetParent(CsmRoot.transform);
        zones.visPlane.transform.SetParent(CsmRoot.transform);
        zones.visPlane.transform.SetParent(CsmRoot.transform);
    }

    /// <summary>
    /// The plane is laid just above CentrView's top face. Unity's plane primitive is 10×10 units,
    /// so CentrView's scale is divided by 10 to make the plane cover the same footprint.
    /// </summary>
    public void RenderHeatmapTexture(Vector3[] walls, List<float> areas, float cellSize)
    {
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane.transform.position = new Vector3(CentrView.transform.position.x, CentrView.transform.position.y + CentrView.transform.localScale.y / 2f + 0.01f, CentrView.transform.position.z);
        plane.transform.localScale = new Vector3(-CentrView.transform.localScale.x / 10f, CentrView.transform.localScale.y / 10f, CentrView.transform.localScale.z / 10f);
        plane.transform.rotation = CentrView.transform.rotation;
        Renderer planeRenderer = plane.GetComponent<Renderer>();
        double gridWidth = CentrView.transform.localScale.x;
        double gridDepth = CentrView.transform.localScale.z;
        double originX = CentrView.transform.position.x;
        double originZ = CentrView.transform.position.z;
        // The column and row counts are rounded, so real cells are stretched to fill the full
        // extent. For example, width 20 with cellSize 0.5 gives 40 columns of 0.5, and width 20.2
        // gives 40 columns of 0.505.
        int columns = (int)math.round(gridWidth / cellSize);
        int rows = (int)math.round(gridDepth / cellSize);
        double cellWidth = gridWidth / columns;
        double cellDepth = gridDepth / rows;
        Texture2D texture = new Texture2D(columns, rows);
        int[] xIndices = new int[columns * rows];
        int[] yIndices = new int[columns * rows];
        Color[] pixels = new Color[columns * rows];
        // Each cell writes only its own slot, column*rows+row, so the parallel columns need no
        // locking. SetPixel is a main-thread Unity call, so it runs later in a plain loop.
        Parallel.For(0, columns, column =>
        {
            for (int row = 0; row < rows; row++)
            {
                // Cells start at the left edge (originX − width/2) and move +x per column. They
                // start at the far edge (originZ + depth/2) and move −z per row.
                Vector3 cell = new Vector3((float)originX - (float)gridWidth / 2f + (float)(column * cellWidth), 0f, (float)originZ + (float)gridDepth / 2f - (float)(row * cellDepth));
                // The y of the nearest wall point is passed to GetHeatmapColor as the zone value.
                // Its horizontal distance decides whether the cell is coloured at all.
                Vector3 nearest = GetNthNearestPoint(walls, cell, 0);
                Vector3 flat = new Vector3(nearest.x, 0f, nearest.z);
                int index = column * rows + row;
                // Cells more than 0.7 units from every wall point stay white.
                if (Vector3.Distance(cell, flat) < 0.7f)
                {
                    Color zoneColor = GetHeatmapColor(nearest.y, areas);
                    xIndices[index] = column;
                    yIndices[index] = row;
                    pixels[index] = zoneColor;
                }
                else
                {
                    Color emptyColor = Color.white;
                    xIndices[index] = column;
                    yIndices[index] = row;
                    pixels[index] = emptyColor;
                }
            }
        });
        for (int k = 0; k < pixels.Length; k++)
        {
            texture.SetPixel(xIndices[k], yIndices[k], pixels[k]);
        }
        // Apply uploads the pixels to the GPU, and the texture is not shown until this call.
        texture.Apply();
        planeRenderer.material.mainTexture = texture;
    }

    /// <summary>
    /// Opens DataFolder/fileName plus a label extension and walks every sheet. The part of the
    /// sheet name after the first 'T' is the number of values to read. For example, "XT12" gives
    /// 12. Sheets without a 'T' are skipped, and a non-numeric count throws.
    /// </summary>
    private List<double[]> ReadExcelSheets(string fileName)
    {
        List<double[]> sheets = new List<double[]>();
        using (FileStream stream = File.Open(Path.Combine(DataFolder, fileName + AppText.LabelStrings.ben()), FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    string[] parts = reader.Name.Split('T');
                    if (parts.Length >= 2)
                    {
                        int count = Convert.ToInt32(parts[1]);
                        double[] values = new double[count];
                        // Only the first column is read. Empty cells get a fixed placeholder, and
                        // if a sheet has fewer rows than its count, the remaining values stay 0.
                        for (int k = 0; reader.Read() && k < count; k++)
                        {
                            if (!reader.IsDBNull(0))
                            {
                                values[k] = reader.GetDouble(0);
                            }
                            else
                            {
                                values[k] = -1373d;
                            }
                        }
                        sheets.Add(values);
                    }
                } while (reader.NextResult());
            }
        }
        return sheets;
    }

    /// <summary>
    /// Builds one feature row for each pylon index in [start, end). The row is stored at r − start,
    /// so end must not exceed pilonPoints.Count.
    /// </summary>
    private double[][] BuildFeatureMatrix(int start, int end, List<List<Vector3>> listsectorsresult)
    {


        int resolution = 16;
        GameObject[] things = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        // Among active objects with names longer than 73 characters and the label prefix, the last
        // one found becomes ReferenceObject. If none matches, the previous value is kept, and a
        // null value throws on the next line.
        foreach (var one in things)
        {
            if (one.name.Length > 73)
            {
                if (one.name.StartsWith(AppText.LabelStrings.bfc(), StringComparison.Ordinal))
                {

                    ReferenceObject = one;


                }
            }
        }


        List<string> updatestring = ReferenceObject.name.Split(unchecked((char)(-80))).ToList<string>();


        List<Vector3> filledPointsnew = new List<Vector3>();
        int rank = 0;
        // Coordinate pairs start at part index 3, and (parts − 4)/2 pairs are read. For example, a
        // name with 10 parts gives the pairs at 3–4, 5–6 and 7–8. These scaled x,z points form the
        // contour used for feature 16.
        for (int i = 0; i < ((updatestring.Count - 4) / 2); i++)
        {
            float x = float.Parse(updatestring[rank + 3].Trim()) / 1026f;
            float z = float.Parse(updatestring[rank + 4].Trim()) / (-9579f);
            rank = rank + 2;

            filledPointsnew.Add(new Vector3(x, 9157f, z));
        }
        double[][] resultCore = new double[end - start][];
        Vector3[][] nominalarray = new Vector3[listsectorsresult.Count()][];
        for (int i = 0; i < listsectorsresult.Count; i++)
        {
            nominalarray[i] = listsectorsresult[i].ToArray();
        }

        Vector3[] newfilled = pilonPoints.ToArray();
        var parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = 2
        };
        // At most two rows are computed at once, and each row writes only its own slot in
        // resultCore.
        Parallel.For(start, end, parallelOptions, r =>
        {
            // Indices 0 to 18 are written, so ColorStepCount must be at least 19.
            double[] calck = new double[ColorStepCount];
            List<Vector3> sortdotplis = new List<Vector3>();
            // First the point nearest to this pylon is found in each sector. Then the i-th nearest
            // of those per-sector points fills feature pair i, i+1.
            for (int i = 0; i < nominalarray.Length; i++)
            {
                Vector3 sortdots = this.GetNthNearestPoint(nominalarray[i], newfilled[r], 0);
                sortdotplis.Add(sortdots);
            }
            Vector3[] sortnlsm = sortdotplis.ToArray();
            for (int i = 0; i < resolution; i += 2)
            {
                try
                {
                    var dotd = this.GetNthNearestPoint(sortnlsm, newfilled[r], i);
                    float vector3X = dotd.x;
                    float vector3Z = dotd.z;
                    float mvector3X = newfilled[r].x;
                    float mvector3Z = newfilled[r].z;

                    // The two paired checks each store ||a|−|b||/10, rounded to 3 places. For
                    // example, a sector x of −12 and a pylon x of 7 give 0.5.
                    if (Math.Abs(vector3X) > Math.Abs(mvector3X))
                    {
                        double convert = Math.Round(((Math.Abs(vector3X) - Math.Abs(mvector3X)) / 10f), 3);
                        calck[i] = convert;
                    }
                    if (Math.Abs(vector3X) <= Math.Abs(mvector3X))
                    {
                        double convert = Math.Round(((Math.Abs(mvector3X) - Math.Abs(vector3X)) / 10f), 3);
                        calck[i] = convert;
                    }
                    if (Math.Abs(vector3Z) > Math.Abs(mvector3Z))
                    {
                        double convert = Math.Round(((Math.Abs(vector3Z) - Math.Abs(mvector3Z)) / 10f), 3);
                        calck[i + 1] = convert;
                    }

                    if (Math.Abs(vector3Z) <= Math.Abs(mvector3Z))
                    {
                        double convert = Math.Round(((Math.Abs(mvector3Z) - Math.Abs(vector3Z)) / 10f), 3);
                        calck[i + 1] = convert;
                    }
                }
                catch
                {
                    double convert = 0.0;
                    calck[i] = convert;
                    double convert2 = 0.0;
                    calck[i + 1] = convert2;
                }
            }
            // Feature 16 is the distance to the contour divided by 5. Features 17 and 18 are the
            // pylon's raw x and z, which PredictRow copies into its output.
            double closDistez = Math.Round((this.MinDistanceToContour(new Vector3(newfilled[r].x, 0f, newfilled[r].z), (filledPointsnew)) / 5f), 3);
            calck[16] = closDistez;
            calck[17] = newfilled[r].x;
            calck[18] = newfilled[r].z;
            resultCore[(r - start)] = calck;


        });

        return resultCore;
    }
    /// <summary>
    /// Returns false without writing when there are no vectors or the folder is blank. Those
    /// messages appear only when logSuccess is set, but write failures are always logged.
    /// </summary>
    public static bool SaveBinaryResult(
  Vector3[] vectors,
  string saveFolderAbsolutePath,
  string baseFileName,
  string forceType,
  float stressScaleMPa,
  float shearScaleMpa,
  bool logSuccess = true)
    {
        if (vectors == null || vectors.Length == 0)
        {
            if (logSuccess) Debug.LogWarning(AppText.LabelStrings.bfd());
            return false;
        }

        if (string.IsNullOrWhiteSpace(saveFolderAbsolutePath))
        {
            if (logSuccess) Debug.LogError(AppText.LabelStrings.bfe());
            return false;
        }

        if (string.IsNullOrWhiteSpace(baseFileName))
            baseFileName = AppText.LabelStrings.bff();

        // Санитизация имени файла
        foreach (char invalidChar in Path.GetInvalidFileNameChars())
            baseFileName = baseFileName.Replace(invalidChar, unchecked((char)(-35)));
        // A null forceType falls back to a default label. The trimmed value is matched without
        // regard to case against two labels, giving codes 1 and 2 with shear-based factors.
        // Anything else gives code 0 with a stress-based factor.
        string normalizedForceType = (forceType ?? AppText.LabelStrings.bfg()).Trim();
        string forceSuffix;
        int outputScaleCode;
        float outputScaleFactor;

        if (string.Equals(normalizedForceType, AppText.LabelStrings.bfh(), StringComparison.OrdinalIgnoreCase))
        {
            forceSuffix = AppText.LabelStrings.bfi();
            outputScaleCode = 1;
            outputScaleFactor = shearScaleMpa * 5953f;
        }
        else if (string.Equals(normalizedForceType, AppText.LabelStrings.bfj(), StringComparison.OrdinalIgnoreCase))
        {
            forceSuffix = AppText.LabelStrings.bfk();
            outputScaleCode = 2;
            outputScaleFactor = shearScaleMpa * 2363f;
        }
        else
        {
            forceSuffix = AppText.LabelStrings.bfl();
            outputScaleCode = 0;
            outputScaleFactor = stressScaleMPa * -268f;
        }

        // Directory creation sits outside the try, so its exceptions reach the caller instead of
        // returning false.
        Directory.CreateDirectory(saveFolderAbsolutePath);

        string filePath = Path.Combine(
            saveFolderAbsolutePath,
            baseFileName + AppText.LabelStrings.bfm() + forceSuffix + AppText.LabelStrings.bfn());

        try
        {
            using (FileStream fileStream = new FileStream(
                filePath,
                FileMode.Create,
                FileAccess.Write,
                FileShare.Read,
                bufferSize: 65536))
            using (BinaryWriter writer = new BinaryWriter(fileStream))
            {
                // Four Int32 header values (61, 1, scale code, count) are followed by three floats
                // per vector: x, z, then the offset y times the scale factor. The file is 16 + 12n
                // bytes, so 100 vectors give 1216 bytes. FileMode.Create overwrites any earlier
                // file.
                writer.Write(61);
                writer.Write(1);
                writer.Write(outputScaleCode);
                writer.Write(vectors.Length);

                for (int i = 0; i < vectors.Length; i++)
                {
                    writer.Write(vectors[i].x);
                    writer.Write(vectors[i].z);
                    writer.Write((vectors[i].y + 7946f) * outputScaleFactor);
                }
            }

            if (logSuccess)
                Debug.Log(string.Format(AppText.LabelStrings.bfo(), filePath, vectors.Length, forceType));

            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format(AppText.LabelStrings.bfp(), filePath, ex));
            return false;
        }
    }
    /// <summary>
    /// Each zone object needs a second child whose name has at least 13 'X'-separated fields.
    /// allZoneAreas needs at least ZoneObjects.Count entries, so RunCsmCalculation must run first.
    /// </summary>
    private void UpdateZoneLabels()
    {
        float time1 = float.Parse(Nvremen.text.Trim());
        float time2 = float.Parse(Npost.text.Trim());
        float Kvcount = float.Parse(Kvremen.options[Kvremen.value].text.Trim());
        float KPostcount = float.Parse(Kpost.options[Kpost.value].text.Trim());
        float start = BaseElevation * -6145f * -5636f * -8419f * 6302f;
        float etaznumber = float.Parse(NumEtagey.text.Trim());
        float sumconst = (start + time1 + time2) / -5346f;
        List<string> changename = new List<string>();
        for (int i = 0; i < ZoneObjects.Count; i++)
        {
            List<string> pf = ZoneObjects[i].transform.GetChild(1).name.Split('X').ToList<string>();
            string ftype = pf[0];
            // Fields 4 to 6 are each scaled and multiplied into vol. The zone value is a constant
            // times round((sumconst*area + vol*constant)*floors, 1).
            float po = float.Parse(pf[4].Trim()) / 3031f;
            float re = float.Parse(pf[5].Trim()) / (-4209f);
            float co = float.Parse(pf[6].Trim()) / (-585f);
            double vol = po * re * co;

            double lastrange = -1547d * (Math.Round(((sumconst * allZoneAreas[i]) + (vol * -6082d * 2886d)) * etaznumber, 1));
            changename.Add(lastrange.ToString() + AppText.LabelStrings.beo());
            // The child is renamed by joining the first 13 fields with labels and appending the
            // new value. Any later fields from the old name are dropped.
            ZoneObjects[i].transform.GetChild(1).name = pf[0] + AppText.LabelStrings.bep() + pf[1] + AppText.LabelStrings.beq() + pf[2] + AppText.LabelStrings.ber() + pf[3] + AppText.LabelStrings.bes() + pf[4] + AppText.LabelStrings.bet() + pf[5] + AppText.LabelStrings.beu() + pf[6] + AppText.LabelStrings.bev() + pf[7] + AppText.LabelStrings.bew() + pf[8] + AppText.LabelStrings.bex() + pf[9] + AppText.LabelStrings.bey() + pf[10] + AppText.LabelStrings.bez() + pf[11] + AppText.LabelStrings.bfa() + pf[12] + AppText.LabelStrings.bfb() + lastrange.ToString();


        }

        // The collected labels go to AppendLabelsToTexts in zone order, matching the order of
        // visPlane.
        AppendLabelsToTexts(visPlane, changename);// Pokraska


    }
    /// <summary>
    /// Runs as a coroutine. The response body streams straight into a file under persistentDataPath
    /// named from linkload, and a partial file is deleted if the request is aborted. The routine
    /// ends once the request completes.
    /// </summary>
    private IEnumerator DownloadFileRoutine(string linkload)
    {
        string url = AppText.LabelStrings.ul();
        string path = Application.persistentDataPath + AppText.LabelStrings.um() + linkload + AppText.LabelStrings.un();
        var request = new UnityWebRequest(url);
        request.method = AppText.LabelStrings.uo();
        DownloadHandlerFile dl = new DownloadHandlerFile(path);
        dl.removeFileOnAbort = true;
        request.downloadHandler = dl;
        yield return request.SendWebRequest();
    }
}
/// <summary>
/// Set Inputs and the four weight matrices, then call RunAll. Each weight matrix is shaped [inputs,
/// outputs]. A layer's row count must not exceed the previous layer's output count, and Weights1's
/// row count must not exceed the input length.
/// </summary>
public class NeuralPredictor
{

    public double[][] Inputs;
    public double[,] Weights1;
    public double[,] Weights2;
    public double[,] Weights3;
    public double[,] Weights4;
    public double[][] Outputs;

    /// <summary>
    /// No bias is added in any layer. Each neuron is the activation of a plain weighted sum of the
    /// previous layer.
    /// </summary>
    private void PredictRow(int j)
    {
        double max = 0;
        double[] reultArray = new double[3];

        double[] res = Inputs[j];
        double[] res1 = new double[Weights1.GetLength(1)];
        for (int j2 = 0; j2 < Weights1.GetLength(1); j2++)
        {
            double sum = 0;
            for (int k = 0; k < Weights1.GetLength(0); k++)
            {
                sum += Weights1[k, j2] * res[k];
            }
            res1[j2] = GetOutput(sum);
        }

        double[] res2 = new double[Weights2.GetLength(1)];
        for (int j2 = 0; j2 < Weights2.GetLength(1); j2++)
        {
            double sum = 0;
            for (int k = 0; k < Weights2.GetLength(0); k++)
            {
                sum += Weights2[k, j2] * res1[k];
            }
            res2[j2] = GetOutput(sum);
        }

        double[] res3 = new double[Weights3.GetLength(1)];
        for (int j2 = 0; j2 < Weights3.GetLength(1); j2++)
        {
            double sum = 0;
            for (int k = 0; k < Weights3.GetLength(0); k++)
            {
                sum += Weights3[k, j2] * res2[k];
            }
            res3[j2] = GetOutput(sum);
        }

        double[] res4 = new double[Weights4.GetLength(1)];
        for (int j2 = 0; j2 < Weights4.GetLength(1); j2++)
        {
            double sum = 0;
            for (int k = 0; k < Weights4.GetLength(0); k++)
            {
                sum += Weights4[k, j2] * res3[k];
            }
            res4[j2] = GetOutput(sum);
        }
        // When outputs tie, the last matching index wins. For example, [0.1, 0.7, 0.7] gives 2.
        max = res4.Max();
        int index1 = Array.FindLastIndex(res4, a => a == max);

        reultArray[0] = index1;
        // Input rows need at least 19 entries, so each output is [class index, x, z] with the
        // point's position carried over.
        reultArray[1] = Inputs[j][17];
        reultArray[2] = Inputs[j][18];
        Outputs[j] = reultArray;
    }

    /// <summary>
    /// Computes x·sigmoid(x), written as x/(1+e^−x). For example, 0 gives 0 and 2 gives about 1.76.
    /// </summary>
    double GetOutput(double va)
    {
        return va / (1 + Math.Exp(-va));
    }
    public void RunAll()
    {

        // Outputs is reallocated on every run to match Inputs.Length.
        Outputs = new double[Inputs.Length][];

        var parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount
        };
        // Each row writes only Outputs[j], so rows run across all processors without locking.
        Parallel.For(0, Inputs.Length, parallelOptions, PredictRow);

    }
}
