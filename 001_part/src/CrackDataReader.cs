using System.Collections.Generic;
using UnityEngine;

/// <summary>Trims the zone bars of a slab to the slab.</summary>
public class CrackDataReader : MonoBehaviour
{
    /// <summary>
    /// Each bar (a cube, long along its larger of X and Z) is cut to the part of it over the slab's
    /// collider; a bar wholly off the slab is destroyed. Gives the bars that are left.
    /// </summary>
    public List<GameObject> TrimObjects(List<GameObject> bars, GameObject slab)
    {
        MeshCollider collider = slab.GetComponent<MeshCollider>();
        List<GameObject> kept = new List<GameObject>();
        foreach (GameObject bar in bars)
        {
            Vector3 size = bar.transform.lossyScale;
            bool alongX = size.x >= size.z;
            Vector3 half = bar.transform.rotation * (alongX ? new Vector3(size.x, 0f, 0f) : new Vector3(0f, 0f, size.z)) / 2f;
            Vector3 from = bar.transform.position - half, to = bar.transform.position + half;
            if (!FrpGridCalculator.SpanOver(collider, ref from, ref to))
            {
                Destroy(bar);
                continue;
            }
            float ratio = Vector3.Distance(from, to) / (half.magnitude * 2f);
            Vector3 scale = bar.transform.localScale;
            if (alongX) scale.x *= ratio; else scale.z *= ratio;
            bar.transform.localScale = scale;
            bar.transform.position = (from + to) / 2f;
            kept.Add(bar);
        }
        return kept;
    }
}
