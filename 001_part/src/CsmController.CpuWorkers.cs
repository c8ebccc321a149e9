using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CsmController : MonoBehaviour
{
    // Sample step along a support and width of the sample cubes, in metres (BuildPylonGeometry).
    public float ceg;
    public float cch;

    /// <summary>
    /// Shows the legend of the diagram group just switched on: half a second later the 20 result
    /// labels run from the minimum to the maximum written in the name of the group's first child
    /// ("min;max", as BuildNetwork names its diagram, or "min - max", as RebuildFemModel names the
    /// zones' area range). A group without such a child keeps the legend as it is.
    /// </summary>
    IEnumerator ShowInfoCoroutine(GameObject group)
    {
        yield return new WaitForSeconds(0.5f);
        if (group.transform.childCount == 0) yield break;
        string[] range = group.transform.GetChild(0).name.Split(new[] { ";", " - " }, StringSplitOptions.None);
        float min, max;
        if (range.Length > 1 && float.TryParse(range[0], out min) && float.TryParse(range[1], out max))
        {
            SetScaleLabels(max, min);
        }
    }

    /// <summary>
    /// FemModel.bye(): after the automatic support placement, rebuilds the grid, supports and zones
    /// on the slab that the last analysis found (FemObject). Before the first analysis no slab is
    /// known, and the analysis that FemModel.byd() starts builds them.
    /// </summary>
    void RebuildFemModelOnSlab()
    {
        if (FemObject != null) RebuildFemModel();
    }

    /// <summary>
    /// Loads the three networks (deflection, Mx, My) from the spreadsheets in DataFolder. Each
    /// network has one workbook of four weight matrices (sheets "name-rows-columns", read by
    /// ReadMatrixTables) and one of four bias vectors (sheets "name-length", read by
    /// ReadDoubleTables), both named after the result kind and taken in sheet order. A missing file
    /// throws before any analysis step runs.
    /// </summary>
    void LoadNetworkWeights()
    {
        List<double[,]> w = ReadMatrixTables(AppText.LabelStrings.wu());
        List<double[]> b = ReadDoubleTables(AppText.LabelStrings.wu());
        weights1 = w[0]; weights2 = w[1]; weights3 = w[2]; weights4 = w[3];
        bias1 = b[0]; bias2 = b[1]; bias3 = b[2]; bias4 = b[3];

        w = ReadMatrixTables(AppText.LabelStrings.wv());
        b = ReadDoubleTables(AppText.LabelStrings.wv());
        weights1Mx = w[0]; weights2Mx = w[1]; weights3Mx = w[2]; weights4Mx = w[3];
        bias1Mx = b[0]; bias2Mx = b[1]; bias3Mx = b[2]; bias4Mx = b[3];

        w = ReadMatrixTables(AppText.LabelStrings.ww());
        b = ReadDoubleTables(AppText.LabelStrings.ww());
        weights1My = w[0]; weights2My = w[1]; weights3My = w[2]; weights4My = w[3];
        bias1My = b[0]; bias2My = b[1]; bias3My = b[2]; bias4My = b[3];
    }

    /// <summary>
    /// CPU twin of FeatureExtractor for ComputeFemRows: row i - StartIndex holds the 19 features of
    /// sample point i, as BuildFeatureMatrix lays them out. Each support counts by its point nearest
    /// to the sample; slots k and k + 1 (k = 0, 2, ..., 14) are the x and z offsets to the k-th
    /// nearest support, 16 the distance to the outline, 17 and 18 the raw x and z that
    /// NeuralPredictor copies back.
    /// </summary>
    class FemBatchWorker
    {
        public CsmController Owner;
        public int StartIndex;
        public List<Vector3> ReferenceLine;
        public double[][] Results;
        public Vector3[][] WallSegments;
        public Vector3[] SamplePoints;

        public void ComputeRow(int i)
        {
            Vector3 sample = SamplePoints[i];
            double[] row = new double[Owner.ColorStepCount];
            Vector3[] nearest = WallSegments.Select(segment => Owner.GetNthNearestPoint(segment, sample, 0)).ToArray();
            for (int k = 0; k < 16; k += 2)
            {
                // With k supports or fewer the pair stays 0, as in BuildFeatureMatrix.
                if (k >= nearest.Length) break;
                Vector3 support = Owner.GetNthNearestPoint(nearest, sample, k);
                row[k] = Math.Round(Math.Abs(Math.Abs(support.x) - Math.Abs(sample.x)) / 10f, 3);
                row[k + 1] = Math.Round(Math.Abs(Math.Abs(support.z) - Math.Abs(sample.z)) / 10f, 3);
            }
            row[16] = Math.Round(Owner.MinDistanceToContour(new Vector3(sample.x, 0f, sample.z), ReferenceLine) / 5f, 3);
            row[17] = sample.x;
            row[18] = sample.z;
            Results[i - StartIndex] = row;
        }
    }
}

/// <summary>
/// CPU twin of VectorKernelRunner: each point keeps its x and z and takes the mean height of the
/// points within smoothness (in the XZ plane) of it, itself included.
/// </summary>
public class CpuSmoother
{
    public float smoothness;
    public Vector3[] points;

    public Vector3[] bgl()
    {
        Vector3[] result = new Vector3[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            float sum = 0f;
            int count = 0;
            foreach (Vector3 p in points)
            {
                float dx = p.x - points[i].x, dz = p.z - points[i].z;
                if (dx * dx + dz * dz <= smoothness * smoothness)
                {
                    sum += p.y;
                    count++;
                }
            }
            result[i] = new Vector3(points[i].x, sum / count, points[i].z);
        }
        return result;
    }
}

/// <summary>
/// CPU twin of PointColorizer. ProcessPoint is the body of a parallel loop: it fills slot i of
/// AdjustedPoints (the point at its value, y - 5 undone from the diagram encoding, times
/// HeightScale) and of Colors (the owner's 20-band colour of ZoneAreas[i] among all ZoneAreas).
/// </summary>
public class PanelRenderState
{
    public double[][] Features;
    public float HeightScale;
    public CsmController Owner;
    public Vector3[] Points;
    public List<float> ZoneAreas;
    public Vector3[] AdjustedPoints;
    public Color[] Colors;

    public void ProcessPoint(int i)
    {
        AdjustedPoints[i] = new Vector3(Points[i].x, (Points[i].y - 5f) * HeightScale, Points[i].z);
        Colors[i] = Owner.GetHeatmapColor(ZoneAreas[i], ZoneAreas);
    }
}
