using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public partial class LineOfSightScanner : MonoBehaviour
{
    /// <summary>
    /// How many of the nearest training rows vote on a direction.
    /// </summary>
    const int NearestRows = 5;

    /// <summary>
    /// The row labels that SaveData writes for the moves calculateNN2 acts on, indexed by the
    /// direction code: 0 stop, 1 -x, 2 +x, 3 +z, 4 -z. MessageRoutine shows the same labels.
    /// </summary>
    static string[] DirectionLabels()
    {
        return new[] { AppText.LabelStrings.gn(), AppText.LabelStrings.ky(), AppText.LabelStrings.nw(), AppText.LabelStrings.egp(), AppText.LabelStrings.egr() };
    }

    /// <summary>
    /// Classifies the 48 sight lengths by the training rows that SaveData appends: 48 lengths, then
    /// the label, each followed by the separator. The rows nearest to the given lengths (Euclidean
    /// distance) vote; the result is [direction code, score], where the score is the share of the
    /// votes in percent that the winning code got. Rows labelled with a move that has no code (the
    /// diagonals) are not read. A length that is not a number (a line that was missing when the
    /// row was saved) counts as -10, as MeasureLength gives for a missing line. Without any row the
    /// answer is code 0 with score 0, so nothing moves.
    /// </summary>
    List<int> Classify(params double[] lengths)
    {
        string path = Application.persistentDataPath + AppText.LabelStrings.um() + AppText.LabelStrings.enb() + AppText.LabelStrings.enc();
        string[] labels = DirectionLabels();
        List<KeyValuePair<double, int>> rows = new List<KeyValuePair<double, int>>();
        if (File.Exists(path))
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] cells = line.Split(new[] { AppText.LabelStrings.nn() }, StringSplitOptions.None);
                int code = cells.Length > lengths.Length ? Array.IndexOf(labels, cells[lengths.Length]) : -1;
                if (code < 0)
                {
                    continue;
                }
                double distance = 0;
                for (int i = 0; i < lengths.Length; i++)
                {
                    double value;
                    if (!double.TryParse(cells[i], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        value = -10;
                    }
                    distance += (value - lengths[i]) * (value - lengths[i]);
                }
                rows.Add(new KeyValuePair<double, int>(distance, code));
            }
        }
        List<KeyValuePair<double, int>> nearest = rows.OrderBy(r => r.Key).Take(NearestRows).ToList();
        if (nearest.Count == 0)
        {
            return new List<int> { 0, 0 };
        }
        // On a tied vote the code whose nearest row is closest wins.
        IGrouping<int, KeyValuePair<double, int>> best = nearest.GroupBy(r => r.Value).OrderByDescending(g => g.Count()).ThenBy(g => g.Min(r => r.Key)).First();
        return new List<int> { best.Key, best.Count() * 100 / nearest.Count };
    }
}
