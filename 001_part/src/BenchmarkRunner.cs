/*
 * Times two workloads sized by the number typed into the input field and shows each elapsed time
 * in milliseconds on a text label. TestGPU fills an array with its indices, copies it into a GPU
 * buffer, dispatches a compute kernel, reads the output back and releases both buffers before
 * stopping the clock. TestMultiCPU spreads a long multiply loop for each array element across the
 * processor cores. Both measure with DateTime.UtcNow, so the times include parsing the input and
 * allocating the array.
 */
using UnityEngine;
using TMPro;
using BriefFiniteElementNet;
using BriefFiniteElementNet.Common;
using BriefFiniteElementNet.Elements;
using System;
using System.Threading.Tasks;
using BriefFiniteElementNet.Sections;

public class BenchmarkRunner : MonoBehaviour
{ 
    public ComputeShader computeShader;

    public TMP_InputField NumIter;

    public TextMeshProUGUI TimerGPU;
    public TextMeshProUGUI TimerCPU;
    public TextMeshProUGUI TimerMultiCPU;



    public void TestGPU()
    {

        DateTime start = DateTime.UtcNow;

        // int.Parse throws on text that is not a whole number, and a negative value makes the
        // array allocation throw.
        float[] myarray = new float[(int.Parse(NumIter.text.Trim()))];
        // Starting at 1 leaves element 0 at zero, so the array holds 0, 1, 2 and so on.
        for (int i = 1; i < myarray.Length; i++)
        {
            myarray[i] = i;
        }

        ComputeBuffer inputBuffer = new ComputeBuffer(myarray.Length, sizeof(float));
        inputBuffer.SetData(myarray);

        ComputeBuffer outputBuffer = new ComputeBuffer(myarray.Length, sizeof(float));
        int kernel = computeShader.FindKernel(AppText.LabelStrings.biq());
        computeShader.SetBuffer(kernel, AppText.LabelStrings.bjs(), inputBuffer);
        computeShader.SetBuffer(kernel, AppText.LabelStrings.bjt(), outputBuffer);

        // Each group covers 20*1024 elements, so 50000 elements gives 50000/20480 = 2.44, rounded
        // up to 3 groups.
        int threadGroups = Mathf.CeilToInt(myarray.Length / (float)(20*1024));

        computeShader.Dispatch(kernel, threadGroups, 1, 1);

        float[] result = new float[myarray.Length];
        // GetData waits for the GPU to finish, so the measured time includes the kernel run.
        outputBuffer.GetData(result);

        for (int i = 0; i < result.Length; i++)
        {

        }

        inputBuffer.Release();
        outputBuffer.Release();
        DateTime end= DateTime.UtcNow;
        TimerGPU.text=((int)((end-start).TotalMilliseconds)).ToString();
    }

    public void TestMultiCPU()
    {
        DateTime start = DateTime.UtcNow;

        int desiredValue = int.Parse(NumIter.text.Trim());

        // Create the array with the desired size
        float[] myarray = new float[desiredValue];

        // Set the number of threads to the number of processor cores
        var parallelOptions = new ParallelOptions();
        int numThreads = Environment.ProcessorCount;
        // Limits the worker count to the number of logical processors.
        parallelOptions.MaxDegreeOfParallelism = numThreads;

        // Index 0 is skipped, as in TestGPU, and each element runs 404,799,999 multiplications, so
        // the run time grows with the element count divided by the core count.
        Parallel.For(1, myarray.Length, parallelOptions, i =>
        {
            float dd = myarray[i];
            for (int j = 1; j < 404800000; j++)
            {
                dd *= 1.0001f;
            }
        });

        DateTime end = DateTime.UtcNow;
        TimerMultiCPU.text =((int)(end - start).TotalMilliseconds).ToString();
    }

}
