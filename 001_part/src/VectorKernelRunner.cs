/*
 * Runs one compute kernel that maps each input point to an output point, with a single float
 * threshold passed in a one-element buffer. Execute calls four steps in a fixed order: allocate
 * and fill the buffers, bind them and dispatch, read the results into outputPoints, and release.
 * inputPoints, threshold and shader must be set first, and outputPoints is replaced on every run.
 */
using UnityEngine;

public class VectorKernelRunner
{
    /// <summary>
    // 入力データを保持するC#配列
    /// </summary>
    public Vector3[] inputPoints;
    /// <summary>
    ///  定数
    /// </summary>
    public float threshold;
    /// <summary>
    /// GPU側の入力を保持するComputeBuffer
    /// </summary>
    ComputeBuffer _inputBufferAtConstant;
    /// <summary>
    /// 計算結果を受け取るComputeBuffer
    /// </summary>
    ComputeBuffer _resultBufferAtConstant;
    /// <summary>
    /// 定数を渡すComputeBuffer
    /// </summary>
    ComputeBuffer _constantBufferAtConstant;
    /// <summary>
    /// GPU側で実行するComputeShaderの参照
    /// </summary>
    public ComputeShader shader;
    /// <summary>
    /// Shaderを使ったGPU計算をやり始めます。
    /// </summary>
    public void Execute()
    {
        // Bufferなどの物理メモリを確保して、CPUからGPUに引数を渡すために必須のプロセスです
        InitializeBuffers();
        // どのGPU資源をShaderで使うか指定して、そして、calc(あなた自身で作るメソッド)する。
        SetupShader();
        // GPUからCPUに計算結果の出力するために必須のプロセスです
        GetResult();
        // Bufferなどを解放します
        ReleaseBuffers();
    }
    /// <summary>
    /// Bufferなどの物理メモリを確保して、CPUからGPUに引数を渡すためのプロセスです
    /// </summary>
    void InitializeBuffers()
    {
        int _num = inputPoints.Length;
        // Input and result buffers both use a 12-byte stride, one Vector3 per point, so the result
        // can be read straight back into a Vector3 array.
        _inputBufferAtConstant = new ComputeBuffer(_num, sizeof(float) * 3);
        _resultBufferAtConstant = new ComputeBuffer(_num, sizeof(float) * 3);
        // threshold is passed in a one-element buffer rather than through SetFloat, so it is
        // stored at element 0.
        _constantBufferAtConstant = new ComputeBuffer(1, sizeof(float));
        _inputBufferAtConstant.SetData(inputPoints);
        _constantBufferAtConstant.SetData(new float[] { threshold });
    }
    /// <summary>
    // ComputeShader の関数を探索し、入力/出力 GPU上のリソースをGPU上の物理メモリにバインドして実際に計算を行います。calcはご自身で作ったものです。
    /// </summary>
    void SetupShader()
    {
        // ComputeShader の関数を探索
        int kernelHandle = shader.FindKernel(AppText.LabelStrings.bgm());
        // ComputeShader と GPU上のリソースを物理メモリにバインド
        shader.SetBuffer(kernelHandle, AppText.LabelStrings.bgn(), _inputBufferAtConstant);
        shader.SetBuffer(kernelHandle, AppText.LabelStrings.bgo(), _resultBufferAtConstant);
        shader.SetBuffer(kernelHandle, AppText.LabelStrings.bgp(), _constantBufferAtConstant);
        shader.SetInt(AppText.LabelStrings.bgq(), inputPoints.Length);

        // inputPoints.Length を 512 で割って グループ個数を再定義してGPUに伝える。
        int threadGroupSize = Mathf.CeilToInt(inputPoints.Length / 512f);
        // e.g. 1000 points give 2 groups of 512.
        shader.Dispatch(kernelHandle, threadGroupSize, 1, 1);
    }
    /// <summary>
    /// GPUからCPUに計算結果の出力するために必須のプロセス 計算の出力はoutputPointsが管理しています。
    /// </summary>
    void GetResult()
    {
        // GetData waits for the dispatched kernel's output, so it has to follow SetupShader and
        // come before the buffers are released.
        outputPoints = new Vector3[inputPoints.Length];
        _resultBufferAtConstant.GetData(outputPoints);
    }
    /// <summary>
    /// Bufferなどを解放して第三者例えばOSが使えるようにします
    /// </summary>
    void ReleaseBuffers()
    {
        _inputBufferAtConstant.Release();
        _resultBufferAtConstant.Release();
        _constantBufferAtConstant.Release();
    }
    /// <summary>
    /// 計算の出力を保持する変数
    /// </summary>
    public Vector3[] outputPoints;
}
