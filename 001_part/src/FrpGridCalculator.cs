using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The background reinforcement of a slab: a mesh of cube bars in four layers (lower X, lower Z,
/// upper X, upper Z), laid across the slab's collider and cut to the part over the slab.
/// </summary>
public class FrpGridCalculator : MonoBehaviour
{
    /// <summary>
    /// Diameters, steps and cover are in metres. The X bars lie next to the faces, the Z bars one X
    /// diameter further in. Each bar is named by its diameter in millimetres, sits under the slab
    /// and has its own copy of the material in the given colour.
    /// </summary>
    public List<GameObject> CreateRebarGrid(float lowerXDiameter, float lowerXStep, float lowerZDiameter, float lowerZStep, float upperXDiameter, float upperXStep, float upperZDiameter, float upperZStep, GameObject slab, float cover, Color color, Material material)
    {
        List<GameObject> bars = new List<GameObject>();
        MeshCollider collider = slab.GetComponent<MeshCollider>();
        Bounds b = collider.bounds;
        AddLayer(bars, collider, true, lowerXDiameter, lowerXStep, b.min.y + cover + lowerXDiameter / 2f, cover, color, material);
        AddLayer(bars, collider, false, lowerZDiameter, lowerZStep, b.min.y + cover + lowerXDiameter + lowerZDiameter / 2f, cover, color, material);
        AddLayer(bars, collider, true, upperXDiameter, upperXStep, b.max.y - cover - upperXDiameter / 2f, cover, color, material);
        AddLayer(bars, collider, false, upperZDiameter, upperZStep, b.max.y - cover - upperXDiameter - upperZDiameter / 2f, cover, color, material);
        return bars;
    }

    void AddLayer(List<GameObject> bars, MeshCollider slab, bool alongX, float diameter, float step, float y, float cover, Color color, Material material)
    {
        if (step <= 0f) return;
        Bounds b = slab.bounds;
        float across = alongX ? b.size.z : b.size.x;
        for (float offset = cover; offset <= across - cover; offset += step)
        {
            Vector3 from = alongX ? new Vector3(b.min.x + cover, y, b.min.z + offset) : new Vector3(b.min.x + offset, y, b.min.z + cover);
            Vector3 to = alongX ? new Vector3(b.max.x - cover, y, from.z) : new Vector3(from.x, y, b.max.z - cover);
            if (!SpanOver(slab, ref from, ref to)) continue;
            float length = Vector3.Distance(from, to);
            GameObject bar = GameObject.CreatePrimitive(PrimitiveType.Cube);
            bar.name = Mathf.RoundToInt(diameter * 1000f).ToString();
            bar.transform.localScale = alongX ? new Vector3(length, diameter, diameter) : new Vector3(diameter, diameter, length);
            bar.transform.position = (from + to) / 2f;
            bar.transform.SetParent(slab.transform, true);
            bar.GetComponent<Renderer>().material = material;
            bar.GetComponent<Renderer>().material.color = color;
            bars.Add(bar);
        }
    }

    /// <summary>
    /// Cuts the horizontal segment from-to to the part over the slab: its first and last point, of
    /// points 5 cm apart, above or below which a vertical ray meets the slab. False when none does.
    /// </summary>
    public static bool SpanOver(MeshCollider slab, ref Vector3 from, ref Vector3 to)
    {
        Bounds b = slab.bounds;
        int count = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(from, to) / 0.05f));
        int first = -1, last = -1;
        for (int i = 0; i <= count; i++)
        {
            Vector3 p = Vector3.Lerp(from, to, (float)i / count);
            RaycastHit hit;
            if (slab.Raycast(new Ray(new Vector3(p.x, b.max.y + 1f, p.z), Vector3.down), out hit, b.size.y + 2f))
            {
                if (first < 0) first = i;
                last = i;
            }
        }
        if (first < 0) return false;
        Vector3 start = Vector3.Lerp(from, to, (float)first / count);
        to = Vector3.Lerp(from, to, (float)last / count);
        from = start;
        return true;
    }
}
