using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Finds what each slab stands on. Slabs, pylons and walls keep their data in a record child whose
/// name is ';'-separated millimetres, as the drawing tools write them: a slab's info child
/// "name;level;thickness;x;z;...", a pylon's child 1 "name;x;z;y;width;length;height;...", a wall's
/// child 0 "name;level;thickness;height;xa;za;xb;zb;...".
/// </summary>
public class SlabSupportFinder : MonoBehaviour
{
    /// <summary>
    /// One group per slab: its info record first, then the records of the pylons and walls whose top
    /// is within tolerance (mm) of the slab's level and whose plan point (a pylon's base, a wall's
    /// middle) lies within tolerance of the slab collider's extent.
    /// </summary>
    public List<List<GameObject>> crbPost(float tolerance)
    {
        GameObject[] all = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        List<List<GameObject>> groups = new List<List<GameObject>>();
        foreach (GameObject info in all.Where(g => IsRecord(g, AppText.LabelStrings.th(), 3)))
        {
            MeshCollider slab = info.transform.parent.GetComponent<MeshCollider>();
            if (slab == null) continue;
            float level = Field(info, 1);
            Bounds area = slab.bounds;
            float margin = tolerance / 1000f;
            List<GameObject> group = new List<GameObject> { info };
            foreach (GameObject g in all)
            {
                bool pylon = IsRecord(g, AppText.LabelStrings.ui(), 14);
                if (!pylon && !IsRecord(g, AppText.LabelStrings.uk(), 13)) continue;
                float top = pylon ? Field(g, 3) + Field(g, 6) : Field(g, 1) + Field(g, 3);
                float x = pylon ? Field(g, 1) : (Field(g, 4) + Field(g, 6)) / 2f;
                float z = pylon ? Field(g, 2) : (Field(g, 5) + Field(g, 7)) / 2f;
                if (Mathf.Abs(top - level) <= tolerance && Mathf.Abs(x / 1000f - area.center.x) <= area.extents.x + margin
                    && Mathf.Abs(z / 1000f - area.center.z) <= area.extents.z + margin)
                {
                    group.Add(g);
                }
            }
            groups.Add(group);
        }
        return groups;
    }

    static bool IsRecord(GameObject g, string prefix, int fields)
    {
        return g.name.Length > 11 && g.name.Substring(0, 12) == prefix && g.transform.parent != null && g.name.Split(';').Length >= fields;
    }

    // Sizes are written in the current culture, so a decimal comma is read as a dot.
    static float Field(GameObject record, int index)
    {
        return float.Parse(record.name.Split(';')[index].Trim().Replace(',', '.'), CultureInfo.InvariantCulture);
    }
}
