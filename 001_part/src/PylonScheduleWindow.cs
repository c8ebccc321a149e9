/*
 * Shows a table of pylon design results from a PylonReport, lets the user filter and sort it, and
 * highlights the matching scene object when a row is clicked. Opening the report stores it in
 * Related, fills the floor and section dropdowns from its results, then calls RefreshView.
 * RefreshView rebuilds every row from scratch through ApplyFilters, ApplySort and CreateRow. A row
 * click runs FocusRow, which locates the scene object and records its renderers' materials in
 * SelectedRenderers before swapping them. Close, ClearSelection and OnDisable put those saved
 * materials back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class PylonScheduleWindow : MonoBehaviour
{
    /// <summary>
    /// Shown and hidden as a whole; Update reacts to Escape only while this object is active.
    /// </summary>
    public GameObject WindowRoot;
    /// <summary>
    /// Parent for the spawned rows; ClearRows destroys every child here except RowPrefab itself.
    /// </summary>
    public Transform RowsRoot;
    /// <summary>
    /// Template row; it may sit under RowsRoot, which is why ClearRows skips it and CreateRow
    /// activates each copy. Its copies are searched for TMP_Text children named PylonIdText, NText,
    /// UsageText and StatusText.
    /// </summary>
    public GameObject RowPrefab;

    public TMP_InputField SearchInput;
    public TMP_Dropdown StatusFilterDropdown;
    public TMP_Dropdown FloorFilterDropdown;
    public TMP_Dropdown SectionFilterDropdown;
    public TMP_Dropdown SortDropdown;
    public TMP_Text SummaryText;
    public TMP_Text SelectedInfoText;

    /// <summary>
    /// When false, or when SelectionManager is unassigned, selection only swaps materials and the
    /// manager is never called.
    /// </summary>
    public bool UseSelectionManager = true;
    [Tooltip("Очищать выделение пилонов при закрытии интерактивной ведомости.")]
    public bool ClearSelectionOnClose = true;
    /// <summary>
    /// Optional highlight material; if it is left empty, GetSelectedMaterial builds one at runtime.
    /// </summary>
    public Material SelectedPylonMaterial;
    [Tooltip("Допуск поиска пилона по координатам, м. Нужен потому что после успешного подбора объект CombinePylon может быть пересоздан с новым ID.")]
    public float CoordinateSearchTolerance = 0.15f;

    public SelectionManager2 SelectionManager;

    /// <summary>
    /// Caps how many rows are instantiated per refresh; values below 1 are treated as 1.
    /// </summary>
    public int MaxVisibleRows = 2000;
    public bool CloseOnEscape = true;

    /// <summary>
    /// Report currently shown; null means RefreshView only prints the empty-data summary.
    /// </summary>
    private PylonReport Related;
    /// <summary>
    /// Rows created by CreateRow, tracked so ClearRows can destroy them on the next refresh.
    /// </summary>
    private readonly List<GameObject> SpawnedRows = new List<GameObject>();
    /// <summary>
    /// Renderers currently highlighted, each with its pre-highlight materials, so the highlight can
    /// be undone.
    /// </summary>
    private readonly List<RendererState> SelectedRenderers = new List<RendererState>();
    /// <summary>
    /// Floor filter as text in the same invariant format as FloorNumber.ToString; an empty or
    /// whitespace value disables the filter.
    /// </summary>
    private string propFloor = "";
    /// <summary>
    /// Section filter compared exactly with WidthKey; an empty or whitespace value disables the
    /// filter.
    /// </summary>
    private string propSec = "";
    /// <summary>
    /// Lazily created highlight material, reused across selections once built.
    /// </summary>
    private Material FallbackSelectedMaterial;

    /// <summary>
    /// Pairs a renderer with the sharedMaterials array it had before highlighting.
    /// </summary>
    private class RendererState
    {
        public Renderer Renderer;
        public Material[] OriginalMaterials;
    }

    /// <summary>
    /// Values equal the option indices that InitDropdownOptions adds to SortDropdown, so the
    /// dropdown value casts straight to this enum.
    /// </summary>
    private enum SortMode
    {
        PylonId = 0,
        UtilizationDesc = 1,
        NAbsDesc = 2,
        FloorColumn = 3
    }

    /// <summary>
    /// Values equal the option order in StatusFilterDropdown: all, ok, warning (successful but with
    /// the status text from AppText.LabelStrings.gwo()), failed.
    /// </summary>
    private enum StatusFilter
    {
        All = 0,
        Ok = 1,
        Warning = 2,
        Failed = 3
    }

    /// <summary>
    /// Opens the window on a report. The order matters: Related must be set before
    /// PopulateFilterOptions reads its results, and the filter options must exist before
    /// RefreshView reads them. OpenDesign, OpenDesignWindow and ShowDesignPanel run the same
    /// sequence.
    /// </summary>
    public void LoadDesign(PylonReport related)
    {
        Related = related;
        if (WindowRoot != null)
            WindowRoot.SetActive(true);
        BindUiEvents();
        InitDropdownOptions();
        PopulateFilterOptions();
        RefreshView();
    }
    public void OpenDesign(PylonReport related)
    {
        Related = related;
        if (WindowRoot != null)
            WindowRoot.SetActive(true);
        BindUiEvents();
        InitDropdownOptions();
        PopulateFilterOptions();
        RefreshView();
    }
    public void OpenDesignWindow(PylonReport related)
    {
        Related = related;
        if (WindowRoot != null)
        {
            WindowRoot.SetActive(true);
        }
        BindUiEvents();
        InitDropdownOptions();
        PopulateFilterOptions();
        RefreshView();
    }
    public void ShowDesignPanel(PylonReport related)
    {
        Related = related;
        if (WindowRoot != null)
        {
            WindowRoot.SetActive(true);
        }
        BindUiEvents();
        InitDropdownOptions();
        PopulateFilterOptions();
        RefreshView();
    }
    /// <summary>
    /// Starts hidden and fills the fixed dropdowns. Floor and section options wait until a report
    /// is loaded.
    /// </summary>
    private void Awake()
    {
        if (WindowRoot != null)
            WindowRoot.SetActive(false);
        BindUiEvents();
        InitDropdownOptions();
    }

    /// <summary>
    /// Runs whenever the component or its object is disabled, so a highlight does not outlive the
    /// window when ClearSelectionOnClose is set.
    /// </summary>
    private void OnDisable()
    {
        if (ClearSelectionOnClose)
            ClearSelection();
    }

    private void Update()
    {
        if (!CloseOnEscape)
            return;

        if (WindowRoot == null || !WindowRoot.activeSelf)
            return;

        if (Input.GetKeyDown(KeyCode.Escape))
            Close();
    }

    /// <summary>
    /// Hides the window. With ClearSelectionOnClose, both the selection manager's selection and the
    /// material swap are undone; otherwise only materials are restored and the manager keeps its
    /// selection. CloseFromButton and CloseFromOverlay differ only in the info text they leave.
    /// </summary>
    public void Close()
    {
        if (ClearSelectionOnClose)
        {
            ClearSelection();
            SetSelectedInfo("");
        }
        else
        {
            RestoreSelectedMaterials();
        }

        if (WindowRoot != null)
            WindowRoot.SetActive(false);
    }

    public void CloseFromButton()
    {
        if (ClearSelectionOnClose)
        {
            ClearSelection();
            SetSelectedInfo(AppText.LabelStrings.ion());
        }
        else
        {
            RestoreSelectedMaterials();
        }

        if (WindowRoot != null)
            WindowRoot.SetActive(false);
    }

    public void CloseFromOverlay()
    {
        if (ClearSelectionOnClose)
        {
            ClearSelection();
            SetSelectedInfo(AppText.LabelStrings.itr());
        }
        else
        {
            RestoreSelectedMaterials();
        }

        if (WindowRoot != null)
            WindowRoot.SetActive(false);
    }

    /// <summary>
    /// Deselects everything this window set up. Exceptions from the selection manager are swallowed
    /// so that material restoration and UI deselection still run.
    /// </summary>
    public void ClearSelection()
    {
        if (UseSelectionManager && SelectionManager != null)
        {
            try
            {
                SelectionManager.ClearSelection();
            }
            catch
            {
            }
        }

        RestoreSelectedMaterials();

        // Drops UI focus so the last clicked row button does not stay selected in the EventSystem.
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Resets every control without firing its change handler, so the cached floor and section
    /// values are reset by hand and a single RefreshView follows.
    /// </summary>
    public void ClearFilters()
    {
        if (SearchInput != null)
            SearchInput.SetTextWithoutNotify("");

        if (StatusFilterDropdown != null)
            StatusFilterDropdown.SetValueWithoutNotify((int)StatusFilter.All);

        if (FloorFilterDropdown != null)
            FloorFilterDropdown.SetValueWithoutNotify(0);

        if (SectionFilterDropdown != null)
            SectionFilterDropdown.SetValueWithoutNotify(0);

        if (SortDropdown != null)
            SortDropdown.SetValueWithoutNotify((int)SortMode.PylonId);

        propFloor = "";
        propSec = "";

        RefreshView();
    }

    /// <summary>
    /// Same reset as ClearFilters, but the search text and the floor and section filter values are
    /// taken from AppText.LabelStrings instead of being emptied.
    /// </summary>
    public void ResetAllFilters()
    {
        if (SearchInput != null)
            SearchInput.SetTextWithoutNotify(AppText.LabelStrings.iqf());

        if (StatusFilterDropdown != null)
            StatusFilterDropdown.SetValueWithoutNotify((int)StatusFilter.All);

        if (FloorFilterDropdown != null)
            FloorFilterDropdown.SetValueWithoutNotify(0);

        if (SectionFilterDropdown != null)
            SectionFilterDropdown.SetValueWithoutNotify(0);

        if (SortDropdown != null)
            SortDropdown.SetValueWithoutNotify((int)SortMode.PylonId);

        propFloor = AppText.LabelStrings.iqg();
        propSec = AppText.LabelStrings.iqh();

        RefreshView();
    }

    public void ResetFilterState()
    {
        if (SearchInput != null)
            SearchInput.SetTextWithoutNotify(AppText.LabelStrings.iss());

        if (StatusFilterDropdown != null)
            StatusFilterDropdown.SetValueWithoutNotify((int)StatusFilter.All);

        if (FloorFilterDropdown != null)
            FloorFilterDropdown.SetValueWithoutNotify(0);

        if (SectionFilterDropdown != null)
            SectionFilterDropdown.SetValueWithoutNotify(0);

        if (SortDropdown != null)
            SortDropdown.SetValueWithoutNotify((int)SortMode.PylonId);

        propFloor = AppText.LabelStrings.ist();
        propSec = AppText.LabelStrings.isu();

        RefreshView();
    }

    public void ResetFiltersToDefault()
    {
        if (SearchInput != null)
            SearchInput.SetTextWithoutNotify(AppText.LabelStrings.itn());

        if (StatusFilterDropdown != null)
            StatusFilterDropdown.SetValueWithoutNotify((int)StatusFilter.All);

        if (FloorFilterDropdown != null)
            FloorFilterDropdown.SetValueWithoutNotify(0);

        if (SectionFilterDropdown != null)
            SectionFilterDropdown.SetValueWithoutNotify(0);

        if (SortDropdown != null)
            SortDropdown.SetValueWithoutNotify((int)SortMode.PylonId);

        propFloor = AppText.LabelStrings.ito();
        propSec = AppText.LabelStrings.itp();

        RefreshView();
    }

    /// <summary>
    /// Fills the two fixed dropdowns. Option order must match the StatusFilter and SortMode enum
    /// values, because ApplyFilters and ApplySort cast the dropdown index directly.
    /// </summary>
    private void InitDropdownOptions()
    {
        if (StatusFilterDropdown != null)
        {
            StatusFilterDropdown.ClearOptions();
            StatusFilterDropdown.AddOptions(new List<string>
            {
                "Все",
                "Норма",
                "Замечание",
                "Ошибка"
            });
            StatusFilterDropdown.SetValueWithoutNotify((int)StatusFilter.All);
        }

        if (SortDropdown != null)
        {
            SortDropdown.ClearOptions();
            SortDropdown.AddOptions(new List<string>
            {
                "ID",
                "% сечения",
                "|N|",
                "Этаж/колонна"
            });
            SortDropdown.SetValueWithoutNotify((int)SortMode.PylonId);
        }
    }

    /// <summary>
    /// Builds floor and section options from the loaded results, with an "all" entry at index 0.
    /// Floors are sorted numerically before being turned into text. For example, floors 10, 2, 2, 1
    /// become "1", "2", "10". Blank WidthKey values are left out of the section list.
    /// </summary>
    private void PopulateFilterOptions()
    {
        if (Related == null || Related.Results == null)
            return;

        if (FloorFilterDropdown != null)
        {
            FloorFilterDropdown.ClearOptions();

            List<string> floors = Related.Results
                .Select(x => x.FloorNumber)
                .Distinct()
                .OrderBy(x => x)
                .Select(x => x.ToString(CultureInfo.InvariantCulture))
                .ToList();

            // Index 0 stands for no filter; OnFloorFilterChanged maps it to an empty propFloor.
            floors.Insert(0, "Все этажи");

            FloorFilterDropdown.AddOptions(floors);
            FloorFilterDropdown.SetValueWithoutNotify(0);
            propFloor = "";
        }

        if (SectionFilterDropdown != null)
        {
            SectionFilterDropdown.ClearOptions();

            List<string> sections = Related.Results
                .Select(x => x.WidthKey)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            sections.Insert(0, "Все сечения");

            SectionFilterDropdown.AddOptions(sections);
            SectionFilterDropdown.SetValueWithoutNotify(0);
            propSec = "";
        }
    }

    /// <summary>
    /// Called from Awake and from every open. Each listener is removed before it is added, so
    /// repeated calls never stack duplicate handlers. The status dropdown shares OnSortChanged,
    /// which simply refreshes the view.
    /// </summary>
    private void BindUiEvents()
    {
        if (SearchInput != null)
        {
            SearchInput.onValueChanged.RemoveListener(OnFilterChanged);
            SearchInput.onValueChanged.AddListener(OnFilterChanged);
        }

        if (StatusFilterDropdown != null)
        {
            StatusFilterDropdown.onValueChanged.RemoveListener(OnSortChanged);
            StatusFilterDropdown.onValueChanged.AddListener(OnSortChanged);
        }

        if (FloorFilterDropdown != null)
        {
            FloorFilterDropdown.onValueChanged.RemoveListener(OnFloorFilterChanged);
            FloorFilterDropdown.onValueChanged.AddListener(OnFloorFilterChanged);
        }

        if (SectionFilterDropdown != null)
        {
            SectionFilterDropdown.onValueChanged.RemoveListener(OnSectionFilterChanged);
            SectionFilterDropdown.onValueChanged.AddListener(OnSectionFilterChanged);
        }

        if (SortDropdown != null)
        {
            SortDropdown.onValueChanged.RemoveListener(OnSortChanged);
            SortDropdown.onValueChanged.AddListener(OnSortChanged);
        }
    }

    private void OnFilterChanged(string value)
    {
        RefreshView();
    }

    private void OnSortChanged(int value)
    {
        RefreshView();
    }

    /// <summary>
    /// Caches the chosen floor text. Index 0 ("all floors") and out-of-range indices leave the
    /// filter empty.
    /// </summary>
    private void OnFloorFilterChanged(int index)
    {
        propFloor = "";

        if (FloorFilterDropdown != null && index > 0 && index < FloorFilterDropdown.options.Count)
            propFloor = FloorFilterDropdown.options[index].text;

        RefreshView();
    }

    /// <summary>
    /// Caches the chosen section text in the same way as the floor filter; index 0 clears it.
    /// </summary>
    private void OnSectionFilterChanged(int index)
    {
        propSec = "";

        if (SectionFilterDropdown != null && index > 0 && index < SectionFilterDropdown.options.Count)
            propSec = SectionFilterDropdown.options[index].text;

        RefreshView();
    }

    /// <summary>
    /// Rebuilds the list: clears rows, filters and sorts a copy of the results, writes the summary,
    /// then instantiates up to MaxVisibleRows rows.
    /// </summary>
    public void RefreshView()
    {
        ClearRows();

        if (Related == null || Related.Results == null || Related.Results.Count == 0)
        {
            SetSummary("Нет данных в интерактивной ведомости.");
            SetSelectedInfo("");
            return;
        }

        List<PylonReport.PylonDesignResult> rows = Related.Results
            .ToList();

        rows = ApplyFilters(rows);
        rows = ApplySort(rows);

        // The status counts cover every result, not only the filtered rows; only the shown count
        // reflects the current filters.
        int total = Related.Results.Count;
        int visible = rows.Count;
        int ok = Related.Results.Count(x => x.IsSuccess && x.StatusText != AppText.LabelStrings.gwo());
        int warning = Related.Results.Count(x => x.IsSuccess && x.StatusText == AppText.LabelStrings.gwo());
        int failed = Related.Results.Count(x => !x.IsSuccess);

        SetSummary(
            "Всего: " + total +
            " | Показано: " + visible +
            " | Норма: " + ok +
            " | Замечания: " + warning +
            " | Ошибки: " + failed
        );

        // Without a container or a template no rows can be created, so the summary gains a notice
        // and the method stops.
        if (RowsRoot == null || RowPrefab == null)
        {
            SetSummary((SummaryText != null ? SummaryText.text + " | " : "") + "Для списка пилонов не заполнены RowsRoot/RowPrefab.");
            return;
        }

        // Example: 2500 filtered rows with MaxVisibleRows 2000 creates 2000 rows and appends "2000
        // of 2500" to the summary. With MaxVisibleRows 0 the cap becomes 1.
        int shown = Mathf.Min(rows.Count, Mathf.Max(1, MaxVisibleRows));

        for (int i = 0; i < shown; i++)
            CreateRow(rows[i], i);

        if (rows.Count > shown)
        {
            SetSummary(
                (SummaryText != null ? SummaryText.text : "") +
                " | В LayoutGroup добавлено: " + shown +
                " из " + rows.Count + "."
            );
        }
    }

    /// <summary>
    /// Same pipeline as RefreshView; only the summary and info texts come from
    /// AppText.LabelStrings.
    /// </summary>
    public void RefreshSummaryLines()
    {
        ClearRows();

        if (Related == null || Related.Results == null || Related.Results.Count == 0)
        {
            SetSummary(AppText.LabelStrings.ise());
            SetSelectedInfo(AppText.LabelStrings.isf());
            return;
        }

        List<PylonReport.PylonDesignResult> rows = Related.Results
            .ToList();

        rows = ApplyFilters(rows);
        rows = ApplySort(rows);

        int total = Related.Results.Count;
        int visible = rows.Count;
        int ok = Related.Results.Count(x => x.IsSuccess && x.StatusText != AppText.LabelStrings.gwo());
        int warning = Related.Results.Count(x => x.IsSuccess && x.StatusText == AppText.LabelStrings.gwo());
        int failed = Related.Results.Count(x => !x.IsSuccess);

        SetSummary(
            AppText.LabelStrings.isg() + total +
            AppText.LabelStrings.ish() + visible +
            AppText.LabelStrings.isi() + ok +
            AppText.LabelStrings.isj() + warning +
            AppText.LabelStrings.isk() + failed
        );

        if (RowsRoot == null || RowPrefab == null)
        {
            SetSummary((SummaryText != null ? SummaryText.text + AppText.LabelStrings.ism() : AppText.LabelStrings.isl()) + AppText.LabelStrings.isn());
            return;
        }

        int shown = Mathf.Min(rows.Count, Mathf.Max(1, MaxVisibleRows));

        for (int i = 0; i < shown; i++)
            CreateRow(rows[i], i);

        if (rows.Count > shown)
        {
            SetSummary(
                (SummaryText != null ? SummaryText.text : AppText.LabelStrings.iso()) +
                AppText.LabelStrings.isp() + shown +
                AppText.LabelStrings.isq() + rows.Count + AppText.LabelStrings.isr()
            );
        }
    }

    /// <summary>
    /// Destroys both the tracked rows and any other RowsRoot children, keeping only the template.
    /// Walking backward keeps child indices valid while objects are destroyed.
    /// </summary>
    private void ClearRows()
    {
        for (int i = 0; i < SpawnedRows.Count; i++)
        {
            if (SpawnedRows[i] != null)
                Destroy(SpawnedRows[i]);
        }

        SpawnedRows.Clear();

        if (RowsRoot == null)
            return;

        for (int i = RowsRoot.childCount - 1; i >= 0; i--)
        {
            Transform child = RowsRoot.GetChild(i);

            if (child == null)
                continue;

            if (RowPrefab != null && child.gameObject == RowPrefab)
                continue;

            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Applies the filters in sequence: free-text search, status, floor, then section. Each stage
    /// narrows the previous result, so all active filters must match.
    /// </summary>
    private List<PylonReport.PylonDesignResult> ApplyFilters(List<PylonReport.PylonDesignResult> rows)
    {
        string search = SearchInput != null ? SearchInput.text.Trim() : "";
        StatusFilter statusFilter = (StatusFilter)(StatusFilterDropdown != null ? StatusFilterDropdown.value : 0);

        // The search is case-insensitive and also matches the rounded N and utilization text. For
        // example, typing "0.95" finds a row whose utilization rounds to 0.95 or 0.950.
        if (!string.IsNullOrWhiteSpace(search))
        {
            string needle = search.ToLowerInvariant();

            rows = rows
                .Where(r =>
                    Contains(r.PylonId, needle) ||
                    Contains(r.ObjectName, needle) ||
                    Contains(r.WidthKey, needle) ||
                    Contains(r.RebarKey, needle) ||
                    Contains(r.StatusText, needle) ||
                    Contains(r.Comment, needle) ||
                    Contains(r.FailureReason, needle) ||
                    Contains(NNumber(FullyN(r), 3), needle) ||
                    Contains(NNumber(NUtilization(r), 3), needle)
                )
                .ToList();
        }

        // Warning means successful with the status text from AppText.LabelStrings.gwo(); this
        // matches how RefreshView counts rows and how GetRowColor colours them.
        if (statusFilter == StatusFilter.Ok)
        {
            rows = rows
                .Where(r => r.IsSuccess && r.StatusText != AppText.LabelStrings.gwo())
                .ToList();
        }
        else if (statusFilter == StatusFilter.Warning)
        {
            rows = rows
                .Where(r => r.IsSuccess && r.StatusText == AppText.LabelStrings.gwo())
                .ToList();
        }
        else if (statusFilter == StatusFilter.Failed)
        {
            rows = rows
                .Where(r => !r.IsSuccess)
                .ToList();
        }

        // Compares text, not numbers. This works because the dropdown options were built with the
        // same invariant formatting of FloorNumber.
        if (!string.IsNullOrWhiteSpace(propFloor))
        {
            rows = rows
                .Where(r => r.FloorNumber.ToString(CultureInfo.InvariantCulture) == propFloor)
                .ToList();
        }

        if (!string.IsNullOrWhiteSpace(propSec))
        {
            rows = rows
                .Where(r => r.WidthKey == propSec)
                .ToList();
        }

        return rows;
    }

    /// <summary>
    /// Orders a copy of the list according to SortDropdown; a missing dropdown sorts by ID. The
    /// utilization and |N| modes sort in descending order and break ties by floor and then column.
    /// </summary>
    private List<PylonReport.PylonDesignResult> ApplySort(List<PylonReport.PylonDesignResult> rows)
    {
        SortMode sortMode = (SortMode)(SortDropdown != null ? SortDropdown.value : (int)SortMode.PylonId);

        if (sortMode == SortMode.UtilizationDesc)
            return rows
                .OrderByDescending(r => NUtilization(r))
                .ThenBy(r => r.FloorNumber)
                .ThenBy(r => r.ColumnNumber)
                .ToList();

        if (sortMode == SortMode.NAbsDesc)
            return rows
                .OrderByDescending(r => Mathf.Abs(FullyN(r)))
                .ThenBy(r => r.FloorNumber)
                .ThenBy(r => r.ColumnNumber)
                .ToList();

        if (sortMode == SortMode.FloorColumn)
            return rows
                .OrderBy(r => r.FloorNumber)
                .ThenBy(r => r.ColumnNumber)
                .ThenBy(r => PylonIdNumber(r.PylonId))
                .ToList();

        // Numeric IDs sort first by value; IDs that don't parse map to int.MaxValue and then order
        // by their text. For example, "10", "2", "A1" become 2, 10, A1.
        return rows
            .OrderBy(r => PylonIdNumber(r.PylonId))
            .ThenBy(r => r.PylonId)
            .ToList();
    }

    /// <summary>
    /// Instantiates one row, fills its named text fields, colours its background and wires its
    /// click to FocusRow.
    /// </summary>
    private void CreateRow(PylonReport.PylonDesignResult row, int index)
    {
        GameObject item = Instantiate(RowPrefab, RowsRoot);
        item.SetActive(true);
        item.name = "PylonDesignResultRow_" + row.PylonId;

        SpawnedRows.Add(item);

        SetText(item, "PylonIdText", row.PylonId);
        SetText(item, "NText", NNumber(FullyN(row), 3));
        SetText(item, "UsageText", NNumber(NUtilization(row), 3));
        SetText(item, "StatusText", BuildGtusText(row));

        Image bg = item.GetComponent<Image>();
        if (bg != null)
            bg.color = GetRowColor(row, index);

        Button button = item.GetComponent<Button>();

        // A Button is added when the template lacks one, so every row stays clickable.
        if (button == null)
            button = item.AddComponent<Button>();

        // Listeners that came with the cloned template are dropped, so a click triggers only this
        // row's focus.
        button.onClick.RemoveAllListeners();

        PylonReport.PylonDesignResult capturedRow = row;
        button.onClick.AddListener(() => FocusRow(capturedRow));
    }

    /// <summary>
    /// Selects the pylon behind a row. Any earlier highlight is undone first.
    /// </summary>
    private void FocusRow(PylonReport.PylonDesignResult row)
    {
        if (row == null)
            return;

        ClearSelection();

        GameObject target = FindBetonPylon(row);
        string statusText = BuildGtusText(row);

        // When no scene object matches, only the info text is updated and no highlight is applied.
        if (target == null)
        {
            SetSelectedInfo(
                "Выбрана строка: " + row.PylonId +
                " | N = " + NNumber(FullyN(row), 3) +
                " кН | загрузка = " + NNumber(NUtilization(row), 3) +
                "\nСостояние: " + statusText + "\nОбъект пилона не найден");
            return;
        }

        SetSelectedInfo(
            "Выбрана строка: " + row.PylonId +
            " | N = " + NNumber(FullyN(row), 3) +
            " кН | загрузка = " + NNumber(NUtilization(row), 3) +
            "\nСостояние: " + statusText + "\nОбъект: " + target.name
        );

        // Original materials must be recorded before ApplySelectedMaterial runs. Otherwise the
        // stored originals would already be the highlight and restoring could not undo it.
        StoreSelectedRenderers(target);

        if (UseSelectionManager && SelectionManager != null)
        {
            try
            {
                SelectionManager.ClearSelection();
                SelectionManager.AddObjectToSelection(target);
            }
            catch
            {
            }
        }

        ApplySelectedMaterial();
    }

    /// <summary>
    /// Records each renderer under the target, including inactive ones and the target's own
    /// renderer, together with its current sharedMaterials.
    /// </summary>
    private void StoreSelectedRenderers(GameObject target)
    {
        if (target == null)
            return;

        Renderer[] renderers = target.GetComponentsInChildren<Renderer>(true);

        if (renderers == null || renderers.Length == 0)
        {
            Renderer ownRenderer = target.GetComponent<Renderer>();
            if (ownRenderer != null)
                renderers = new Renderer[] { ownRenderer };
        }

        if (renderers == null)
            return;

        foreach (Renderer r in renderers)
        {
            if (r == null)
                continue;

            // Skips renderers already recorded, so a second store cannot overwrite the true
            // originals with highlighted materials.
            if (SelectedRenderers.Any(x => x != null && x.Renderer == r))
                continue;

            SelectedRenderers.Add(new RendererState
            {
                Renderer = r,
                OriginalMaterials = r.sharedMaterials
            });
        }
    }

    /// <summary>
    /// Puts the highlight material into every material slot of each recorded renderer. A renderer
    /// with no slots still gets one.
    /// </summary>
    private void ApplySelectedMaterial()
    {
        Material mat = GetSelectedMaterial();
        if (mat == null)
            return;

        foreach (var item in SelectedRenderers)
        {
            if (item == null || item.Renderer == null)
                continue;

            Material[] oldMats = item.Renderer.sharedMaterials;
            Material[] newMats = new Material[Mathf.Max(1, oldMats != null ? oldMats.Length : 0)];

            for (int i = 0; i < newMats.Length; i++)
                newMats[i] = mat;

            item.Renderer.sharedMaterials = newMats;
        }
    }

    /// <summary>
    /// Puts the recorded arrays back and empties the list, so calling it twice does nothing the
    /// second time.
    /// </summary>
    private void RestoreSelectedMaterials()
    {
        for (int i = SelectedRenderers.Count - 1; i >= 0; i--)
        {
            RendererState item = SelectedRenderers[i];

            if (item != null && item.Renderer != null && item.OriginalMaterials != null)
                item.Renderer.sharedMaterials = item.OriginalMaterials;
        }

        SelectedRenderers.Clear();
    }

    /// <summary>
    /// Prefers the assigned material. Otherwise it builds a colour material once, using an unlit
    /// shader if one is found and Standard if not.
    /// </summary>
    private Material GetSelectedMaterial()
    {
        if (SelectedPylonMaterial != null)
            return SelectedPylonMaterial;

        if (FallbackSelectedMaterial == null)
        {
            Shader shader = Shader.Find("Unlit/Color");
            FallbackSelectedMaterial = shader != null ? new Material(shader) : new Material(Shader.Find("Standard"));
            FallbackSelectedMaterial.name = "RuntimeSelectedPylonMaterial";

            if (FallbackSelectedMaterial.HasProperty("_Color"))
                FallbackSelectedMaterial.color = new Color(0f, 0.85f, 1f, 1f);
        }

        return FallbackSelectedMaterial;
    }

    /// <summary>
    /// Finds the scene object for a row. It tries an exact match on ObjectName first, then a match
    /// on PylonId, and finally the nearest object to the row's coordinates. Only active objects
    /// whose names pass IsCombinedPylonObject are considered.
    /// </summary>
    private GameObject FindBetonPylon(PylonReport.PylonDesignResult row)
    {
        if (row == null)
            return null;

        GameObject[] all = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        string objectName = row.ObjectName;
        string pylonId = row.PylonId;

        foreach (GameObject go in all)
        {
            if (!IsCombinedPylonObject(go))
                continue;

            // An exact object-name match wins at once; objects are visited in instance-ID order.
            if (!string.IsNullOrWhiteSpace(objectName) &&
                go.name == objectName)
                return go;

            // The substring from index 12 is the name after the 12-character pylon prefix, as the
            // report cuts its PylonId.
            if (!string.IsNullOrWhiteSpace(pylonId) &&
                go.name.Substring(12) == pylonId)
                return go;
        }

        // The coordinate fallback keeps only objects inside a cube of ±CoordinateSearchTolerance
        // on each axis and then picks the smallest squared distance. With tolerance 0.15, an
        // offset of (0.1, 0, 0.1) qualifies at 0.02, while (0.2, 0, 0) is rejected.
        GameObject nearest = null;
        float best = float.MaxValue;
        Vector3 p = new Vector3(row.X, row.Y, row.Z);

        foreach (GameObject go in all)
        {
            if (!IsCombinedPylonObject(go))
                continue;

            Vector3 d = go.transform.position - p;

            if (Mathf.Abs(d.x) > CoordinateSearchTolerance ||
                Mathf.Abs(d.y) > CoordinateSearchTolerance ||
                Mathf.Abs(d.z) > CoordinateSearchTolerance)
                continue;

            float dist = d.sqrMagnitude;

            if (dist < best)
            {
                best = dist;
                nearest = go;
            }
        }

        return nearest;
    }

    /// <summary>
    /// Requires a name longer than 12 characters, which keeps the Substring(12) in FindBetonPylon
    /// in range, and a name starting with AppText.LabelStrings.ui().
    /// </summary>
    private static bool IsCombinedPylonObject(GameObject go)
    {
        if (go == null)
            return false;

        if (go.name.Length <= 12)
            return false;

        return go.name.StartsWith(AppText.LabelStrings.ui(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds the status cell and the info text. It combines the row comment, a failure message or
    /// warning details, and joins the parts with " | ". When no part is produced, it falls back to
    /// StatusText.
    /// </summary>
    private string BuildGtusText(PylonReport.PylonDesignResult row)
    {
        if (row == null)
            return "";

        List<string> parts = new List<string>();

        if (!string.IsNullOrWhiteSpace(row.Comment))
            AddUnique(parts, row.Comment.Trim());

        // A failed row gets a failure message that uses FailureReason, or a generic error word
        // when the reason is blank.
        if (!row.IsSuccess)
        {
            string reason = !string.IsNullOrWhiteSpace(row.FailureReason)
                ? row.FailureReason.Trim()
                : "Ошибка";

            string error = "Ошибка подбора: " + reason;
            AddUnique(parts, error);
        }
        else if (row.StatusText == AppText.LabelStrings.gwo())
        {
            string designComment = row.Comment ?? "";

            // The reinforcement note fires at 90% of the report threshold or more. For example,
            // with threshold 4, an ArmPercent of 3.6 triggers it and 3.5 does not. Thresholds of
            // 0.001 or below switch the check off.
            if (Related != null &&
                Related.ArmThreshold > 0.001f &&
                row.ArmPercent >= Related.ArmThreshold * 0.90f)
            {
                AddUnlessMentioned(parts, designComment, "арматура", "Процент армирования задан минимальным " + NNumber(row.ArmPercent, 3) + " из " + NNumber(Related.ArmThreshold, 3) + "%");
            }

            float maxUsage = NUtilization(row);

            // The load note fires at a utilization of 0.95 or above and names the governing check
            // from MostLookWatchLimit.
            if (maxUsage >= 0.95f)
            {
                AddUnlessMentioned(parts, designComment, "сечени", "Загрузка близка к 1: " + NNumber(maxUsage, 3) + " - " + MostLookWatchLimit(row) + "%");
            }

            // A warning row that yields no comment or note is labelled as normal.
            if (parts.Count == 0)
                parts.Add("Норма");
        }

        if (parts.Count == 0)
        {
            if (!string.IsNullOrWhiteSpace(row.StatusText))
                return row.StatusText;

            return "";
        }

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Adds text in its normalized form unless an equal entry, compared case-insensitively after
    /// normalization, is already present. This keeps the row comment from appearing twice.
    /// </summary>
    private static void AddUnique(List<string> parts, string text)
    {
        if (parts == null || string.IsNullOrWhiteSpace(text))
            return;

        string normalized = NormalizeText(text);

        if (string.IsNullOrWhiteSpace(normalized))
            return;

        for (int i = 0; i < parts.Count; i++)
        {
            if (string.Equals(NormalizeText(parts[i]), normalized, StringComparison.OrdinalIgnoreCase))
                return;
        }

        parts.Add(normalized);
    }

    /// <summary>
    /// Skips a generated note when the row comment already contains both the
    /// AppText.LabelStrings.ird() text and the given keyword. Otherwise it adds the note through
    /// AddUnique.
    /// </summary>
    private static void AddUnlessMentioned(List<string> parts, string comment, string keyword, string message)
    {
        if (parts == null || string.IsNullOrWhiteSpace(message))
            return;

        if (!string.IsNullOrWhiteSpace(keyword) && !string.IsNullOrWhiteSpace(comment))
        {
            string lower = comment.ToLowerInvariant();

            if (lower.Contains(AppText.LabelStrings.ird()) && lower.Contains(keyword.ToLowerInvariant()))
                return;
        }

        AddUnique(parts, message);
    }

    /// <summary>
    /// Trims the text and replaces every occurrence of the AppText.LabelStrings.ipq() text with " |
    /// ".
    /// </summary>
    private static string NormalizeText(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "";

        string result = value.Trim();

        while (result.Contains(AppText.LabelStrings.ipq()))
            result = result.Replace(AppText.LabelStrings.ipq(), " | ");

        return result;
    }

    /// <summary>
    /// Returns the name of the check with the largest absolute, finite value. For example, N 0.7,
    /// rebar strain 0.9 and concrete strain 0.4 give the rebar strain name. Ties keep the earlier
    /// check, and if every value is NaN or infinite the default text is returned.
    /// </summary>
    private static string MostLookWatchLimit(PylonReport.PylonDesignResult row)
    {
        if (row == null)
            return "смотреть лимитирующее проверку";

        float maxUsage = -1f;
        string maxName = "смотреть лимитирующее проверку";

        TakeMax(ref maxUsage, ref maxName, row.ForceNUtilization, "продольная сила N");
        TakeMax(ref maxUsage, ref maxName, row.StrainCompressedRebar, "деформации арматуры");
        TakeMax(ref maxUsage, ref maxName, row.StrainCompressedConcrete, "деформации бетона");
        TakeMax(ref maxUsage, ref maxName, row.PunchingConcrete, "продавливание бетона у оголовника");
        TakeMax(ref maxUsage, ref maxName, row.StabilityUtilization, "устойивость");

        return maxName;
    }

    /// <summary>
    /// Because best starts at -1 in MostLookWatchLimit, the first finite value always wins,
    /// including zero.
    /// </summary>
    private static void TakeMax(ref float best, ref string bestName, float value, string name)
    {
        if (float.IsNaN(value) || float.IsInfinity(value))
            return;

        if (value < 0f)
            value = Mathf.Abs(value);

        if (value > best)
        {
            best = value;
            bestName = name;
        }
    }

    /// <summary>
    /// Failed rows are red and warning rows orange. Other rows alternate between white and light
    /// grey by their position in the shown list, not by their ID.
    /// </summary>
    private Color GetRowColor(PylonReport.PylonDesignResult row, int index)
    {
        if (row == null)
            return Color.white;

        if (!row.IsSuccess)
            return new Color(1f, 0.58f, 0.58f, 1f);

        if (row.StatusText == AppText.LabelStrings.gwo())
            return new Color(1f, 0.78f, 0.28f, 1f);

        if (index % 2 == 0)
            return new Color(1f, 1f, 1f, 1f);

        return new Color(0.96f, 0.96f, 0.96f, 1f);
    }

    /// <summary>
    /// Axial force for display and sorting: the final result's N if present, else the initial N,
    /// else 0.
    /// </summary>
    private static float FullyN(PylonReport.PylonDesignResult row)
    {
        if (row == null)
            return 0f;

        if (row.Result != null)
            return row.Result.N;

        if (row.Initial != null)
            return row.Initial.N;

        return 0f;
    }

    /// <summary>
    /// Uses the absolute utilization and maps NaN or infinity to 0, so sorting and the 0.95 check
    /// never see invalid values.
    /// </summary>
    private static float NUtilization(PylonReport.PylonDesignResult row)
    {
        if (row == null)
            return 0f;

        if (float.IsNaN(row.Utilization) || float.IsInfinity(row.Utilization))
            return 0f;

        return Mathf.Abs(row.Utilization);
    }

    /// <summary>
    /// Rounds to the given number of decimals and prints with invariant culture, so the decimal
    /// point is always a dot. For example, 0.12345 with 3 gives "0.123".
    /// </summary>
    private static string NNumber(float value, int degit)
    {
        double n = System.Math.Round(value, degit);
        return n.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The needle must already be lower-case; only the value is lowered here. Null or empty values
    /// never match.
    /// </summary>
    private static bool Contains(string value, string needle)
    {
        if (string.IsNullOrEmpty(value))
            return false;

        return value.ToLowerInvariant().Contains(needle);
    }

    /// <summary>
    /// Parses an integer ID for sorting; blank or non-numeric IDs return int.MaxValue so they sort
    /// last.
    /// </summary>
    private static int PylonIdNumber(string pylonId)
    {
        if (string.IsNullOrWhiteSpace(pylonId))
            return int.MaxValue;

        int result;

        if (int.TryParse(pylonId, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            return result;

        return int.MaxValue;
    }

    private void SetText(GameObject item, string textName, string value)
    {
        TMP_Text text = FindText(item, textName);

        if (text != null)
            text.text = value ?? "";
    }

    /// <summary>
    /// Returns the first TMP_Text under the item, inactive ones included, whose object name matches
    /// exactly; null when none matches.
    /// </summary>
    private TMP_Text FindText(GameObject item, string objectName)
    {
        if (item == null)
            return null;

        TMP_Text[] texts = item.GetComponentsInChildren<TMP_Text>(true);

        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i] != null && texts[i].name == objectName)
                return texts[i];
        }

        return null;
    }

    /// <summary>
    /// Null text is written as empty; nothing happens when no summary label is assigned.
    /// </summary>
    private void SetSummary(string text)
    {
        if (SummaryText != null)
            SummaryText.text = text ?? "";
    }

    private void SetSelectedInfo(string text)
    {
        if (SelectedInfoText != null)
            SelectedInfoText.text = text ?? "";
    }
}
