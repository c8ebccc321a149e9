/*
 * Assigns a color to each point on the GPU from a list of scalar values and reads back both
 * positions and colors. Colorize uploads the values and the x, y and z coordinates of points as
 * separate float buffers. It also passes sampleCount and the minimum and maximum of the values,
 * then dispatches one kernel in groups of 512. Finally it unpacks seven-float records into
 * resultPositions and resultColors. values, points, shader and sampleCount must be set before
 * Colorize; all buffers are created and released inside the call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PointColorizer
{
    public ComputeShader shader;
    private ComputeBuffer _pointBuffer; // 頂点座標を格納するバッファ
    private ComputeBuffer _denseListPointBuffer; // 値のリストを格納するバッファ
    private ComputeBuffer _pointXBuffer; // x座標全部
    private ComputeBuffer _pointYBuffer; // y座標全部
    private ComputeBuffer _pointZBuffer; // z座標全部
    /// <summary>
    /// 引数Listを1次元配列にして一行でまとめて渡すコードであることを忘れずに。
    /// </summary>
    public List<float> values;
    /// <summary>
    /// GPU計算結果の点の位置座標の1次元配列
    /// </summary>
    public Vector3[] resultPositions;
    /// <summary>
    ///  shaderに渡す個数
    /// </summary>
    public int sampleCount;
    /// <summary>
    /// helper
    /// </summary>
    float[] VectorToFloatArray(Vector3[] vectors, char var)
    {
        // Extracts one component per point; any selector other than x, y or z leaves the array
        // filled with zeros.
        var floatArray = new float[vectors.Length];
        for (int i = 0; i < vectors.Length; i++)
        {
            if (var == 'x') { floatArray[i] = vectors[i].x; continue; }
            if (var == 'y') { floatArray[i] = vectors[i].y; continue; }
            if (var == 'z') floatArray[i] = vectors[i].z;
        }
        return floatArray;
    }
    public void Colorize()
    {
        // values and points need equal length, because the coordinate buffers and output arrays
        // are sized from values but filled from points.
        int count = values.Count;
        resultPositions = new Vector3[count];
        resultColors = new Color[count]; // 配列のサイズを確定
        // ComputeBufferの作成とデータ設定
        _pointBuffer = new ComputeBuffer(count, sizeof(float) * 7); // x, y, z, colr, colg, colb, cola の総バイト数
        _denseListPointBuffer = new ComputeBuffer(count, sizeof(float));
        _pointXBuffer = new ComputeBuffer(count, sizeof(float));
        _pointYBuffer = new ComputeBuffer(count, sizeof(float));
        _pointZBuffer = new ComputeBuffer(count, sizeof(float));
        _denseListPointBuffer.SetData(values.ToArray());
        _pointXBuffer.SetData(VectorToFloatArray(points, 'x'));
        _pointYBuffer.SetData(VectorToFloatArray(points, 'y'));
        _pointZBuffer.SetData(VectorToFloatArray(points, 'z'));

        int kernelHandle = shader.FindKernel(AppText.LabelStrings.bho());
        shader.SetBuffer(kernelHandle, AppText.LabelStrings.bhp(), _pointBuffer);
        shader.SetBuffer(kernelHandle, AppText.LabelStrings.bhq(), _denseListPointBuffer);
        shader.SetBuffer(kernelHandle, AppText.LabelStrings.bhr(), _pointXBuffer);
        shader.SetBuffer(kernelHandle, AppText.LabelStrings.bhs(), _pointYBuffer);
        shader.SetBuffer(kernelHandle, AppText.LabelStrings.bht(), _pointZBuffer);
        shader.SetInt(AppText.LabelStrings.bhu(), sampleCount);
        // values must be non-empty, because Max and Min throw InvalidOperationException on an
        // empty list.
        shader.SetFloat(AppText.LabelStrings.bhv(), values.Max());
        shader.SetFloat(AppText.LabelStrings.bhw(), values.Min());

        // GPUで処理を実行
        int threadGroupSize = Mathf.CeilToInt(count / 512f); // 512 に対応してグループ数を再定義してGPUに伝える。
        // e.g. 1000 values give 2 groups.
        shader.Dispatch(kernelHandle, threadGroupSize, 1, 1);
        // PointData's seven floats, in declaration order, match the 28-byte stride of
        // _pointBuffer, so GetData fills the structs directly.
        PointData[] pointDataArray = new PointData[count];
        _pointBuffer.GetData(pointDataArray);
        for (int i = 0; i < count; i++)
        {
            resultPositions[i] = pointDataArray[i].position;
            // The alpha value read back is dropped; the three-argument Color constructor sets
            // alpha to 1.
            resultColors[i] = new Color(pointDataArray[i].colR, pointDataArray[i].colG, pointDataArray[i].colB);
        }
        _pointBuffer.Release();
        _denseListPointBuffer.Release();
        _pointXBuffer.Release();
        _pointYBuffer.Release();
        _pointZBuffer.Release();
    }
    /// <summary>
    /// The field order must stay position followed by four color floats; reordering or adding
    /// fields breaks the match with the seven-float buffer stride.
    /// </summary>
    private struct PointData
    {
        public Vector3 position; // 点の座標
        public float colR;
        public float colG;
        public float colB;
        public float colA;
    }
    /// <summary>
    /// 点群の庫だと思ってください。
    /// </summary>
    public Vector3[] points;
    public Color[] resultColors;
}
