/*
 * Converts a batch of double-precision input rows and several matrices and vectors into float
 * ComputeBuffers, runs two compute kernels over the rows in chunks, and post-processes the first
 * output column on the CPU. Execute runs the steps in a fixed order. PrepareComputeBuffers
 * allocates and fills the buffers and sets the dimension integers. PutDataInGpu binds the same
 * buffers to both kernels, dispatches them chunk by chunk and reads back three floats per row into
 * resultRows. ReleaseComputeBuffers then frees all eleven buffers, so the buffer fields are only
 * usable during one Execute call.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 行列とベクトルのデータをGPUに渡して計算し、結果を受け取ります。
/// </summary>
public class ComputeSolver {
    #region パラメータ
    public ComputeShader shader;
    public double[][] sourceRows;
    public double[,] weightMatrix;
    public double[,] kernelMatrix;
    public double[,] gridMatrix;
    public double[,] mapMatrix;
    public double[] biasVector;
    public double[] scaleVector;
    public double[] thresholdVector;
    public double[] rateVector;
    #endregion
    #region IGr関数
    /// <summary>
    /// Flattens a jagged array row-major into floats, taking the column count from the first row;
    /// e.g. with 2 rows of 3, element [1][2] goes to index 1 * 3 + 2 = 5. A row shorter than the
    /// first throws IndexOutOfRangeException, and values past the first row's length in a longer
    /// row are not copied.
    /// </summary>
    private float[] Convert3DMatrixTo1DMatrix(double[][] matrix) {
        int rows = matrix.Length;
        int columns = matrix[0].Length;
        float[] buffer = new float[rows * columns];
        for (int x = 0; x < rows; x++) {
            for (int j = 0; j < columns; j++) {
                buffer[x * columns + j] = (float)matrix[x][j];
            }
        }
        return buffer;
    }
    /// <summary>
    /// Row-major flatten of a rectangular array: element [x, j] lands at x * columns + j, the
    /// layout described by the row and column counts that PrepareComputeBuffers sends to the
    /// shader.
    /// </summary>
    private float[] Convert2DMatrixTo1DMatrix(double[,] matrix) {
        int rows = matrix.GetLength(0);
        int columns = matrix.GetLength(1);
        float[] buffer = new float[rows * columns];
        for (int x = 0; x < rows; x++) {
            for (int j = 0; j < columns; j++) {
                buffer[x * columns + j] = (float)matrix[x, j];
            }
        }
        return buffer;
    }
    /// <summary>
    /// Narrowing to float rounds each value, and magnitudes beyond float range become infinity.
    /// </summary>
    private float[] ConvertArrayToFloatArray(double[] array) { // doubleからfloatにしないとGPUに渡すときはうまく行かないらしい。
        float[] floatArray = new float[array.Length];
        for (int i = 0; i < array.Length; i++) {
            floatArray[i] = (float)array[i];
        }
        return floatArray;
    }
    #endregion
    #region GPU動作関数
    /// <summary>
    /// The order is required: PutDataInGpu binds buffers that only PrepareComputeBuffers creates,
    /// and releasing them earlier would leave nothing to dispatch against.
    /// </summary>
    public void Execute() {
        PrepareComputeBuffers();
        PutDataInGpu();
        ReleaseComputeBuffers();
    }
    /// <summary>
    /// Clamp settings for the first result column in PutDataInGpu: positive values are multiplied
    /// by positiveScale and capped at positiveLimit, and all other values are multiplied by
    /// negativeScale and floored at negativeLimit.
    /// </summary>
    public double positiveScale = 1f, negativeScale = 1f, negativeLimit = -1f, positiveLimit = 1f;
    void PutDataInGpu() {
        // Both kernels are bound to the same input and result buffers and share the temporal
        // buffer set below.
        int kernelHandleGrI = shader.FindKernel(AppText.LabelStrings.bfq());
        int kernelHandleGrII = shader.FindKernel(AppText.LabelStrings.bfr());
        SetComputeBuffersI(kernelHandleGrI);
        SetComputeBuffersI(kernelHandleGrII);

        // The temporal buffer holds 4096 * kernel_y floats, a size that matches the 4096-row chunk
        // limit used in the loop below.
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bfs(), temporalBuffer);
        shader.SetBuffer(kernelHandleGrII, AppText.LabelStrings.bfs(), temporalBuffer);
        int total = sourceRows.Length;
        int processedCount = 0;
        // Rows are sent in chunks of up to 4096, with the chunk length and its starting offset set
        // for each pass. For example, 10000 rows give chunks of 4096, 4096 and 1808 at offsets 0,
        // 4096 and 8192, dispatched as 128, 128 and 57 groups of 32.
        while (processedCount < total) {
            int currentCount = Mathf.Min(4096, total - processedCount);
            shader.SetInt(AppText.LabelStrings.bft(), currentCount);
            shader.SetInt(AppText.LabelStrings.bfu(), processedCount);
            int groups = Mathf.CeilToInt(currentCount / 32f);
            shader.Dispatch(kernelHandleGrI, groups, 1, 1);
            shader.Dispatch(kernelHandleGrII, groups, 1, 1);
            processedCount += currentCount;
        }
        // The results are read back in one call after every chunk has been dispatched, as three
        // floats per row.
        float[] results = new float[total * 3];
        resultBuffer.GetData(results);
        resultRows = new double[total][];
        for (int i = 0; i < total; i++) {
            double rη = results[i * 3];
            // With positiveScale 2 and positiveLimit 1, 0.3 becomes 0.6 and 0.7 becomes 1.4, which
            // is capped to 1; zero takes the else branch and stays 0. The clamping is done in
            // float precision.
            if (rη > 0) {
                rη = Mathf.Min((float)(rη * positiveScale), (float)positiveLimit);
            }
            else {
                rη = Mathf.Max((float)(rη * negativeScale), (float)negativeLimit);

            }
            // Only the first column is scaled and clamped; the second and third columns are copied
            // unchanged.
            resultRows[i] = new double[] { rη, results[i * 3 + 1], results[i * 3 + 2] };

        }

    }
    /// <summary>
    /// Binds the nine input buffers and the result buffer to one kernel; it is called once for each
    /// kernel so that both see identical data.
    /// </summary>
    void SetComputeBuffersI(int kernelHandleGrI) {
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bfv(), sourceRowsBuffer);
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bfw(), weightBuffer);
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bfx(), biasBuffer);
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bfy(), kernelBuffer);
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bfz(), scaleBuffer);
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bga(), gridBuffer);
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bgb(), thresholdBuffer);
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bgc(), mapBuffer);
        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bgd(), rateBuffer);

        shader.SetBuffer(kernelHandleGrI, AppText.LabelStrings.bge(), resultBuffer);

    }

    /// <summary>
    /// GPUのバッファを解放する。
    /// </summary>
    void ReleaseComputeBuffers() {
        sourceRowsBuffer.Release();
        weightBuffer.Release();
        biasBuffer.Release();
        kernelBuffer.Release();
        scaleBuffer.Release();
        gridBuffer.Release();
        thresholdBuffer.Release();
        mapBuffer.Release();
        rateBuffer.Release();
        temporalBuffer.Release();
        resultBuffer.Release();
    }
    /// <summary>
    /// These buffers are created in PrepareComputeBuffers and released in ReleaseComputeBuffers.
    /// </summary>
    ComputeBuffer sourceRowsBuffer, weightBuffer, biasBuffer, kernelBuffer, scaleBuffer, gridBuffer, thresholdBuffer, mapBuffer, rateBuffer, temporalBuffer, resultBuffer;
    /// <summary>
    /// 計算結果
    /// </summary>
    public double[][] resultRows;
    /// <summary>
    /// GPUの準備をします。変数指定、GPU内での容器作りを行います。
    /// </summary>
    void PrepareComputeBuffers() {
        // sourceRows must contain at least one row, because its first row sets the width used for
        // every row.
        int _num = sourceRows.Length;
        int l_width = sourceRows[0].Length;
        int _matrix_A_x = weightMatrix.GetLength(0);
        int _matrix_A_y = weightMatrix.GetLength(1);
        int kernel_x = kernelMatrix.GetLength(0);
        int kernel_y = kernelMatrix.GetLength(1);
        int grid_x = gridMatrix.GetLength(0);
        int grid_y = gridMatrix.GetLength(1);

        sourceRowsBuffer = new ComputeBuffer(_num * l_width, sizeof(float));
        weightBuffer = new ComputeBuffer(_matrix_A_x * _matrix_A_y, sizeof(float));
        biasBuffer = new ComputeBuffer(biasVector.Length, sizeof(float));
        kernelBuffer = new ComputeBuffer(kernel_x * kernel_y, sizeof(float));
        scaleBuffer = new ComputeBuffer(scaleVector.Length, sizeof(float));
        gridBuffer = new ComputeBuffer(grid_x * grid_y, sizeof(float));
        thresholdBuffer = new ComputeBuffer(thresholdVector.Length, sizeof(float));
        // mapMatrix.Length is the total element count of the 2D array, which equals rows times
        // columns.
        mapBuffer = new ComputeBuffer(mapMatrix.Length, sizeof(float));
        rateBuffer = new ComputeBuffer(rateVector.Length, sizeof(float));
        // Sized for a single chunk (4096 rows times kernel_y) rather than for the whole row count;
        // it receives no initial data.
        temporalBuffer = new ComputeBuffer(4096 * kernel_y, sizeof(float));
        // Holds three floats per row, which PutDataInGpu reads back.
        resultBuffer = new ComputeBuffer(_num * 3, sizeof(float));
        sourceRowsBuffer.SetData(Convert3DMatrixTo1DMatrix(sourceRows));
        weightBuffer.SetData(Convert2DMatrixTo1DMatrix(weightMatrix));
        biasBuffer.SetData(ConvertArrayToFloatArray(biasVector));
        kernelBuffer.SetData(Convert2DMatrixTo1DMatrix(kernelMatrix));
        scaleBuffer.SetData(ConvertArrayToFloatArray(scaleVector));
        gridBuffer.SetData(Convert2DMatrixTo1DMatrix(gridMatrix));
        thresholdBuffer.SetData(ConvertArrayToFloatArray(thresholdVector));
        mapBuffer.SetData(Convert2DMatrixTo1DMatrix(mapMatrix));
        rateBuffer.SetData(ConvertArrayToFloatArray(rateVector));
        // SetInt applies to the whole shader rather than to one kernel, so both kernels see these
        // dimensions.
        shader.SetInt(AppText.LabelStrings.bgf(), l_width);
        shader.SetInt(AppText.LabelStrings.bgg(), _matrix_A_x);
        shader.SetInt(AppText.LabelStrings.bgh(), _matrix_A_y);
        shader.SetInt(AppText.LabelStrings.bgi(), kernel_x);
        shader.SetInt(AppText.LabelStrings.bgj(), kernel_y);
        shader.SetInt(AppText.LabelStrings.bgk(), grid_x);
        shader.SetInt(AppText.LabelStrings.bgl(), grid_y);
    }

    #endregion
}
