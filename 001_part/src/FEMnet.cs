using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The data set for the slab network (FEMnet), written beside its other training files in
/// persistentDataPath + bbd(): FemRebarViewer hands over the result cubes of one field (kind 0
/// displacement, 1 and 2 moments) with all result layers of the analysis.
/// </summary>
public class FEMnet
{
    /// <summary>
    /// Appends to bbd() + name + uu() + kind + uw() a first row with the field's range (rangeA,
    /// rangeB) and then one row per cube of root: its plan position x, z, its height and the value of
    /// each result layer for that element, separated by ux() in the invariant culture.
    /// </summary>
    public void SaveAllMeterialsForModelAI(GameObject root, List<List<float>> layers, string name, int kind, float rangeA, float rangeB)
    {
        string folder = Application.persistentDataPath + AppText.LabelStrings.bbd();
        Directory.CreateDirectory(folder);
        string separator = AppText.LabelStrings.ux();
        using (StreamWriter writer = new StreamWriter(folder + name + AppText.LabelStrings.uu() + kind.ToString() + AppText.LabelStrings.uw(), true))
        {
            writer.WriteLine(Format(rangeA) + separator + Format(rangeB));
            for (int i = 0; i < root.transform.childCount; i++)
            {
                Transform cube = root.transform.GetChild(i);
                List<string> row = new List<string> { Format(cube.position.x), Format(cube.position.z), Format(cube.localScale.y) };
                row.AddRange(layers.Where(layer => i < layer.Count).Select(layer => Format(layer[i])));
                writer.WriteLine(string.Join(separator, row));
            }
        }
    }

    static string Format(float value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }
}
