using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>The rebar specification of the model.</summary>
public class ReinforcementCalculator : MonoBehaviour
{
    public TextMeshProUGUI SpecText;

    /// <summary>
    /// Sums the bar length of each diameter over the merged bar objects, as their names give them:
    /// RebarMerger's "thepart_" + "&lt;d&gt;Rx&lt;length&gt;m_" per diameter and the wall cages'
    /// "&lt;d&gt;wt&lt;length&gt;cfh&lt;d&gt;wt&lt;length&gt;" (d in metres, lengths in metres), and
    /// writes one line a diameter, "&lt;d in mm&gt;: &lt;length&gt;", smallest first.
    /// </summary>
    public void CalculateModel()
    {
        SortedDictionary<float, float> lengths = new SortedDictionary<float, float>();
        foreach (GameObject bars in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            string[] pieces;
            string separator;
            if (bars.name.StartsWith("thepart_"))
            {
                pieces = bars.name.Substring(8).Split(new[] { "m_" }, StringSplitOptions.RemoveEmptyEntries);
                separator = "Rx";
            }
            else if (bars.name.Contains(AppText.LabelStrings.wt()) && bars.name.Contains(AppText.LabelStrings.cfh()))
            {
                pieces = bars.name.Split(new[] { AppText.LabelStrings.cfh() }, StringSplitOptions.None);
                separator = AppText.LabelStrings.wt();
            }
            else continue;
            foreach (string piece in pieces)
            {
                string[] pair = piece.Split(new[] { separator }, StringSplitOptions.None);
                float diameter, length, sum;
                if (pair.Length == 2 && float.TryParse(pair[0], out diameter) && float.TryParse(pair[1], out length))
                {
                    lengths[diameter] = (lengths.TryGetValue(diameter, out sum) ? sum : 0f) + length;
                }
            }
        }
        SpecText.text = string.Join("\n", lengths.Select(l => Mathf.RoundToInt(l.Key * 1000f) + ": " + Math.Round(l.Value, 2)));
    }
}
