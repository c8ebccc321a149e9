/*
 * Runs the plugin's WPF window: it reads user input, stores it in the shared session state, and
 * hands each Revit operation to an external event handler instead of touching the model from the
 * window. A button click that needs current settings first copies the controls into _state and
 * then records a request id with the handler and raises the external event; Revit later runs the
 * work and reports back through the public Set* and AppendLog methods, which move themselves onto
 * the UI thread. Dropdown options live in observable collections bound through DataContext = this.
 * The user's choices are saved to an XML file and restored in two stages: fixed controls in the
 * constructor, and Revit-type dropdowns and bar-diameter rows each time their option lists are
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using SmartRebar.Infrastructure;
using SmartRebar.Models;
using SmartRebar.Services;
using WpfButton = System.Windows.Controls.Button;
using WpfCheckBox = System.Windows.Controls.CheckBox;
using WpfComboBox = System.Windows.Controls.ComboBox;
using WpfComboBoxItem = System.Windows.Controls.ComboBoxItem;
using WpfItemsControl = System.Windows.Controls.ItemsControl;
using WpfRichTextBox = System.Windows.Controls.RichTextBox;
using WpfTextBox = System.Windows.Controls.TextBox;


namespace SmartRebar.UI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Event raised after a request id has been stored in _handler; the two are always used
        /// together in RaiseRevitRequest.
        /// </summary>
        private readonly ExternalEvent _externalEvent;
        private readonly SmartRebarExternalEventHandler _handler;
        /// <summary>
        /// Session state shared with the Revit-side handler. The window writes settings and the
        /// loaded JSON into it, and the handler reads them when the external event runs.
        /// </summary>
        private readonly SmartRebarSessionState _state;
        /// <summary>
        /// Last settings loaded from or captured for the XML file; null when no file existed or it
        /// could not be read, and replaced wholesale on every capture.
        /// </summary>
        private PersistedUiSettings _persistedUiSettings;
        /// <summary>
        /// True only when the constructor read a settings file successfully; it is used just to add
        /// the "settings restored" line to the log.
        /// </summary>
        private bool _loadedPersistedUiSettings;

        /// <summary>
        /// Option lists bound from XAML through DataContext = this; SetGenerationTypes fills them,
        /// and the combo boxes' SelectedItem values are read back as RevitOptionItem.
        /// </summary>
        public ObservableCollection<RevitOptionItem> AreaReinTagTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        public ObservableCollection<RevitOptionItem> AreaReinSpanSymbolTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        public ObservableCollection<RevitOptionItem> PathTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        public ObservableCollection<RevitOptionItem> PathReinTagTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        public ObservableCollection<RevitOptionItem> PathReinSpanSymbolTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        public ObservableCollection<RevitOptionItem> DimensionTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        public ObservableCollection<RevitOptionItem> AreaTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        public ObservableCollection<RevitOptionItem> HookTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        /// <summary>
        /// Bar types are copied into every DiameterBarMappingRow through ResetOptions rather than
        /// bound to one combo box, so each diameter row has its own selection.
        /// </summary>
        public ObservableCollection<RevitOptionItem> BarTypeOptions { get; } = new ObservableCollection<RevitOptionItem>();
        /// <summary>
        /// One row per distinct bar diameter found in the loaded JSON, kept in ascending order by
        /// RebuildBarMappingsFromJson.
        /// </summary>
        public ObservableCollection<DiameterBarMappingRow> BarMappings { get; } = new ObservableCollection<DiameterBarMappingRow>();

        public MainWindow(ExternalEvent externalEvent, SmartRebarExternalEventHandler handler, SmartRebarSessionState state)
        {
            InitializeComponent();
            // The dependencies are checked after InitializeComponent, so XAML events raised while
            // the components are being built still see a null _state; DetailedLogCheckBox_Changed
            // guards against that.
            _externalEvent = externalEvent ?? throw new ArgumentNullException(nameof(externalEvent));
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
            _state = state ?? throw new ArgumentNullException(nameof(state));
            DataContext = this;

            // Saving on Closing means the X button and CloseButton_Click both write the settings
            // file.
            Closing += MainWindow_Closing;
            // Loading must come before the static apply and before the blank-text defaults below,
            // so saved values win and the defaults only fill fields still empty.
            LoadPersistedUiSettingsSafe();
            ApplyPersistedUiSettingsToStaticControls();

            // Fallback values for fields that are still blank after XAML and the settings file.
            // "0,20" uses a comma, which ParseNonNegativeDoubleOrDefault accepts in any culture by
            // retrying with the comma turned into a point.
            if (string.IsNullOrWhiteSpace(AreaTagRightOffsetTextBox.Text))
                AreaTagRightOffsetTextBox.Text = "900";
            if (string.IsNullOrWhiteSpace(PathOpeningThresholdTextBox.Text))
                PathOpeningThresholdTextBox.Text = "450";
            if (string.IsNullOrWhiteSpace(PathAreaCutoffPercentTextBox.Text))
                PathAreaCutoffPercentTextBox.Text = "10";
            if (string.IsNullOrWhiteSpace(PathCutAreaThresholdTextBox.Text))
                PathCutAreaThresholdTextBox.Text = "0,20";

            // The detailed log is turned on by default only on a first run; after that, the saved
            // DetailedLogEnabled value applied above is kept.
            if (_persistedUiSettings == null)
                DetailedLogCheckBox.IsChecked = true;
            // Copies the checkbox into _state without writing a log line, because the log is not
            // yet set up with its opening messages.
            UpdateDetailedLoggingStateFromUi(false);

            SetPreviewStatus("Контур ещё не создан.");
            SetZonesStatus("Зоны ещё не показаны.");
            AppendLog("Окно SmartRebar открыто.");
            if (_loadedPersistedUiSettings)
                AppendLog("Предыдущие настройки маппинга восстановлены там, где это возможно.");
        }

        /// <summary>
        /// Only fills the path text box; nothing is read until LoadButton_Click.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Выбор JSON файла QuaveZo",
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
                Multiselect = false
            };

            if (dialog.ShowDialog() == true)
                JsonPathTextBox.Text = dialog.FileName;
        }

        /// <summary>
        /// Parses the JSON at the typed path, stores it in the session and rebuilds the diameter
        /// rows. Any failure, such as an empty path or invalid JSON, is shown in a message box and
        /// logged, and the session keeps its previous document.
        /// </summary>
        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Captures the settings before RebuildBarMappingsFromJson clears the rows, so bar
                // choices for the old file's diameters are kept in the stored settings and can be
                // restored if those diameters come back.
                CapturePersistedUiSettingsFromCurrentUi();
                string jsonPath = JsonPathTextBox.Text?.Trim();
                RebarZonesDocument doc = JsonLoader.LoadFromFile(jsonPath);

                // The path and document are stored only after LoadFromFile returned, so a failed
                // load does not leave a half-updated session.
                _state.LoadedJsonPath = jsonPath;
                _state.LoadedDocument = doc;

                SummaryTextBox.Text = SummaryBuilder.Build(doc, jsonPath);
                RebuildBarMappingsFromJson();
                // Rows created a moment ago have no selection yet; this restores saved bar types
                // by display name, and the save that follows then holds the restored choices.
                ApplyPersistedUiSettingsToDynamicControls();
                SavePersistedUiSettingsSafe();

                AppendLog("JSON успешно загружен.");
                SetPreviewStatus("JSON загружен, контур ещё не создан.");
                SetGeneratedStatus("Армирование ещё не создано.");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "SmartRebar", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                AppendLog("Ошибка загрузки JSON: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the Revit side to collect the available types; the result arrives later through
        /// SetGenerationTypes.
        /// </summary>
        private void LoadGenerationTypesButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.LoadGenerationTypes);
        }

        private void CreateZonesButton_Click(object sender, RoutedEventArgs e)
        {
            // Settings must be in _state before the event is raised, because the handler reads
            // them when it runs and not when the button is clicked.
            ReadGenerationSettingsFromUi();
            RaiseRevitRequest(SmartRebarRequestId.CreateZonesPreview);
        }

        /// <summary>
        /// Copies every generation setting from the controls into _state and then saves the
        /// settings file. Numeric fields that are empty, not numbers or negative fall back to fixed
        /// defaults (300, 450, 10, 0.2 and 900), so _state always gets a usable non-negative value.
        /// </summary>
        private void ReadGenerationSettingsFromUi()
        {
            _state.As1Mapping.Enabled = As1EnabledCheckBox.IsChecked == true;
            _state.As2Mapping.Enabled = As2EnabledCheckBox.IsChecked == true;
            _state.As3Mapping.Enabled = As3EnabledCheckBox.IsChecked == true;
            _state.As4Mapping.Enabled = As4EnabledCheckBox.IsChecked == true;

            _state.As1Mapping.Face = ReadFaceKind(As1FaceComboBox);
            _state.As2Mapping.Face = ReadFaceKind(As2FaceComboBox);
            _state.As3Mapping.Face = ReadFaceKind(As3FaceComboBox);
            _state.As4Mapping.Face = ReadFaceKind(As4FaceComboBox);

            _state.As1Mapping.Direction = ReadDirectionKind(As1DirectionComboBox);
            _state.As2Mapping.Direction = ReadDirectionKind(As2DirectionComboBox);
            _state.As3Mapping.Direction = ReadDirectionKind(As3DirectionComboBox);
            _state.As4Mapping.Direction = ReadDirectionKind(As4DirectionComboBox);

            // A missing or non-RevitOptionItem selection becomes InvalidElementId, the same id the
            // "no tag / no dimensions / no hooks" placeholder items carry, so the handler sees
            // "none" the same way in both cases.
            RevitOptionItem areaReinTag = AreaReinTagTypeComboBox.SelectedItem as RevitOptionItem;
            _state.SelectedAreaReinforcementTagTypeId = areaReinTag?.Id ?? ElementId.InvalidElementId;

            RevitOptionItem areaReinSpanSymbol = AreaReinSpanSymbolTypeComboBox.SelectedItem as RevitOptionItem;
            _state.SelectedAreaReinforcementSpanSymbolTypeId = areaReinSpanSymbol?.Id ?? ElementId.InvalidElementId;

            RevitOptionItem pathReinTag = PathReinTagTypeComboBox.SelectedItem as RevitOptionItem;
            _state.SelectedPathReinforcementTagTypeId = pathReinTag?.Id ?? ElementId.InvalidElementId;

            RevitOptionItem pathReinSpanSymbol = PathReinSpanSymbolTypeComboBox.SelectedItem as RevitOptionItem;
            _state.SelectedPathReinforcementSpanSymbolTypeId = pathReinSpanSymbol?.Id ?? ElementId.InvalidElementId;

            RevitOptionItem dimType = DimensionTypeComboBox.SelectedItem as RevitOptionItem;
            _state.SelectedDimensionTypeId = dimType?.Id ?? ElementId.InvalidElementId;

            RevitOptionItem areaType = AreaTypeComboBox.SelectedItem as RevitOptionItem;
            _state.SelectedAreaReinforcementTypeId = areaType?.Id ?? ElementId.InvalidElementId;

            RevitOptionItem pathType = PathTypeComboBox.SelectedItem as RevitOptionItem;
            _state.SelectedPathReinforcementTypeId = pathType?.Id ?? ElementId.InvalidElementId;

            RevitOptionItem hookType = HookTypeComboBox.SelectedItem as RevitOptionItem;
            _state.SelectedHookTypeId = hookType?.Id ?? ElementId.InvalidElementId;

            // The map is rebuilt from scratch, so diameters with no chosen bar type, or with the
            // placeholder id, are left out rather than keeping an older value. Diameters are
            // distinct in BarMappings, so no entry overwrites another.
            _state.DiameterToBarTypeId.Clear();
            foreach (DiameterBarMappingRow row in BarMappings)
            {
                if (row.SelectedBarType != null && row.SelectedBarType.Id != ElementId.InvalidElementId)
                {
                    _state.DiameterToBarTypeId[row.DiameterMm] = row.SelectedBarType.Id;
                }
            }

            // int.TryParse with the current culture: "450" gives 450, while "-5", "abc" or "" all
            // give the default 300.
            if (int.TryParse(OpeningsIgnoreThresholdTextBox.Text?.Trim(), out int openingThreshold) && openingThreshold >= 0)
                _state.OpeningsIgnoreThresholdMm = openingThreshold;
            else
                _state.OpeningsIgnoreThresholdMm = 300;

            if (int.TryParse(PathOpeningThresholdTextBox.Text?.Trim(), out int pathOpeningThreshold) && pathOpeningThreshold >= 0)
                _state.PathOpeningsUseThresholdMm = pathOpeningThreshold;
            else
                _state.PathOpeningsUseThresholdMm = 450;

            if (int.TryParse(PathAreaCutoffPercentTextBox.Text?.Trim(), out int pathAreaCutoffPercent) && pathAreaCutoffPercent >= 0)
                _state.PathAreaCutoffPercent = pathAreaCutoffPercent;
            else
                _state.PathAreaCutoffPercent = 10;

            // Accepts both comma and point decimals; for example "0,25" gives 0.25 whatever the
            // system culture.
            _state.PathCutAreaThresholdSqM = ParseNonNegativeDoubleOrDefault(
                PathCutAreaThresholdTextBox?.Text,
                0.2);

            _state.AreaTagRightOffsetMm = ParseNonNegativeIntOrDefault(
                AreaTagRightOffsetTextBox?.Text,
                900);

            // Refreshes the logging flag in case the checkbox changed without its handler running;
            // false keeps the log free of a repeated on/off line on every click.
            UpdateDetailedLoggingStateFromUi(false);
            SavePersistedUiSettingsSafe();
        }

        /// <summary>
        /// Reads the ComboBoxItem Tag and not its visible text. Only a "Top" tag (any case) gives
        /// Top; an empty selection, a missing tag or any other tag gives Bottom.
        /// </summary>
        private ReinforcementFaceKind ReadFaceKind(WpfComboBox comboBox)
        {
            WpfComboBoxItem item = comboBox?.SelectedItem as WpfComboBoxItem;
            string tag = item?.Tag as string;
            return string.Equals(tag, "Top", StringComparison.OrdinalIgnoreCase)
                ? ReinforcementFaceKind.Top
                : ReinforcementFaceKind.Bottom;
        }

        /// <summary>
        /// Same pattern as ReadFaceKind: only a "Minor" tag gives Minor, and anything else,
        /// including no selection, gives Major.
        /// </summary>
        private ReinforcementDirectionKind ReadDirectionKind(WpfComboBox comboBox)
        {
            WpfComboBoxItem item = comboBox?.SelectedItem as WpfComboBoxItem;
            string tag = item?.Tag as string;
            return string.Equals(tag, "Minor", StringComparison.OrdinalIgnoreCase)
                ? ReinforcementDirectionKind.Minor
                : ReinforcementDirectionKind.Major;
        }



        /// <summary>
        /// Callback from the Revit side with all type lists at once. It rebuilds every option
        /// collection, keeps or sets a selection in each combo box, pushes the bar types into the
        /// diameter rows and then reapplies saved choices by name.
        /// </summary>
        public void SetGenerationTypes(RevitOptionItem[] areaTypes, RevitOptionItem[] pathTypes, RevitOptionItem[] hookTypes, RevitOptionItem[] barTypes, RevitOptionItem[] areaReinTagTypes, RevitOptionItem[] areaReinSpanSymbolTypes, RevitOptionItem[] pathReinTagTypes, RevitOptionItem[] pathReinSpanSymbolTypes, RevitOptionItem[] dimensionTypes)
        {
            // Revit can call this from a thread other than the window's. Dispatcher.Invoke reruns
            // the same call on the UI thread synchronously, and the return stops the original call
            // from touching the controls.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SetGenerationTypes(areaTypes, pathTypes, hookTypes, barTypes, areaReinTagTypes, areaReinSpanSymbolTypes, pathReinTagTypes, pathReinSpanSymbolTypes, dimensionTypes)));
                return;
            }

            AreaTypeOptions.Clear();
            HookTypeOptions.Clear();
            BarTypeOptions.Clear();
            AreaReinTagTypeOptions.Clear();
            AreaReinSpanSymbolTypeOptions.Clear();
            PathTypeOptions.Clear();
            PathReinTagTypeOptions.Clear();
            PathReinSpanSymbolTypeOptions.Clear();
            DimensionTypeOptions.Clear();

            // A null array leaves that list empty. For area, path and bar types no placeholder is
            // added, so an empty list means the matching combo box keeps no selection and
            // ReadGenerationSettingsFromUi stores InvalidElementId.
            if (areaTypes != null)
            {
                foreach (RevitOptionItem item in areaTypes)
                    AreaTypeOptions.Add(item);
            }

            if (pathTypes != null)
            {
                foreach (RevitOptionItem item in pathTypes)
                    PathTypeOptions.Add(item);
            }

            // The placeholder is added first, so when nothing else is selected it is what index 0
            // picks, and "no hooks" becomes the default.
            HookTypeOptions.Add(new RevitOptionItem
            {
                Id = ElementId.InvalidElementId,
                DisplayName = "Без крюков"
            });

            if (hookTypes != null)
            {
                foreach (RevitOptionItem item in hookTypes)
                    HookTypeOptions.Add(item);
            }

            if (barTypes != null)
            {
                foreach (RevitOptionItem item in barTypes)
                    BarTypeOptions.Add(item);
            }

            AreaReinTagTypeOptions.Add(new RevitOptionItem
            {
                Id = ElementId.InvalidElementId,
                DisplayName = "Без метки"
            });

            if (areaReinTagTypes != null)
            {
                foreach (RevitOptionItem item in areaReinTagTypes)
                    AreaReinTagTypeOptions.Add(item);
            }

            AreaReinSpanSymbolTypeOptions.Add(new RevitOptionItem
            {
                Id = ElementId.InvalidElementId,
                DisplayName = "Без обозначения"
            });

            if (areaReinSpanSymbolTypes != null)
            {
                foreach (RevitOptionItem item in areaReinSpanSymbolTypes)
                    AreaReinSpanSymbolTypeOptions.Add(item);
            }

            PathReinTagTypeOptions.Add(new RevitOptionItem
            {
                Id = ElementId.InvalidElementId,
                DisplayName = "Без метки"
            });

            if (pathReinTagTypes != null)
            {
                foreach (RevitOptionItem item in pathReinTagTypes)
                    PathReinTagTypeOptions.Add(item);
            }

            PathReinSpanSymbolTypeOptions.Add(new RevitOptionItem
            {
                Id = ElementId.InvalidElementId,
                DisplayName = "Без обозначения"
            });

            if (pathReinSpanSymbolTypes != null)
            {
                foreach (RevitOptionItem item in pathReinSpanSymbolTypes)
                    PathReinSpanSymbolTypeOptions.Add(item);
            }

            DimensionTypeOptions.Add(new RevitOptionItem
            {
                Id = ElementId.InvalidElementId,
                DisplayName = "Без размеров"
            });

            if (dimensionTypes != null)
            {
                foreach (RevitOptionItem item in dimensionTypes)
                    DimensionTypeOptions.Add(item);
            }

            // Index 0 is only forced when the box has no selection, so a selection the box still
            // holds is not replaced.
            if (AreaTypeOptions.Count > 0 && AreaTypeComboBox.SelectedItem == null)
                AreaTypeComboBox.SelectedIndex = 0;

            if (HookTypeOptions.Count > 0 && HookTypeComboBox.SelectedItem == null)
                HookTypeComboBox.SelectedIndex = 0;

            if (PathTypeOptions.Count > 0 && PathTypeComboBox.SelectedItem == null)
                PathTypeComboBox.SelectedIndex = 0;

            if (AreaReinTagTypeOptions.Count > 0 && AreaReinTagTypeComboBox.SelectedItem == null)
                AreaReinTagTypeComboBox.SelectedIndex = 0;

            if (AreaReinSpanSymbolTypeOptions.Count > 0 && AreaReinSpanSymbolTypeComboBox.SelectedItem == null)
                AreaReinSpanSymbolTypeComboBox.SelectedIndex = 0;

            if (PathReinTagTypeOptions.Count > 0 && PathReinTagTypeComboBox.SelectedItem == null)
                PathReinTagTypeComboBox.SelectedIndex = 0;

            if (PathReinSpanSymbolTypeOptions.Count > 0 && PathReinSpanSymbolTypeComboBox.SelectedItem == null)
                PathReinSpanSymbolTypeComboBox.SelectedIndex = 0;

            if (DimensionTypeOptions.Count > 0 && DimensionTypeComboBox.SelectedItem == null)
                DimensionTypeComboBox.SelectedIndex = 0;

            // Each row gets the refreshed bar-type list; its old selection cannot be assumed to
            // survive, which is why saved names are reapplied next.
            foreach (DiameterBarMappingRow row in BarMappings)
                row.ResetOptions(BarTypeOptions);

            // Saved display names override the index-0 defaults chosen above wherever a matching
            // name exists in the new lists.
            ApplyPersistedUiSettingsToDynamicControls();
            AppendLog("Типы армирования из проекта Revit обновлены.");
        }

        /// <summary>
        /// Builds one mapping row per distinct positive SelectedDiameterMm across all zones of all
        /// layers, skipping null layers, null zone lists and null zones. For example zone diameters
        /// 12, 10, 12 and 0 give rows for 10 and 12, in that order.
        /// </summary>
        private void RebuildBarMappingsFromJson()
        {
            BarMappings.Clear();
            // Without a loaded document or layers the rows stay empty after the Clear above.
            if (_state.LoadedDocument?.Layers == null)
                return;

            List<int> diameters = _state.LoadedDocument.Layers
                .Where(l => l?.Zones != null)
                .SelectMany(l => l.Zones)
                .Where(z => z != null && z.SelectedDiameterMm > 0)
                .Select(z => z.SelectedDiameterMm)
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            foreach (int diameter in diameters)
            {
                DiameterBarMappingRow row = new DiameterBarMappingRow(diameter);
                // Rows created before the types are loaded get an empty BarTypeOptions;
                // SetGenerationTypes fills them later.
                row.ResetOptions(BarTypeOptions);
                BarMappings.Add(row);
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            SavePersistedUiSettingsSafe();
        }

        /// <summary>
        /// Reads the saved settings if the file exists. A missing file leaves _persistedUiSettings
        /// null, and any read or XML error is swallowed and treated as "no saved settings", so a
        /// bad file never stops the window from opening.
        /// </summary>
        private void LoadPersistedUiSettingsSafe()
        {
            try
            {
                string path = GetPersistedSettingsPath();
                if (!File.Exists(path))
                    return;

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PersistedUiSettings));
                using (FileStream stream = File.OpenRead(path))
                {
                    _persistedUiSettings = serializer.Deserialize(stream) as PersistedUiSettings;
                }
                // Deserialize with "as" can give null for a different root type, so the flag
                // follows the actual result.
                _loadedPersistedUiSettings = _persistedUiSettings != null;
            }
            catch
            {
                _persistedUiSettings = null;
                _loadedPersistedUiSettings = false;
            }
        }

        /// <summary>
        /// Captures the current UI and overwrites the settings file. Errors such as an unwritable
        /// folder are ignored so that saving can never break a button click or the window closing.
        /// </summary>
        private void SavePersistedUiSettingsSafe()
        {
            try
            {
                CapturePersistedUiSettingsFromCurrentUi();
                // After a capture this is always non-null; the check only guards the serializer
                // call.
                if (_persistedUiSettings == null)
                    return;

                string path = GetPersistedSettingsPath();
                string dir = Path.GetDirectoryName(path);
                // The SmartRebar folder under application data is created on first save.
                if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PersistedUiSettings));
                // File.Create truncates an existing file, so the file always holds exactly the
                // latest capture.
                using (FileStream stream = File.Create(path))
                {
                    serializer.Serialize(stream, _persistedUiSettings);
                }
            }
            catch
            {
                // ignore persistence errors
            }
        }

        /// <summary>
        /// Replaces the stored settings object. Type selections that are empty in the UI, and
        /// mappings for diameters not currently shown, keep their previously stored values.
        /// </summary>
        private void CapturePersistedUiSettingsFromCurrentUi()
        {
            // The previous object supplies the fallback values when a combo box has no selection
            // or a row has no bar type, for example before the Revit types have been loaded in a
            // session.
            PersistedUiSettings previous = _persistedUiSettings;
            PersistedUiSettings settings = new PersistedUiSettings
            {
                OpeningsIgnoreThresholdMm = ParseNonNegativeIntOrDefault(OpeningsIgnoreThresholdTextBox?.Text, 300),
                PathOpeningsUseThresholdMm = ParseNonNegativeIntOrDefault(PathOpeningThresholdTextBox?.Text, 450),
                PathAreaCutoffPercent = ParseNonNegativeIntOrDefault(PathAreaCutoffPercentTextBox?.Text, 10),
                PathCutAreaThresholdSqM = ParseNonNegativeDoubleOrDefault(PathCutAreaThresholdTextBox?.Text, 0.2),
                AreaTagRightOffsetMm = ParseNonNegativeIntOrDefault(AreaTagRightOffsetTextBox?.Text, 900),
                DetailedLogEnabled = DetailedLogCheckBox.IsChecked == true,
                As1Enabled = As1EnabledCheckBox.IsChecked == true,
                As1FaceTag = ReadComboBoxTag(As1FaceComboBox, "Bottom"),
                As1DirectionTag = ReadComboBoxTag(As1DirectionComboBox, "Major"),
                As2Enabled = As2EnabledCheckBox.IsChecked == true,
                As2FaceTag = ReadComboBoxTag(As2FaceComboBox, "Top"),
                As2DirectionTag = ReadComboBoxTag(As2DirectionComboBox, "Major"),
                As3Enabled = As3EnabledCheckBox.IsChecked == true,
                As3FaceTag = ReadComboBoxTag(As3FaceComboBox, "Bottom"),
                As3DirectionTag = ReadComboBoxTag(As3DirectionComboBox, "Major"),
                As4Enabled = As4EnabledCheckBox.IsChecked == true,
                As4FaceTag = ReadComboBoxTag(As4FaceComboBox, "Top"),
                As4DirectionTag = ReadComboBoxTag(As4DirectionComboBox, "Major"),
                SelectedAreaTypeDisplayName = (AreaTypeComboBox.SelectedItem as RevitOptionItem)?.DisplayName ?? previous?.SelectedAreaTypeDisplayName,
                SelectedPathTypeDisplayName = (PathTypeComboBox.SelectedItem as RevitOptionItem)?.DisplayName ?? previous?.SelectedPathTypeDisplayName,
                SelectedHookTypeDisplayName = (HookTypeComboBox.SelectedItem as RevitOptionItem)?.DisplayName ?? previous?.SelectedHookTypeDisplayName,
                SelectedAreaTagTypeDisplayName = (AreaReinTagTypeComboBox.SelectedItem as RevitOptionItem)?.DisplayName ?? previous?.SelectedAreaTagTypeDisplayName,
                SelectedSpanSymbolTypeDisplayName = (AreaReinSpanSymbolTypeComboBox.SelectedItem as RevitOptionItem)?.DisplayName ?? previous?.SelectedSpanSymbolTypeDisplayName,
                SelectedPathTagTypeDisplayName = (PathReinTagTypeComboBox.SelectedItem as RevitOptionItem)?.DisplayName ?? previous?.SelectedPathTagTypeDisplayName,
                SelectedPathSpanSymbolTypeDisplayName = (PathReinSpanSymbolTypeComboBox.SelectedItem as RevitOptionItem)?.DisplayName ?? previous?.SelectedPathSpanSymbolTypeDisplayName,
                SelectedDimensionTypeDisplayName = (DimensionTypeComboBox.SelectedItem as RevitOptionItem)?.DisplayName ?? previous?.SelectedDimensionTypeDisplayName
            };

            _persistedUiSettings = settings;

            // Diameter mappings are merged: current rows first, then saved entries whose diameter
            // no longer has a row. For example, saved {10:A, 16:B} and current rows 10
            // (unselected) and 12 (C) give {10:A, 12:C, 16:B}.
            foreach (DiameterBarMappingRow row in BarMappings)
            {
                if (row == null)
                    continue;

                // Add is called straight on DiameterMappings of the new object, so
                // PersistedUiSettings must create that list itself.
                _persistedUiSettings.DiameterMappings.Add(new PersistedDiameterMapping
                {
                    DiameterMm = row.DiameterMm,
                    BarTypeDisplayName = row.SelectedBarType?.DisplayName
                        ?? previous?.DiameterMappings?.FirstOrDefault(x => x != null && x.DiameterMm == row.DiameterMm)?.BarTypeDisplayName
                });
            }

            if (previous?.DiameterMappings != null)
            {
                foreach (PersistedDiameterMapping saved in previous.DiameterMappings)
                {
                    if (saved != null && !BarMappings.Any(r => r != null && r.DiameterMm == saved.DiameterMm))
                        _persistedUiSettings.DiameterMappings.Add(saved);
                }
            }
        }

        /// <summary>
        /// Restores the controls defined in XAML, so it can run in the constructor before any Revit
        /// types exist. Does nothing on a first run.
        /// </summary>
        private void ApplyPersistedUiSettingsToStaticControls()
        {
            PersistedUiSettings settings = _persistedUiSettings;
            if (settings == null)
                return;

            OpeningsIgnoreThresholdTextBox.Text = settings.OpeningsIgnoreThresholdMm.ToString();
            PathOpeningThresholdTextBox.Text = settings.PathOpeningsUseThresholdMm.ToString();
            PathAreaCutoffPercentTextBox.Text = settings.PathAreaCutoffPercent.ToString();
            // Formatted with the current culture and at most two decimals, so 0.2 is shown as
            // "0,2" under a comma-decimal culture and "0.2" under a point-decimal one; both read
            // back the same.
            PathCutAreaThresholdTextBox.Text = settings.PathCutAreaThresholdSqM.ToString("0.##", CultureInfo.CurrentCulture);
            AreaTagRightOffsetTextBox.Text = settings.AreaTagRightOffsetMm.ToString();
            DetailedLogCheckBox.IsChecked = settings.DetailedLogEnabled;
            As1EnabledCheckBox.IsChecked = settings.As1Enabled;
            RestoreComboBoxItemByTag(As1FaceComboBox, settings.As1FaceTag, "Bottom");
            RestoreComboBoxItemByTag(As1DirectionComboBox, settings.As1DirectionTag, "Major");
            As2EnabledCheckBox.IsChecked = settings.As2Enabled;
            RestoreComboBoxItemByTag(As2FaceComboBox, settings.As2FaceTag, "Top");
            RestoreComboBoxItemByTag(As2DirectionComboBox, settings.As2DirectionTag, "Major");
            As3EnabledCheckBox.IsChecked = settings.As3Enabled;
            RestoreComboBoxItemByTag(As3FaceComboBox, settings.As3FaceTag, "Bottom");
            RestoreComboBoxItemByTag(As3DirectionComboBox, settings.As3DirectionTag, "Major");
            As4EnabledCheckBox.IsChecked = settings.As4Enabled;
            RestoreComboBoxItemByTag(As4FaceComboBox, settings.As4FaceTag, "Top");
            RestoreComboBoxItemByTag(As4DirectionComboBox, settings.As4DirectionTag, "Major");
        }

        /// <summary>
        /// Restores the choices that depend on Revit data and the JSON: type combo boxes and bar
        /// types per diameter, matched by display name because element ids are not saved. It is
        /// called after every rebuild of those lists, and names not found in the new lists leave
        /// the current selection as it is.
        /// </summary>
        private void ApplyPersistedUiSettingsToDynamicControls()
        {
            PersistedUiSettings settings = _persistedUiSettings;
            if (settings == null)
                return;

            RestoreOptionSelectionByDisplayName(AreaTypeComboBox, settings.SelectedAreaTypeDisplayName);
            RestoreOptionSelectionByDisplayName(PathTypeComboBox, settings.SelectedPathTypeDisplayName);
            RestoreOptionSelectionByDisplayName(HookTypeComboBox, settings.SelectedHookTypeDisplayName);
            RestoreOptionSelectionByDisplayName(AreaReinTagTypeComboBox, settings.SelectedAreaTagTypeDisplayName);
            RestoreOptionSelectionByDisplayName(AreaReinSpanSymbolTypeComboBox, settings.SelectedSpanSymbolTypeDisplayName);
            RestoreOptionSelectionByDisplayName(PathReinTagTypeComboBox, settings.SelectedPathTagTypeDisplayName);
            RestoreOptionSelectionByDisplayName(PathReinSpanSymbolTypeComboBox, settings.SelectedPathSpanSymbolTypeDisplayName);
            RestoreOptionSelectionByDisplayName(DimensionTypeComboBox, settings.SelectedDimensionTypeDisplayName);

            foreach (DiameterBarMappingRow row in BarMappings)
            {
                if (row == null)
                    continue;

                // Only the first saved entry for a diameter is used; the capture merge never adds
                // a second entry for a diameter that has a row.
                PersistedDiameterMapping saved = settings.DiameterMappings.FirstOrDefault(x => x != null && x.DiameterMm == row.DiameterMm);
                if (saved == null || string.IsNullOrWhiteSpace(saved.BarTypeDisplayName))
                    continue;

                // Names are compared without case, so a renamed type that differs only in case
                // still matches.
                RevitOptionItem match = row.AvailableBarTypes.FirstOrDefault(x => x != null && string.Equals(x.DisplayName, saved.BarTypeDisplayName, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                    row.SelectedBarType = match;
            }
        }

        /// <summary>
        /// Selects the first RevitOptionItem whose DisplayName equals displayName, ignoring case.
        /// An empty name or no match leaves the selection unchanged, so the index-0 default from
        /// SetGenerationTypes remains.
        /// </summary>
        private void RestoreOptionSelectionByDisplayName(WpfComboBox comboBox, string displayName)
        {
            if (comboBox == null || string.IsNullOrWhiteSpace(displayName))
                return;

            foreach (object item in comboBox.Items)
            {
                RevitOptionItem option = item as RevitOptionItem;
                if (option != null && string.Equals(option.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
                {
                    comboBox.SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Selects the ComboBoxItem whose Tag matches. An empty saved tag uses fallbackTag, and a
        /// tag found in no item leaves the current selection as it is.
        /// </summary>
        private void RestoreComboBoxItemByTag(WpfComboBox comboBox, string tagValue, string fallbackTag)
        {
            if (comboBox == null)
                return;

            string desiredTag = string.IsNullOrWhiteSpace(tagValue) ? fallbackTag : tagValue;
            foreach (object item in comboBox.Items)
            {
                WpfComboBoxItem comboItem = item as WpfComboBoxItem;
                if (comboItem != null && string.Equals(comboItem.Tag as string, desiredTag, StringComparison.OrdinalIgnoreCase))
                {
                    comboBox.SelectedItem = comboItem;
                    return;
                }
            }
        }

        /// <summary>
        /// Opposite of RestoreComboBoxItemByTag: gives the selected item's Tag, or defaultTag when
        /// nothing is selected or the tag is empty, so the saved file never holds an empty tag.
        /// </summary>
        private string ReadComboBoxTag(WpfComboBox comboBox, string defaultTag)
        {
            WpfComboBoxItem item = comboBox?.SelectedItem as WpfComboBoxItem;
            string tag = item?.Tag as string;
            return string.IsNullOrWhiteSpace(tag) ? defaultTag : tag;
        }

        /// <summary>
        /// Keeps _state.DetailedLogEnabled equal to the checkbox; writeLog adds an on/off line only
        /// for user changes.
        /// </summary>
        private void UpdateDetailedLoggingStateFromUi(bool writeLog)
        {
            bool enabled = DetailedLogCheckBox.IsChecked == true;
            _state.DetailedLogEnabled = enabled;
            if (writeLog)
                AppendLog(enabled ? "Подробный журнал включён." : "Подробный журнал отключён.");
        }

        /// <summary>
        /// The checkbox can raise this while InitializeComponent is still running, before _state is
        /// assigned; the guard skips those early events.
        /// </summary>
        private void DetailedLogCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized || _state == null)
                return;

            UpdateDetailedLoggingStateFromUi(true);
            // Saves right away so the choice survives even if Revit closes without the window's
            // Closing event.
            SavePersistedUiSettingsSafe();
        }

        /// <summary>
        /// Current-culture int parse after trimming: " 12 " gives 12, while "-1", "1.5", "" or null
        /// give defaultValue.
        /// </summary>
        private int ParseNonNegativeIntOrDefault(string text, int defaultValue)
        {
            if (int.TryParse(text?.Trim(), out int value) && value >= 0)
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Accepts a decimal comma or point whatever the culture: first the current culture is
        /// tried, then the text with commas replaced by points under the invariant culture. For
        /// example, under a point-decimal culture "0,20" fails the first parse (Float allows no
        /// group separators), becomes "0.20" and gives 0.2. Negative values, blank text and
        /// anything else give defaultValue.
        /// </summary>
        private double ParseNonNegativeDoubleOrDefault(string text, double defaultValue)
        {
            string trimmed = (text ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(trimmed))
                return defaultValue;

            if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.CurrentCulture, out double value) && value >= 0.0)
                return value;

            string normalized = trimmed.Replace(',', '.');
            if (double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= 0.0)
                return value;

            return defaultValue;
        }

        /// <summary>
        /// One file per Windows user under the roaming application data folder, shared by all
        /// projects.
        /// </summary>
        private static string GetPersistedSettingsPath()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(root, "SmartRebar", "ui-settings.xml");
        }

        /// <summary>
        /// Request ids are stored with the handler and run later by Revit; these buttons send no
        /// settings, except generation, which reads them first.
        /// </summary>
        private void DeleteZonesButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.DeleteZonesPreview);
        }

        private void GenerateReinforcementButton_Click(object sender, RoutedEventArgs e)
        {
            // Settings are captured and saved before generation so the handler uses exactly what
            // is on screen.
            ReadGenerationSettingsFromUi();
            RaiseRevitRequest(SmartRebarRequestId.GenerateAreaReinforcement);
        }

        private void DiagnoseGeneratedReinforcementButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.DiagnoseGeneratedAreaReinforcement);
        }

        private void DeleteGeneratedReinforcementButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.DeleteGeneratedAreaReinforcement);
        }

        /// <summary>
        /// Status setters can be called from the Revit handler's thread; each one reruns itself on
        /// the UI thread and treats null as empty text.
        /// </summary>
        public void SetGeneratedStatus(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SetGeneratedStatus(text)));
                return;
            }

            GeneratedStatusTextBox.Text = text ?? string.Empty;
        }

        public void SetZonesStatus(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SetZonesStatus(text)));
                return;
            }

            ZonesStatusTextBox.Text = text ?? string.Empty;
        }

        private void ValidateViewButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.ValidateActiveView);
        }

        private void PickSlabButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.PickSlab);
        }

        private void CreatePreviewButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.CreatePreviewContour);
        }

        private void ApplyPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.ApplyPreviewTransform);
        }

        private void DeletePreviewButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseRevitRequest(SmartRebarRequestId.DeletePreviewContour);
        }

        /// <summary>
        /// Stores the request id with the handler before raising the event, so the handler has the
        /// id by the time Revit runs it. If either call throws, the error is shown and logged and
        /// the window stays usable.
        /// </summary>
        private void RaiseRevitRequest(SmartRebarRequestId requestId)
        {
            try
            {
                _handler.MakeRequest(requestId);
                _externalEvent.Raise();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "SmartRebar", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                AppendLog("Ошибка запуска команды Revit: " + ex.Message);
            }
        }

        public void SetActiveViewInfo(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SetActiveViewInfo(text)));
                return;
            }

            ActiveViewTextBox.Text = text ?? string.Empty;
        }

        public void SetSelectedSlabInfo(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SetSelectedSlabInfo(text)));
                return;
            }

            SelectedSlabTextBox.Text = text ?? string.Empty;
        }

        public void SetPreviewStatus(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SetPreviewStatus(text)));
                return;
            }

            PreviewStatusTextBox.Text = text ?? string.Empty;
        }

        /// <summary>
        /// Adds a timestamped, colour-coded paragraph to the rich text log and scrolls to it. Safe
        /// to call from any thread through the same Dispatcher rerun as the status setters; a null
        /// text gives a line with only the timestamp.
        /// </summary>
        public void AppendLog(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => AppendLog(text)));
                return;
            }

            // The timestamp uses local time with hours, minutes and seconds only, so lines written
            // in the same second share a stamp.
            string message = $"[{DateTime.Now:HH:mm:ss}] {text}";
            // The colour comes from the raw text, not the stamped message, so the timestamp cannot
            // affect which markers are found.
            System.Windows.Media.Brush brush = ResolveLogBrush(text);

            // The RichTextBox can have no document; one is created so Blocks.Add always has a
            // target.
            if (LogTextBox.Document == null)
                LogTextBox.Document = new System.Windows.Documents.FlowDocument();

            System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(message))
            {
                Margin = new System.Windows.Thickness(0),
                Foreground = brush
            };

            LogTextBox.Document.Blocks.Add(paragraph);
            LogTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Picks a colour from case-insensitive markers in the text, checked in order: error
        /// markers (red), then warning markers (orange), then "DIAG" (grey), otherwise black. The
        /// first match wins, so "WARNING: ERROR in DIAG" is red.
        /// </summary>
        private System.Windows.Media.Brush ResolveLogBrush(string text)
        {
            string value = text ?? string.Empty;
            if (value.IndexOf("CLIP-EMPTY", StringComparison.OrdinalIgnoreCase) >= 0 ||
                value.IndexOf("Ошибка", StringComparison.OrdinalIgnoreCase) >= 0 ||
                value.IndexOf("ERROR", StringComparison.OrdinalIgnoreCase) >= 0 ||
                value.IndexOf("EXCEPTION", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return System.Windows.Media.Brushes.Firebrick;
            }

            if (value.IndexOf("reject=", StringComparison.OrdinalIgnoreCase) >= 0 ||
                value.IndexOf("Пропуск", StringComparison.OrdinalIgnoreCase) >= 0 ||
                value.IndexOf("WARNING", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return System.Windows.Media.Brushes.DarkOrange;
            }

            if (value.IndexOf("DIAG", StringComparison.OrdinalIgnoreCase) >= 0)
                return System.Windows.Media.Brushes.DimGray;

            return System.Windows.Media.Brushes.Black;
        }


        /// <summary>
        /// Close raises Closing, so this path also saves the settings.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
