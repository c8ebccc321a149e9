using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The GPU memory graph that VramMonitor feeds: it keeps the latest load samples (0..1), oldest
/// first, for the graph panel.
/// </summary>
public class VramUsageGraph : MonoBehaviour
{
    public int maxSamples = 120;
    public List<float> samples = new List<float>();

    public void ResetGraph()
    {
        samples.Clear();
    }

    public void Push(float value)
    {
        samples.Add(Mathf.Clamp01(value));
        if (samples.Count > maxSamples)
            samples.RemoveAt(0);
    }
}
