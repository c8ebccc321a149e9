/*
 * Computes 19 float features per center point on the GPU from the centers, a set of
 * variable-length point groups, and a set of reference points. ExtractFeatures flattens the groups
 * into one buffer with a parallel buffer of group sizes and binds everything to kernel 0. It
 * dispatches threads in groups of 512 and copies the flat result into featureRows, one row of 19
 * values per center. All GPU buffers are created and released within the call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FeatureExtractor
{
    public ComputeShader shader;
    public List<Vector3> centers;
    /// <summary>
    /// 点群のグループ。Countはグループの個数
    /// </summary>
    public List<List<Vector3>> neighborGroups;
    public List<Vector3> referencePoints;
    public double[][] featureRows;
    /// <summary>
    /// GPUで計算するための関数
    /// </summary>
    public void ExtractFeatures()
    {
        var numPatterns = (uint)centers.Count;
        uint totalLinePoints = 0;
        var lineCounts = new System.Collections.Generic.List<uint>();
        // The group sizes are the only record of where one group ends and the next begins in the
        // flattened buffer; e.g. sizes 3 and 5 occupy indices 0 to 2 and 3 to 7.
        foreach (var points in neighborGroups)
        {
            lineCounts.Add((uint)points.Count);
            totalLinePoints += (uint)points.Count;
        }
        var numTargetPoints = (uint)referencePoints.Count;
        // Nineteen floats per center, so 100 centers need 1900 result slots.
        var totalDistances = numPatterns * 19;
        // GPU用バッファの作成
        var targetPointsBuffer = new ComputeBuffer((int)numPatterns, sizeof(float) * 3);
        var linePointsBuffer = new ComputeBuffer((int)totalLinePoints, sizeof(float) * 3);
        var linePointCountsBuffer = new ComputeBuffer(lineCounts.Count, sizeof(uint));
        var neighborPointsBuffer = new ComputeBuffer((int)numTargetPoints, sizeof(float) * 3);
        var distancesBuffer = new ComputeBuffer((int)totalDistances, sizeof(float));
        targetPointsBuffer.SetData(centers);
        var flattenedLines = new List<Vector3>();
        // Concatenates the groups in the same order as lineCounts so that the counts line up with
        // the flattened points.
        foreach (var points in neighborGroups)
        {
            flattenedLines.AddRange(points);
        }
        linePointsBuffer.SetData(flattenedLines);
        linePointCountsBuffer.SetData(lineCounts.ToArray());
        neighborPointsBuffer.SetData(referencePoints);
        // Kernel index 0 is used directly instead of being looked up by name.
        shader.SetBuffer(0, AppText.LabelStrings.big(), targetPointsBuffer);
        shader.SetBuffer(0, AppText.LabelStrings.bih(), linePointsBuffer);
        shader.SetBuffer(0, AppText.LabelStrings.bii(), linePointCountsBuffer);
        shader.SetBuffer(0, AppText.LabelStrings.bij(), neighborPointsBuffer);
        shader.SetBuffer(0, AppText.LabelStrings.bik(), distancesBuffer);
        shader.SetInt(AppText.LabelStrings.bil(), (int)numPatterns);
        shader.SetInt(AppText.LabelStrings.bim(), (int)totalLinePoints);
        shader.SetInt(AppText.LabelStrings.bin(), (int)numTargetPoints);
        shader.SetInt(AppText.LabelStrings.bio(), lineCounts.Count);
        // GPUの計算実行
        int threadGroups = Mathf.CeilToInt((float)numPatterns / 512);
        shader.Dispatch(0, threadGroups, 1, 1);
        // 結果をGPUからデータ取得
        float[] distances = new float[(int)totalDistances];
        distancesBuffer.GetData(distances);
        featureRows = new double[(int)numPatterns][];
        // Unpacks the flat array row by row: feature i of pattern p is at index p * 19 + i.
        for (uint patternIndex = 0; patternIndex < numPatterns; patternIndex++)
        {
            featureRows[patternIndex] = new double[19]; // Nが19である前提で初期化
            for (int i = 0; i < 19; i++)
            {
                featureRows[patternIndex][i] = distances[patternIndex * 19 + i];
            }
        }
        // バッファ解放
        targetPointsBuffer.Release();
        linePointsBuffer.Release();
        linePointCountsBuffer.Release();
        neighborPointsBuffer.Release();
        distancesBuffer.Release();
    }
}
