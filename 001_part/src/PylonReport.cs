/*
 * Collects one design result per object for a single calculation run and turns them into one text
 * report that can be saved to disk. Begin resets the run, stores its parameters and builds sorted
 * lists of floor levels and column positions from the objects' world coordinates. Each later
 * AddResult copies the geometry, looks the object up in those lists to get floor and column
 * numbers, reads the check values and sets a status. BuildReport joins LabelStrings pieces into
 * header, summary, parameter, grouped and detail sections from the stored results. SaveReport
 * writes that text under the persistent data path and can open it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using TMPro;

using AppText;

/// <summary>
/// Holds the state of one run at a time: Begin clears every earlier result, so a report must be
/// built or saved before the next Begin.
/// </summary>
public class PylonReport
{
    public const float DefaultTolerance = 0.01f; // # Допуск совпадения координат

    /// <summary>
    /// Written only by SaveReport, through the set-only LastReportPath property.
    /// </summary>
    private string lastReportPath;

    /// <summary>
    /// Проставляет статус по коэффициенту использования и проценту армирования.
    /// Сам расчет не меняется - это только итоговая интерпретация результата.
    /// </summary>
    private void ApplyStatus(PylonDesignResult result)
    {
        // A null result is ignored, so AddResult never passes null here.
        if (result == null) return;

        // A failed result gets the failure status and returns early, so no threshold check runs
        // and its Comment is left as given.
        if (!result.IsSuccess)
        {
            result.StatusText = LabelStrings.gwq();
            return;
        }

        // Either check alone gives the warning status. The arm check is off when ArmThreshold is
        // 0.001 or less; with a threshold of 4, an ArmPercent of 3.6 or more warns. Both values
        // come from ApplyChecks, which AddResult runs first.
        bool highUtilization = result.Utilization >= 0.95f;
        bool highArm = ArmThreshold > 0.001f && result.ArmPercent >= ArmThreshold * 0.9f;

        if (highUtilization || highArm)
        {
            result.StatusText = LabelStrings.gwo();

            List<string> reasons = new List<string>();
            // Each reason shows the measured value rounded to 3 digits; the arm reason also shows
            // the threshold.
            if (highUtilization) reasons.Add(LabelStrings.gwr() + FormatNumber(result.Utilization, 3) + LabelStrings.gws());
            if (highArm) reasons.Add(LabelStrings.gwt() + FormatNumber(result.ArmPercent, 3) + LabelStrings.gwu() + FormatNumber(ArmThreshold, 3));

            string warning = reasons.Count > 0 ? LabelStrings.gww() + string.Join(LabelStrings.cbf(), reasons.ToArray()) + LabelStrings.oe() : LabelStrings.gwv();

            // A blank or whitespace-only comment is replaced by the warning. Otherwise the warning
            // is appended only when the comment does not already contain the LabelStrings.gwx()
            // text.
            if (string.IsNullOrWhiteSpace(result.Comment))
            {
                result.Comment = warning;
            }
            else if (!result.Comment.Contains(LabelStrings.gwx()))
            {
                result.Comment = result.Comment.Trim() + LabelStrings.cds() + warning;
            }
        }
        else
        {
            // CountOk matches this exact status string, so it must stay the same value that
            // CountOk compares against.
            result.StatusText = LabelStrings.gwp();
        }
    }

    /// <summary>
    /// Rounds both sides to whole numbers, so 399.6 by 600.4 gives "400" and "600" around the
    /// LabelStrings.cje() separator. WidthKey builds the same text.
    /// </summary>
    private static string FormatSize(PylonSnapshot snapshot)
    {
        if (snapshot == null) return LabelStrings.jt();
        return FormatNumber(snapshot.WidthMm, 0) + LabelStrings.cje() + FormatNumber(snapshot.LengthMm, 0);
    }

    /// <summary>
    /// Set only by Begin. Before the first Begin it is 0, which turns off the arm check in
    /// ApplyStatus.
    /// </summary>
    public float ArmThreshold { get; private set; }

    /// <summary>
    /// Собирает уникальные номера этажей и формирует общую строку.
    /// </summary>
    private static string JoinFloorNumbers(IEnumerable<int> floors)
    {
        // Floor numbers of 0 or less mean no level matched, so they are dropped. Duplicates are
        // removed and the rest sorted as numbers: floors 3, 1, 0, 3 give "1" and "3". The
        // invariant culture keeps digits unaffected by the user's locale.
        List<string> numbers = floors.Where(n => n > 0)
                        .Distinct()
                        .OrderBy(n => n)
                        .Select(n => n.ToString(CultureInfo.InvariantCulture))
                        .ToList();

        if (numbers.Count == 0) return LabelStrings.wt();

        return string.Join(LabelStrings.gzw(), numbers.ToArray());
    }

    private void AppendFloorGroups(StringBuilder sb)
    {
        sb.AppendLine(LabelStrings.hde());
        sb.AppendLine(LabelStrings.hdf());
        sb.AppendLine(LabelStrings.hdg());
        sb.AppendLine(LabelStrings.hdh());
        sb.AppendLine(LabelStrings.hdi());
        sb.AppendLine(LabelStrings.hdj());
        sb.AppendLine(LabelStrings.hdk());
        sb.AppendLine(LabelStrings.hdl());
        sb.AppendLine(LabelStrings.hdm());
        sb.AppendLine(LabelStrings.hdn());
        sb.AppendLine(LabelStrings.hdo());
        sb.AppendLine(LabelStrings.hdp());
        sb.AppendLine(LabelStrings.hdq());
        sb.AppendLine(LabelStrings.hdr());
        sb.AppendLine(LabelStrings.hds());
        sb.AppendLine(LabelStrings.hdt());

        // One group per FloorNumber, in ascending order. Results that matched no level form a
        // floor 0 group here, even though JoinFloorNumbers hides that floor elsewhere.
        IEnumerable<IGrouping<int, PylonDesignResult>> groups = results
            .GroupBy(r => r.FloorNumber)
            .OrderBy(g => g.Key);

        foreach (IGrouping<int, PylonDesignResult> group in groups)
        {
            // Items keep the order in which they were added.
            List<PylonDesignResult> items = group.ToList();

            sb.AppendLine(LabelStrings.hdu());
            sb.AppendLine(LabelStrings.hdv() + group.Key.ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + items.Count.ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountOk(items).ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountWarnings(items).ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountFailed(items).ToString() + LabelStrings.hdw());
            // The averages and maxima use only succeeded results with finite values, while the
            // counts above include every result in the group.
            sb.AppendLine(LabelStrings.hdv() + AverageOfSucceeded(items, r => r.Utilization, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + MaxOfSucceeded(items, r => r.Utilization, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + AverageOfSucceeded(items, r => r.ArmPercent, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + MaxOfSucceeded(items, r => r.ArmPercent, 3) + LabelStrings.hdw());
            // The distinct sizes found on the floor, capped at 12 names plus a remainder count by
            // JoinLimited.
            sb.AppendLine(LabelStrings.hdv() + Escape(JoinLimited(items.Select(r => GetWidthKey(r)), 12)) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdx());
        }

        sb.AppendLine(LabelStrings.hdy());
        sb.AppendLine(LabelStrings.hdz());
        sb.AppendLine(LabelStrings.hea());
    }
    /// <summary>
    /// Local time from DateTime.Now, set by Begin. It is also the source of CalculationId2.
    /// </summary>
    public System.DateTime CreatedAt { get; private set; }
    public string ConcreteClassName { get; private set; }

    /// <summary>
    /// Подготавливает отчет перед новым расчётом:
    /// очищает список результатов и фиксирует параметры текущей серии расчета.
    /// </summary>
    public void Begin(string methodName, IEnumerable<GameObject> objects, string elementName, string concreteClass, string rebarClass, float referenceValue, float armThreshold, int floorCount, int columnCount, bool isSymmetric, bool hasDeflectionCheck, string note = "", float tolerance = 0.01f)
    {
        // Resets the run. The tolerance must be set before the loop below, because AddLevel and
        // AddColumnPoint read it while removing near-duplicates.
        results.Clear();
        floorLevels.Clear();
        columnPoints.Clear();
        coordinateTolerance = tolerance;

        CreatedAt = DateTime.Now;
        // The run ID is the timestamp in the LabelStrings.hhb() format. SaveReport also uses it in
        // the file name, so two runs formatting to the same ID save to the same path.
        CalculationId2 = CreatedAt.ToString(LabelStrings.hhb(), CultureInfo.InvariantCulture);
        // Null strings become LabelStrings.jt(), so later Escape and report calls never see null
        // from these properties.
        MethodName2 = methodName ?? LabelStrings.jt();
        ElementName = elementName ?? LabelStrings.jt();
        ConcreteClassName = concreteClass ?? LabelStrings.jt();
        RebarClassName = rebarClass ?? LabelStrings.jt();
        ReferenceValue = referenceValue;
        ArmThreshold = armThreshold;
        FloorCount = floorCount;
        ColumnCount = columnCount;
        IsSymmetric = isSymmetric;
        HasDeflectionCheck = hasDeflectionCheck;
        Note = note ?? LabelStrings.jt();

        // With no objects both lookup lists stay empty, and every later AddResult gets floor and
        // column number 0.
        if (objects == null) return;

        foreach (GameObject item in objects)
        {
            if (item == null) continue;

            AddLevel(item.transform.position.y); // уровни для получения индекса этажа

            AddColumnPoint(new Vector2(item.transform.position.x, item.transform.position.z)); // координаты для получения индекса колонны
        }

        // Sorting happens after duplicates are removed, so floor number 1 is the lowest kept Y.
        // Which of two nearby Y values is kept depends on the order the objects arrive in.
        floorLevels.Sort();
        // Columns are ordered by X, then by Z. Points (0,5), (0,2) and (3,1) become columns
        // 1=(0,2), 2=(0,5), 3=(3,1).
        columnPoints.Sort((left, right) =>
        {
            int byX = left.x.CompareTo(right.x);
            if (byX != 0) return byX;
            return left.y.CompareTo(right.y);
        });
    }

    /// <summary>
    /// Looks only at succeeded results and skips NaN and infinities. If nothing is left, it returns
    /// LabelStrings.wt() instead of a number.
    /// </summary>
    private static string MaxOfSucceeded(IEnumerable<PylonDesignResult> items, Func<PylonDesignResult, float> selector, int digits)
    {
        List<float> values = items.Where(r => r.IsSuccess)
                       .Select(selector)
                       .Where(v => !float.IsNaN(v) && !float.IsInfinity(v))
                       .ToList();

        if (values.Count == 0) return LabelStrings.wt();

        return FormatNumber(values.Max(), digits);
    }

    /// <summary>
    /// Builds the PylonId shown in the detail table from the object's name.
    /// </summary>
    private static string ExtractPylonId(string objectName)
    {
        if (string.IsNullOrWhiteSpace(objectName)) return LabelStrings.jt();

        // The prefix match ignores case, and everything after the prefix is returned unchanged,
        // digits or not.
        if (objectName.StartsWith(LabelStrings.ui(), StringComparison.OrdinalIgnoreCase))
        {
            return objectName.Substring(LabelStrings.ui().Length);
        }

        // Without the prefix, every digit in the name is joined in order, so "A12-b3" gives "123".
        // A name with no digits gives an empty string.
        StringBuilder digits = new StringBuilder();
        for (int i = 0; i < objectName.Length; i++)
        {
            if (char.IsDigit(objectName[i])) digits.Append(objectName[i]);
        }

        return digits.ToString();
    }

    /// <summary>
    /// Only reads the stored results, so it can be called any number of times. SaveReport calls it
    /// once per save.
    /// </summary>
    public string BuildReport()
    {
        // The summary covers every result. The maximum and average here include failed results,
        // unlike the group tables, which use only succeeded ones. With no results all three values
        // are 0.
        int total = results.Count;
        int succeeded = results.Count(r => r.IsSuccess);
        int failed = results.Count(r => !r.IsSuccess);
        // Counts rows by their warning status text alone. ApplyStatus sets that text only on
        // succeeded results.
        int warnings = results.Count(r => r.StatusText == LabelStrings.gwo());
        float maxUtilization = results.Count > 0 ? results.Max(r => r.Utilization) : 0f;
        float maxArm = results.Count > 0 ? results.Max(r => r.ArmPercent) : 0f;
        float averageUtilization = results.Count > 0 ? results.Average(r => r.Utilization) : 0f;

        StringBuilder report = new StringBuilder();

        report.AppendLine(LabelStrings.hhg());
        report.AppendLine(LabelStrings.hhh());
        report.AppendLine(LabelStrings.hhi());
        report.AppendLine(LabelStrings.hhj());
        report.AppendLine(LabelStrings.hhk());
        report.AppendLine(LabelStrings.hhl());
        // The style lines go inside the head section, between the opening lines above and
        // AppendHeadEndLines.
        AppendStyleLines(report);
        AppendHeadEndLines(report);

        report.AppendLine(LabelStrings.hhm());
        report.AppendLine(LabelStrings.hhn());
        report.AppendLine(LabelStrings.hho());
        report.AppendLine(LabelStrings.hhp());
        report.AppendLine(LabelStrings.hhq());
        report.AppendLine(LabelStrings.hhr() + Escape(CalculationId2) + LabelStrings.hdz());
        report.AppendLine(LabelStrings.hhs() + Escape(MethodName2) + LabelStrings.hdz());
        report.AppendLine(LabelStrings.hht() + Escape(CreatedAt.ToString(LabelStrings.hhu())) + LabelStrings.hdz());
        // The note line is left out when the note is blank.
        if (!string.IsNullOrWhiteSpace(Note)) report.AppendLine(LabelStrings.hhv() + Escape(Note) + LabelStrings.hdz());
        report.AppendLine(LabelStrings.hdz());

        report.AppendLine(LabelStrings.hhw());
        report.AppendLine(LabelStrings.hhx());
        AppendSummaryRow(report, LabelStrings.hhy(), total.ToString(CultureInfo.InvariantCulture));
        AppendSummaryRow(report, LabelStrings.hhz(), succeeded.ToString(CultureInfo.InvariantCulture));
        AppendSummaryRow(report, LabelStrings.hia(), warnings.ToString(CultureInfo.InvariantCulture));
        AppendSummaryRow(report, LabelStrings.hib(), failed.ToString(CultureInfo.InvariantCulture));
        AppendSummaryRow(report, LabelStrings.hic(), FormatNumber(maxUtilization, 3));
        AppendSummaryRow(report, LabelStrings.hid(), FormatNumber(averageUtilization, 3));
        AppendSummaryRow(report, LabelStrings.hie(), FormatNumber(maxArm, 2));
        report.AppendLine(LabelStrings.hea());

        report.AppendLine(LabelStrings.hde());
        report.AppendLine(LabelStrings.hif());
        report.AppendLine(LabelStrings.hig());
        AppendParameterRow(report, LabelStrings.hih(), ConcreteClassName);
        AppendParameterRow(report, LabelStrings.hii(), RebarClassName);
        AppendParameterRow(report, LabelStrings.hij(), ElementName);
        AppendParameterRow(report, LabelStrings.hik(), FormatNumber(ReferenceValue, 3));
        AppendParameterRow(report, LabelStrings.hil(), FormatNumber(ArmThreshold, 3));
        AppendParameterRow(report, LabelStrings.him(), FloorCount.ToString(CultureInfo.InvariantCulture));
        AppendParameterRow(report, LabelStrings.hin(), ColumnCount.ToString(CultureInfo.InvariantCulture));
        AppendParameterRow(report, LabelStrings.hio(), IsSymmetric ? LabelStrings.fia() : LabelStrings.fhz());
        AppendParameterRow(report, LabelStrings.hip(), HasDeflectionCheck ? LabelStrings.hiq() : LabelStrings.ceg());
        report.AppendLine(LabelStrings.hir());
        report.AppendLine(LabelStrings.hea());

        // Writes the floor, size and rebar group sections in that order.
        AppendGroupTables(report);

        report.AppendLine(LabelStrings.his());
        report.AppendLine(LabelStrings.hit());
        report.AppendLine(LabelStrings.hiu());
        report.AppendLine(LabelStrings.hiv());
        report.AppendLine(LabelStrings.hiw());
        report.AppendLine(LabelStrings.hix());
        report.AppendLine(LabelStrings.hiy());
        report.AppendLine(LabelStrings.hiz());
        report.AppendLine(LabelStrings.hja());
        report.AppendLine(LabelStrings.hea());

        report.AppendLine(LabelStrings.hjb());
        report.AppendLine(LabelStrings.hjc());
        // One detail row per result, in the order the results were added.
        AppendDetailTable(report);
        report.AppendLine(LabelStrings.hea());
        report.AppendLine(LabelStrings.hjd());
        report.AppendLine(LabelStrings.hje());
        return report.ToString();
    }

    public string RebarClassName { get; private set; }
    public string MethodName2 { get; private set; }

    /// <summary>
    /// Both label and value pass through Escape, so text taken from object names cannot break the
    /// report structure.
    /// </summary>
    private static void AppendSummaryRow(StringBuilder sb, string label, string value)
    {
        sb.AppendLine(LabelStrings.hjf());
        sb.AppendLine(LabelStrings.hjg() + Escape(label) + LabelStrings.hdz());
        sb.AppendLine(LabelStrings.hjh() + Escape(value) + LabelStrings.hdz());
        sb.AppendLine(LabelStrings.hdz());
    }

    private void AppendDetailTable(StringBuilder sb)
    {
        sb.AppendLine(LabelStrings.hlu());
        sb.AppendLine(LabelStrings.hlv());
        sb.AppendLine(LabelStrings.hlw());
        sb.AppendLine(LabelStrings.hdu());
        sb.AppendLine(LabelStrings.hlx());
        sb.AppendLine(LabelStrings.hly());
        sb.AppendLine(LabelStrings.hlz());
        sb.AppendLine(LabelStrings.hdj());
        sb.AppendLine(LabelStrings.hma());
        sb.AppendLine(LabelStrings.hmb());
        sb.AppendLine(LabelStrings.hmc());
        sb.AppendLine(LabelStrings.hmd());
        sb.AppendLine(LabelStrings.hme());
        sb.AppendLine(LabelStrings.hmf());
        sb.AppendLine(LabelStrings.hmg());
        sb.AppendLine(LabelStrings.hmh());
        sb.AppendLine(LabelStrings.hmi());
        sb.AppendLine(LabelStrings.hmj());
        sb.AppendLine(LabelStrings.hmk());
        sb.AppendLine(LabelStrings.hml());
        sb.AppendLine(LabelStrings.hmm());
        sb.AppendLine(LabelStrings.hmn());
        sb.AppendLine(LabelStrings.hmo());
        sb.AppendLine(LabelStrings.hmp());
        sb.AppendLine(LabelStrings.hdx());
        sb.AppendLine(LabelStrings.hmq());
        sb.AppendLine(LabelStrings.hmr());
        // Rows follow list order. This matches RowNumber, because AddResult numbers each result by
        // its position in the list.
        for (int index = 0; index < results.Count; index++)
        {
            PylonDesignResult result = results[index];
            // The row style is chosen by status: failed first, then warning, otherwise the default
            // style from LabelStrings.hms().
            string rowClass = LabelStrings.hms();
            if (!result.IsSuccess) rowClass = LabelStrings.hmt();
            else if (result.StatusText == LabelStrings.gwo()) rowClass = LabelStrings.hmu();

            string comment = result.Comment;
            // The failure reason is appended after the comment with the LabelStrings.cds()
            // separator. Trim strips any whitespace left at either end, for example when the
            // comment itself was blank.
            if (!string.IsNullOrWhiteSpace(result.FailureReason))
            {
                comment = (comment + LabelStrings.cds() + result.FailureReason).Trim();
            }

            sb.AppendLine(LabelStrings.hmv() + rowClass + LabelStrings.hmw() + Escape(result.StatusText) + LabelStrings.hmx());
            sb.AppendLine(LabelStrings.hdv() + result.RowNumber.ToString() + LabelStrings.hdw());
            // The status cell also carries rowClass, so it matches the style of the row.
            sb.AppendLine(LabelStrings.hmy() + rowClass + LabelStrings.hmx() + Escape(result.StatusText) + LabelStrings.hmz());
            sb.AppendLine(LabelStrings.hdv() + Escape(result.PylonId) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + result.FloorNumber.ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + result.ColumnNumber.ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + Escape(result.ObjectName) + LabelStrings.hdw());
            // X, Y and Z are each rounded to 3 digits and joined with the LabelStrings.hna()
            // separator.
            sb.AppendLine(LabelStrings.hdv() + FormatNumber(result.X, 3) + LabelStrings.hna() + FormatNumber(result.Y, 3) + LabelStrings.hna() + FormatNumber(result.Z, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + Escape(result.ModeName) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + FormatSize(result.Initial) + LabelStrings.hdw());
            // The final size and, below, the total utilization use the hnb/hnc wrapping instead of
            // the plain hdv/hdw cells.
            sb.AppendLine(LabelStrings.hnb() + FormatSize(result.Result) + LabelStrings.hnc());
            sb.AppendLine(LabelStrings.hdv() + FormatRebar(result.Result) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + FormatForces(result.Result) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + FormatNumber(result.ArmPercent, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + FormatNumber(result.ForceNUtilization, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + FormatNumber(result.StrainCompressedRebar, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + FormatNumber(result.StrainCompressedConcrete, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + FormatNumber(result.PunchingConcrete, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + FormatNumber(result.StabilityUtilization, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hnb() + FormatNumber(result.Utilization, 3) + LabelStrings.hnc());
            sb.AppendLine(LabelStrings.hdv() + Escape(comment) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdx());
        }
        sb.AppendLine(LabelStrings.hnd());
        sb.AppendLine(LabelStrings.hir());
        sb.AppendLine(LabelStrings.hdz());
    }

    /// <summary>
    /// Добавляет уникальную отметку уровня, если в пределах допуска такой ещё нет.
    /// </summary>
    private void AddLevel(float level)
    {
        for (int i = 0; i < floorLevels.Count; i++)
        {
            if (Mathf.Abs(floorLevels[i] - level) <= coordinateTolerance) return;
        }

        floorLevels.Add(level);
    }

    /// <summary>
    /// Returns LabelStrings.jt() for a null array or an index out of range, so ReadSnapshot can ask
    /// for any position without checking the length.
    /// </summary>
    private static string GetPart(string[] parts, int index)
    {
        if (parts == null) return LabelStrings.jt();
        if (index < 0 || index >= parts.Length) return LabelStrings.jt();
        return parts[index];
    }

    /// <summary>
    /// Returns the 1-based position of the first stored column within the tolerance on both X and
    /// Z, or 0 when nothing matches. Y is ignored, so the same plan position has the same number on
    /// every floor.
    /// </summary>
    private int GetColumnNumber(GameObject item)
    {
        if (item == null) return 0;

        float x = item.transform.position.x;
        float z = item.transform.position.z;

        for (int i = 0; i < columnPoints.Count; i++)
        {
            Vector2 point = columnPoints[i];
            if (Mathf.Abs(point.x - x) <= coordinateTolerance && Mathf.Abs(point.y - z) <= coordinateTolerance)
            {
                return i + 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Used only as the sort key for the size groups. Splits on Latin and Cyrillic x in both cases,
    /// parses the first two parts and formats them with LabelStrings.hpf(). Parts after the second
    /// are ignored, and a part that does not parse becomes 0.
    /// </summary>
    private static string NormalizeSize(string size)
    {
        if (string.IsNullOrWhiteSpace(size)) return LabelStrings.hpe();
        string[] parts = size.Split('x', 'х', 'X', 'Х');
        // With no separator the text is returned unchanged.
        if (parts.Length < 2) return size;
        float width = ParseFloat(parts[0]);
        float length = ParseFloat(parts[1]);
        return width.ToString(LabelStrings.hpf(), CultureInfo.InvariantCulture) + LabelStrings.bce() + length.ToString(LabelStrings.hpf(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Считает именно объекты, у которых результат равен "Ок".
    /// </summary>
    private static int CountOk(IEnumerable<PylonDesignResult> items)
    {
        return items.Count(r => r.IsSuccess && r.StatusText == LabelStrings.gwp());
    }
    /// <summary>
    /// Stored as passed to Begin; it is not derived from the number of entries in columnPoints.
    /// </summary>
    public int ColumnCount { get; private set; }
    private string LastReportPath { set => lastReportPath = value; }

    /// <summary>
    /// Falls back to LabelStrings.hpj() when the result is null or its WidthKey is blank, so every
    /// result belongs to some size group.
    /// </summary>
    private static string GetWidthKey(PylonDesignResult result)
    {
        if (result == null) return LabelStrings.hpj();
        if (!string.IsNullOrWhiteSpace(result.WidthKey)) return result.WidthKey;
        return LabelStrings.hpj();
    }
    public string CalculationId2 { get; private set; }

    private static void AppendHeadEndLines(StringBuilder sb)
    {
        sb.AppendLine(LabelStrings.hpv());
        sb.AppendLine(LabelStrings.hpw());
        sb.AppendLine(LabelStrings.hpx());
        sb.AppendLine(LabelStrings.hpy());
    }

    /// <summary>
    /// Drops blank entries, removes duplicates and sorts. Above the limit only the first ones are
    /// kept and a remainder entry is added: 15 sizes with limit 12 give 12 names plus
    /// LabelStrings.hqb() followed by "3". A limit of 0 or less means no cap.
    /// </summary>
    private static string JoinLimited(IEnumerable<string> values, int limit)
    {
        List<string> items = values.Where(v => !string.IsNullOrWhiteSpace(v)).Distinct().OrderBy(v => v).ToList();
        if (items.Count == 0) return LabelStrings.wt();
        if (limit > 0 && items.Count > limit)
        {
            int rest = items.Count - limit;
            items = items.Take(limit).ToList();
            items.Add(LabelStrings.hqb() + rest.ToString());
        }
        return string.Join(LabelStrings.gzw(), items.ToArray());
    }
    public string Note { get; private set; }
    /// <summary>
    /// A missing field reads as 0, the same result as text that does not parse.
    /// </summary>
    private static float ReadField(TMP_InputField field)
    {
        if (field == null) return 0f;
        return ParseFloat(field.text);
    }
    public bool IsSymmetric { get; private set; }
    private readonly List<PylonDesignResult> results = new List<PylonDesignResult>(); // # Сохраненные результаты текущего запуска
    private readonly List<float> floorLevels = new List<float>(); // # Высоты этажей для определения floorNumber
    private readonly List<Vector2> columnPoints = new List<Vector2>(); // # координаты колонн для определения columnNumber
    /// <summary>
    /// Set by each Begin. The same value is used to remove duplicates in AddLevel and
    /// AddColumnPoint and for the lookups in GetFloorNumber and GetColumnNumber, so the lookups
    /// match the lists they search.
    /// </summary>
    private float coordinateTolerance = DefaultTolerance;

    /// <summary>
    /// Same layout as the floor table, but grouped by section size, with the floors listed for each
    /// group instead of the size column.
    /// </summary>
    private void AppendSizeGroups(StringBuilder sb)
    {
        sb.AppendLine(LabelStrings.hde());
        sb.AppendLine(LabelStrings.hqw());
        sb.AppendLine(LabelStrings.hdg());
        sb.AppendLine(LabelStrings.hdh());
        sb.AppendLine(LabelStrings.hdi());
        sb.AppendLine(LabelStrings.hqx());
        sb.AppendLine(LabelStrings.hdk());
        sb.AppendLine(LabelStrings.hqy());
        sb.AppendLine(LabelStrings.hdl());
        sb.AppendLine(LabelStrings.hdm());
        sb.AppendLine(LabelStrings.hdn());
        sb.AppendLine(LabelStrings.hdo());
        sb.AppendLine(LabelStrings.hdp());
        sb.AppendLine(LabelStrings.hdq());
        sb.AppendLine(LabelStrings.hdr());
        sb.AppendLine(LabelStrings.hdt());

        // Groups are formed on the exact WidthKey text but ordered by the NormalizeSize form of
        // that key.
        IEnumerable<IGrouping<string, PylonDesignResult>> groups = results
            .GroupBy(r => GetWidthKey(r))
            .OrderBy(g => NormalizeSize(g.Key));

        foreach (IGrouping<string, PylonDesignResult> group in groups)
        {
            List<PylonDesignResult> items = group.ToList();

            sb.AppendLine(LabelStrings.hdu());
            sb.AppendLine(LabelStrings.hnb() + Escape(group.Key) + LabelStrings.hnc());
            sb.AppendLine(LabelStrings.hdv() + items.Count.ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + Escape(JoinFloorNumbers(items.Select(r => r.FloorNumber))) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountOk(items).ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountWarnings(items).ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountFailed(items).ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + AverageOfSucceeded(items, r => r.Utilization, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + MaxOfSucceeded(items, r => r.Utilization, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + AverageOfSucceeded(items, r => r.ArmPercent, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + MaxOfSucceeded(items, r => r.ArmPercent, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdx());
        }

        sb.AppendLine(LabelStrings.hdy());
        sb.AppendLine(LabelStrings.hdz());
        sb.AppendLine(LabelStrings.hea());
    }

    /// <summary>
    /// Falls back to LabelStrings.hpj() the same way GetWidthKey does, so every result belongs to
    /// some rebar group.
    /// </summary>
    private static string GetRebarKey(PylonDesignResult result)
    {
        if (result == null) return LabelStrings.hpj();
        if (!string.IsNullOrWhiteSpace(result.RebarKey)) return result.RebarKey;
        return LabelStrings.hpj();
    }

    /// <summary>
    /// Counts every failed result, whatever its status text.
    /// </summary>
    private static int CountFailed(IEnumerable<PylonDesignResult> items)
    {
        return items.Count(r => !r.IsSuccess);
    }

    private void AppendRebarGroups(StringBuilder sb)
    {
        sb.AppendLine(LabelStrings.hde());
        sb.AppendLine(LabelStrings.htp());
        sb.AppendLine(LabelStrings.hdg());
        sb.AppendLine(LabelStrings.hdh());
        sb.AppendLine(LabelStrings.hdi());
        sb.AppendLine(LabelStrings.hmg());
        sb.AppendLine(LabelStrings.hdk());
        sb.AppendLine(LabelStrings.hds());
        sb.AppendLine(LabelStrings.hqy());
        sb.AppendLine(LabelStrings.hdl());
        sb.AppendLine(LabelStrings.hdm());
        sb.AppendLine(LabelStrings.hdn());
        sb.AppendLine(LabelStrings.hdo());
        sb.AppendLine(LabelStrings.hdp());
        sb.AppendLine(LabelStrings.hdq());
        sb.AppendLine(LabelStrings.hdr());
        sb.AppendLine(LabelStrings.hdt());

        // Groups are ordered by the key string, not by bar count or diameter as numbers.
        IEnumerable<IGrouping<string, PylonDesignResult>> groups = results
            .GroupBy(r => GetRebarKey(r))
            .OrderBy(g => g.Key);

        foreach (IGrouping<string, PylonDesignResult> group in groups)
        {
            List<PylonDesignResult> items = group.ToList();

            sb.AppendLine(LabelStrings.hdu());
            sb.AppendLine(LabelStrings.hnb() + Escape(group.Key) + LabelStrings.hnc());
            sb.AppendLine(LabelStrings.hdv() + items.Count.ToString() + LabelStrings.hdw());
            // Each rebar group lists the distinct sizes it appears in, capped at 12 like the floor
            // table.
            sb.AppendLine(LabelStrings.hdv() + Escape(JoinLimited(items.Select(r => GetWidthKey(r)), 12)) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + Escape(JoinFloorNumbers(items.Select(r => r.FloorNumber))) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountOk(items).ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountWarnings(items).ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + CountFailed(items).ToString() + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + AverageOfSucceeded(items, r => r.Utilization, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + MaxOfSucceeded(items, r => r.Utilization, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + AverageOfSucceeded(items, r => r.ArmPercent, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdv() + MaxOfSucceeded(items, r => r.ArmPercent, 3) + LabelStrings.hdw());
            sb.AppendLine(LabelStrings.hdx());
        }
        sb.AppendLine(LabelStrings.hdy());
        sb.AppendLine(LabelStrings.hdz());
        sb.AppendLine(LabelStrings.hea());
    }
    /// <summary>
    /// Rounds each of the three values to 3 digits, with LabelStrings labels between them. A null
    /// snapshot gives LabelStrings.jt().
    /// </summary>
    private static string FormatForces(PylonSnapshot snapshot)
    {
        if (snapshot == null) return LabelStrings.jt();
        return LabelStrings.htq() + FormatNumber(snapshot.N, 3) + LabelStrings.htr() + FormatNumber(snapshot.M, 3) + LabelStrings.hts() + FormatNumber(snapshot.Q, 3);
    }

    public float ReferenceValue { get; private set; }
    /// <summary>
    /// A null or empty text becomes LabelStrings.jt().
    /// </summary>
    private static string Escape(string text)
    {
        if (string.IsNullOrEmpty(text)) return LabelStrings.jt();
        // The replacements run one after another, so each later Replace also sees any text that an
        // earlier one produced. Changing their order can change the output.
        return text
            .Replace(LabelStrings.iek(), LabelStrings.iel())
            .Replace(LabelStrings.iem(), LabelStrings.ien())
            .Replace(LabelStrings.ieo(), LabelStrings.iep())
            .Replace(LabelStrings.dsi(), LabelStrings.ieq())
            .Replace(LabelStrings.doy(), LabelStrings.ier());
    }
    public string ElementName { get; private set; }

    /// <summary>
    /// Добавляет одну строку результата. Если снимки initial и result не переданы,
    /// они берутся из параметров объекта.
    /// </summary>
    public void AddResult(GameObject item, PylonSnapshot initial, PylonSnapshot resultSnapshot, bool isSuccess, string modeName, string comment, IReadOnlyList<float> values = null, string failureReason = "")
    {
        // Copies are stored so later changes to the caller's snapshots do not change the report.
        // Without a given initial snapshot, the values are parsed from the object itself.
        PylonSnapshot initialCopy = initial != null ? initial.Clone() : ReadSnapshot(item);
        // Without a result snapshot the final state copies the initial one, so the size and rebar
        // groups show the unchanged geometry.
        PylonSnapshot resultCopy = resultSnapshot != null ? resultSnapshot.Clone() : initialCopy.Clone();

        PylonDesignResult result = new PylonDesignResult();
        // 1-based, and equal to the result's position in the list.
        result.RowNumber = results.Count + 1;
        result.CalculationId = CalculationId2;
        result.MethodName = MethodName2;
        result.ModeName = modeName ?? LabelStrings.jt();
        result.ObjectName = (item != null) ? item.name : LabelStrings.jt();
        result.PylonId = ExtractPylonId(result.ObjectName);
        // Both numbers are 0 when the item is null or its position matches nothing recorded by
        // Begin.
        result.FloorNumber = GetFloorNumber(item);
        result.ColumnNumber = GetColumnNumber(item);
        result.IsSuccess = isSuccess;
        result.Comment = comment ?? LabelStrings.jt();
        result.FailureReason = failureReason ?? LabelStrings.jt();
        result.Initial = initialCopy;
        result.Result = resultCopy;
        result.ConcreteClass = ConcreteClassName;
        result.RebarClass = RebarClassName;
        // For a null item X, Y and Z keep their default of 0.
        if (item != null)
        {
            result.X = item.transform.position.x;
            result.Y = item.transform.position.y;
            result.Z = item.transform.position.z;
        }
        // ApplyChecks must run first, because ApplyStatus decides the status from the Utilization
        // and ArmPercent it fills in.
        ApplyChecks(result, values);
        ApplyStatus(result);
        results.Add(result);
    }

    /// <summary>
    /// Starts at 0 and skips NaN and infinities, so an empty, null or all-invalid input gives 0.
    /// Signs are ignored: -1.2 beats 0.9.
    /// </summary>
    private static float MaxAbs(params float[] values)
    {
        float max = 0f;
        if (values == null) return max;
        for (int i = 0; i < values.Length; i++)
        {
            float value = values[i];
            if (float.IsNaN(value) || float.IsInfinity(value)) continue;
            value = Mathf.Abs(value);
            if (value > max) max = value;
        }
        return max;
    }
    public int FloorCount { get; private set; }
    /// <summary>
    /// Math.Round on a double uses round-half-to-even by default, so 2.5 with 0 digits gives "2".
    /// The invariant culture always writes '.' as the decimal point.
    /// </summary>
    private static string FormatNumber(float value, int digits)
    {
        return Math.Round(value, digits).ToString(CultureInfo.InvariantCulture);
    }

    private void ApplyChecks(PylonDesignResult result, IReadOnlyList<float> values)
    {
        // With fewer than 11 values nothing is set, so Utilization and ArmPercent stay 0 and
        // ApplyStatus gives a succeeded result the OK status.
        if (result == null || values == null || values.Count < 11) return;

        // Only indices 0 to 4, 9 and 10 are read; indices 5 to 8 are not stored.
        result.ArmPercent = values[0];
        result.ForceNUtilization = values[1];
        result.StrainCompressedRebar = values[2];
        result.StrainCompressedConcrete = values[3];
        result.MomentDiagnostic = values[4];
        result.PunchingConcrete = values[9];
        result.StabilityUtilization = values[10];

        result.UltimateN = result.ForceNUtilization;
        result.NWithDeflection = result.StabilityUtilization;
        // Utilization is the largest absolute value of the five checks, ignoring invalid numbers.
        // For 0.8, -1.1, 0.5, NaN and 0.9 it is 1.1. MomentDiagnostic and ArmPercent are not part
        // of it.
        result.Utilization = MaxAbs(result.ForceNUtilization, result.StrainCompressedRebar, result.StrainCompressedConcrete, result.PunchingConcrete, result.StabilityUtilization);
    }

    public bool HasDeflectionCheck { get; private set; }
    /// <summary>
    /// Builds a snapshot from the input fields. Null fields and text that does not parse give 0.
    /// </summary>
    public PylonSnapshot CreateSnapshotFromInputs(TMP_InputField width, TMP_InputField length, TMP_InputField height, TMP_InputField cover, TMP_InputField angle, TMP_InputField numRebar, TMP_InputField diamRebar, TMP_InputField diamTrans, TMP_InputField stepTrans, TMP_InputField forceN, TMP_InputField momentM, TMP_InputField forceQ, TMP_InputField eccentricity)
    {
        PylonSnapshot snapshot = new PylonSnapshot();

        snapshot.WidthMm = ReadField(width);
        snapshot.LengthMm = ReadField(length);
        snapshot.HeightMm = ReadField(height);
        snapshot.CoverMm = ReadField(cover);
        snapshot.AngleDeg = ReadField(angle);
        // The bar count is parsed as a float and rounded, so "7.6" gives 8.
        snapshot.NumRebar = Mathf.RoundToInt(ReadField(numRebar));
        snapshot.DiamRebarMm = ReadField(diamRebar);
        snapshot.DiamTransMm = ReadField(diamTrans);
        snapshot.StepTransMm = ReadField(stepTrans);
        snapshot.N = ReadField(forceN);
        snapshot.M = ReadField(momentM);
        snapshot.Q = ReadField(forceQ);
        snapshot.EccentricityMm = ReadField(eccentricity);

        return snapshot;
    }

    /// <summary>
    /// Добавляет уникальную точку колонны в плоскости XZ.
    /// </summary>
    private void AddColumnPoint(Vector2 point)
    {
        for (int i = 0; i < columnPoints.Count; i++)
        {
            Vector2 existing = columnPoints[i];
            if (Mathf.Abs(existing.x - point.x) <= coordinateTolerance && Mathf.Abs(existing.y - point.y) <= coordinateTolerance) return;
        }

        columnPoints.Add(point);
    }

    /// <summary>
    /// Читает геометрию из параметров колонны отдельно от PylonDesignResult.
    /// Отсутствующие значения остаются нулями, ошибки разбора чисел не валят отчет.
    /// </summary>
    public PylonSnapshot ReadSnapshot(GameObject item)
    {
        PylonSnapshot snapshot = new PylonSnapshot();
        if (item == null) return snapshot;

        try
        {
            // The values come from the name of the object's second child, split on ';', at
            // positions 4 to 13. M, Q and EccentricityMm are not read and stay 0. Any exception,
            // such as the object having fewer than two children, is swallowed. Fields assigned
            // before the failure keep their values.
            string[] parts = item.transform.GetChild(1).name.Split(';');
            snapshot.WidthMm = ParseFloat(GetPart(parts, 4));
            snapshot.LengthMm = ParseFloat(GetPart(parts, 5));
            snapshot.HeightMm = ParseFloat(GetPart(parts, 6));
            snapshot.CoverMm = ParseFloat(GetPart(parts, 7));
            snapshot.AngleDeg = ParseFloat(GetPart(parts, 8));
            snapshot.NumRebar = Mathf.RoundToInt(ParseFloat(GetPart(parts, 9)));
            snapshot.DiamRebarMm = ParseFloat(GetPart(parts, 10));
            snapshot.DiamTransMm = ParseFloat(GetPart(parts, 11));
            snapshot.StepTransMm = ParseFloat(GetPart(parts, 12));
            snapshot.N = ParseFloat(GetPart(parts, 13));
        }
        catch
        {
        }

        return snapshot;
    }

    private static void AppendStyleLines(StringBuilder sb)
    {
        sb.AppendLine(LabelStrings.iju());
        sb.AppendLine(LabelStrings.ijv());
        sb.AppendLine(LabelStrings.ijw());
        sb.AppendLine(LabelStrings.ijx());
    }


    /// <summary>
    /// Blank text or text that does not parse gives 0 instead of an error.
    /// </summary>
    private static float ParseFloat(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return 0f;

        float value;
        // A comma is read as a decimal point, and only a sign and a decimal point are allowed.
        // "1,5" gives 1.5 and " -2.25 " gives -2.25, but "1e3" or "1 200" give 0.
        if (float.TryParse(text.Trim().Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }

        return 0f;
    }
    /// <summary>
    /// The folder is built fresh on each call from the persistent data path and a fixed
    /// LabelStrings folder name.
    /// </summary>
    public string GetReportDirectory()
    {
        return Path.Combine(Application.persistentDataPath, LabelStrings.bbe());
    }

    /// <summary>
    /// Returns the full path written. The directory is created when missing; CreateDirectory does
    /// nothing if it already exists.
    /// </summary>
    public string SaveReport(bool open = true)
    {
        string directory = GetReportDirectory();
        Directory.CreateDirectory(directory);

        string fileName = LabelStrings.ijy() + CalculationId2 + LabelStrings.ijz();
        string path = Path.Combine(directory, fileName);

        // The report is built again at each save, and WriteAllText replaces an existing file with
        // the same ID.
        File.WriteAllText(path, BuildReport(), Encoding.UTF8);
        LastReportPath = path;

        if (open)
        {
            // Before opening, the path is prefixed with LabelStrings.hgt() and the separator from
            // LabelStrings.hgu() is replaced.
            Application.OpenURL(LabelStrings.hgt() + path.Replace(LabelStrings.hgu(), LabelStrings.cfh()));
        }

        return path;
    }

    /// <summary>
    /// Requires both success and the warning status, matching the rowClass choice in the detail
    /// table.
    /// </summary>
    private static int CountWarnings(IEnumerable<PylonDesignResult> items)
    {
        return items.Count(r => r.IsSuccess && r.StatusText == LabelStrings.gwo());
    }

    /// <summary>
    /// Joins the bar count as written, with the three diameter and spacing values rounded to whole
    /// numbers and LabelStrings labels between them.
    /// </summary>
    private static string FormatRebar(PylonSnapshot snapshot)
    {
        if (snapshot == null) return LabelStrings.jt();
        return snapshot.NumRebar + LabelStrings.gwn() + FormatNumber(snapshot.DiamRebarMm, 0) + LabelStrings.ikd() + FormatNumber(snapshot.DiamTransMm, 0) + LabelStrings.ike() + FormatNumber(snapshot.StepTransMm, 0) + LabelStrings.ikf();
    }
    /// <summary>
    /// Returns the live list as read-only, so it reflects later AddResult calls and is emptied by
    /// Begin.
    /// </summary>
    public IReadOnlyList<PylonDesignResult> Results { get { return results; } }

    /// <summary>
    /// Label and value are both escaped and written on one line.
    /// </summary>
    private static void AppendParameterRow(StringBuilder sb, string label, string value)
    {
        sb.AppendLine(LabelStrings.ikm() + Escape(label) + LabelStrings.ikn() + Escape(value) + LabelStrings.iko());
    }

    /// <summary>
    /// Считает floorNumber.
    /// Номер этажа = позиция уникального Y в общем списке уровней от нижнего к верхнему.
    /// </summary>
    private int GetFloorNumber(GameObject item)
    {
        if (item == null) return 0;

        float y = item.transform.position.y;

        for (int i = 0; i < floorLevels.Count; i++)
        {
            if (Mathf.Abs(floorLevels[i] - y) <= coordinateTolerance)
            {
                return i + 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Same filter as MaxOfSucceeded: values 0.5, NaN and 0.7 from succeeded results average to
    /// 0.6.
    /// </summary>
    private static string AverageOfSucceeded(IEnumerable<PylonDesignResult> items, Func<PylonDesignResult, float> selector, int digits)
    {
        List<float> values = items.Where(r => r.IsSuccess)
                       .Select(selector)
                       .Where(v => !float.IsNaN(v) && !float.IsInfinity(v))
                       .ToList();

        if (values.Count == 0) return LabelStrings.wt();

        return FormatNumber(values.Average(), digits);
    }

    private void AppendGroupTables(StringBuilder sb)
    {
        AppendFloorGroups(sb);
        AppendSizeGroups(sb);
        AppendRebarGroups(sb);
    }

    /// <summary>
    /// Geometry, reinforcement and load values of one object at one moment, read from the object,
    /// from input fields or given by the caller.
    /// </summary>
    [Serializable]
    public class PylonSnapshot
    {
        public float WidthMm;
        public float LengthMm;
        public float HeightMm;
        public float CoverMm;
        public float AngleDeg;
        public int NumRebar;
        public float DiamRebarMm;
        public float DiamTransMm;
        public float StepTransMm;
        public float N;
        public float M;
        public float Q;
        public float EccentricityMm;

        /// <summary>
        /// Копия нужна, чтобы отчет не зависел от дальнейшего изменения prefab-параметров.
        /// </summary>
        public PylonSnapshot Clone()
        {
            // Every field is a value type, so the memberwise copy shares nothing with the source.
            return (PylonSnapshot)MemberwiseClone();
        }
    }

    /// <summary>
    /// One report row. Most fields are filled once in AddResult, ApplyChecks and ApplyStatus.
    /// </summary>
    [Serializable]
    public class PylonDesignResult
    {
        /// <summary>
        /// 1-based position in the run, set when the result is added.
        /// </summary>
        public int RowNumber;
        public string CalculationId;
        public string MethodName;
        public string ModeName;
        public string ObjectName;
        public string PylonId;
        /// <summary>
        /// Floor and column numbers are 1-based; 0 means the position matched nothing recorded by
        /// Begin.
        /// </summary>
        public int FloorNumber;
        public int ColumnNumber;
        public float X;
        public float Y;
        public float Z;
        public bool IsSuccess;
        /// <summary>
        /// Compared by exact text in CountOk, CountWarnings, BuildReport and the detail table.
        /// </summary>
        public string StatusText;
        public string Comment;
        public string FailureReason;
        public PylonSnapshot Initial;
        public PylonSnapshot Result;
        public float ArmPercent;
        public float ForceNUtilization;
        public float MomentDiagnostic;
        public float StrainCompressedRebar;
        public float StrainCompressedConcrete;
        public float PunchingConcrete;
        public float StabilityUtilization;
        /// <summary>
        /// Set equal to ForceNUtilization and StabilityUtilization in ApplyChecks; neither is read
        /// in this class.
        /// </summary>
        public float UltimateN;
        public float NWithDeflection;
        /// <summary>
        /// Largest absolute value among the five checks, worked out in ApplyChecks.
        /// </summary>
        public float Utilization;
        public string ConcreteClass;
        public string RebarClass;
        /// <summary>
        /// Worked out again on each read from the final snapshot, rounded to whole numbers, so it
        /// follows any later change to Result.
        /// </summary>
        public string WidthKey
        {
            get
            {
                if (Result == null) return LabelStrings.jt();
                return FormatNumber(Result.WidthMm, 0) + LabelStrings.cje() + FormatNumber(Result.LengthMm, 0);
            }
        }
        /// <summary>
        /// The bar count followed by the rounded bar diameter. It ignores the second diameter and
        /// the spacing, so results differing only in those share a rebar group.
        /// </summary>
        public string RebarKey
        {
            get
            {
                if (Result == null) return LabelStrings.jt();
                return Result.NumRebar + LabelStrings.gwn() + FormatNumber(Result.DiamRebarMm, 0);
            }
        }
    }
}
