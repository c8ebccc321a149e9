using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public partial class CityWallBuilder : MonoBehaviour
{
    public TMP_Dropdown Rs;

    /// <summary>
    /// What the wall cage builders hand to CreateRebarBar: the builder, the wall, the primitive of
    /// the bars and the list that collects them for the merge.
    /// </summary>
    private struct WallBuildContext
    {
        public CityWallBuilder Owner;
        public GameObject wall;
        public PrimitiveType prim;
        public List<GameObject> tmp;
    }

    private sealed partial class DelegateCache
    {
        internal static readonly DelegateCache Instance = new DelegateCache();
        internal static Comparison<PilonRecord> CompareSegmentsA;
        internal static Comparison<PilonRecord> CompareSegmentsB;
    }

    /// <summary>
    /// The slab outline from its info record "name;level;thickness;x;z;x;z;...;" (millimetres), as
    /// points at y = 0 in metres.
    /// </summary>
    List<Vector3> ParseWallPilonPositions(GameObject slabInfo)
    {
        List<string> fields = slabInfo.name.Split(';').ToList();
        List<Vector3> outline = new List<Vector3>();
        for (int i = 0; i < (fields.Count - 4) / 2; i++)
        {
            outline.Add(new Vector3(float.Parse(fields[3 + 2 * i].Trim()) / 1000, 0, float.Parse(fields[4 + 2 * i].Trim()) / 1000));
        }
        return outline;
    }

    /// <summary>
    /// The group's walls (the PilonParents after its pylons, in the order of their zones) join
    /// ListAllWalls, and field 12 of each wall's record gets its load: the zone area times the slab
    /// load plus the wall's own weight, negative, as UpdatePierLabels writes it for pylons.
    /// </summary>
    void UpdateWallLabels(float thickness)
    {
        float areaLoad = (thickness * 2500 * 1.1f + float.Parse(Nvremen.text.Trim()) + float.Parse(Npost.text.Trim())) / 1000;
        for (int i = PilonObjects.Count; i < PilonParents.Count; i++)
        {
            GameObject wall = PilonParents[i];
            ListAllWalls.Add(wall);
            List<string> parts = wall.transform.GetChild(0).name.Split(';').ToList();
            float[] mm = parts.Skip(2).Take(6).Select(p => float.Parse(p.Trim()) / 1000).ToArray();
            double volume = Vector2.Distance(new Vector2(mm[2], mm[3]), new Vector2(mm[4], mm[5])) * mm[0] * mm[1];
            double load = -1 * Math.Round(areaLoad * allZoneAreas[i] + volume * 2.5 * 1.1f, 1);
            parts[12] = load.ToString();
            wall.transform.GetChild(0).name = string.Join(AppText.LabelStrings.ux(), parts);
        }
    }

    /// <summary>Removes what a calculation added to a section object: every child after the first.</summary>
    void clearSC(GameObject section)
    {
        for (int i = section.transform.childCount - 1; i >= 1; i--)
        {
            Destroy(section.transform.GetChild(i).gameObject);
        }
    }

    bool IsPlacedObject(GameObject sceneObject)
    {
        return sceneObject.name.Contains("Сечение (Комбинация") && sceneObject.name.EndsWith(")");
    }

    void FadeOutRiveter(GameObject riveter)
    {
        riveter.SetActive(false);
    }

    /// <summary>
    /// With the cut-length toggle on, a bar length becomes the shortest stock length (CutLengths,
    /// ascending) that holds it; a longer bar, or any bar with the toggle off, keeps its length.
    /// </summary>
    float SnapToCutLength(float length)
    {
        if (CutLengthToggle == null || !CutLengthToggle.isOn) return length;
        foreach (float cut in CutLengths)
        {
            if (cut >= length) return cut;
        }
        return length;
    }

    /// <summary>The bar diameter (mm) for an area in cm², the unit the wall loads give.</summary>
    int GetBarDiameterForArea(float areaCm2)
    {
        return GetRebarDiameter(areaCm2 / 10000f);
    }
}
