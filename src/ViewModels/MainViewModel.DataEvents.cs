/*
 * Part of the main view model that drives the data table, the voltage-event list and the
 * trend-graph commands, plus a report-section builder for unbalance. InitData and InitEvenement
 * create each tab's parameter window and default selection, then load the matching layout file
 * from BaseFolder, or write it out when it is missing. RefreshData and RefreshDataEvent read Data
 * within the shared start/end date and time window and fill ListData or ListEvent; loading a
 * layout triggers the refresh itself. Layouts are stored as JSON through JavaScriptSerializer and
 * checked for shape on load, falling back to defaults on mismatch. CSV export writes whatever was
 * produced by the last refresh.
 */
using Microsoft.Win32;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using MigraDocCore.DocumentObjectModel.Tables;
using Aquarel_plus.Documents;
using Aquarel_plus.Pages;
using DordaLio.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment;

namespace Aquarel_plus.ViewModels
{
    /// <summary>
    /// ViewModel for the Main window
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        #region Data

        #region Properties
        /// <summary>
        /// Rows bound to the data grid; every DataEntry comes from DataPool and is handed back to
        /// it at the start of each RefreshData, so entries must not be kept elsewhere across
        /// refreshes.
        /// </summary>
        public List<DataEntry> ListData { get; set; }
        /// <summary>
        /// Which values are selected per phase and for the other measurements; loading or resetting
        /// replaces the whole object, which is why OnPropertyChanged("ParamData") follows those
        /// calls.
        /// </summary>
        public ParamDataDoc ParamData { get; set; }
        #endregion

        #region Commands
        /// <summary>
        /// Lazily created command that asks for a CSV file name and passes it to ExportDataCsv.
        /// </summary>
        public ICommand ClickExportData
        {
            get
            {
                if (_exportData == null)
                    _exportData = new RelayCommand(
                        param => { SaveFileDialog(param, CsvExtension, CsvFilter, ExportDataCsv); },
                        param => true
                    );
                return _exportData;
            }
        }

        /// <summary>
        /// Asks for a data-layout file name and writes the current ParamData to it through
        /// SaveDataLayout.
        /// </summary>
        public ICommand ClickSaveData
        {
            get
            {
                if (_saveData == null)
                    _saveData = new RelayCommand(
                        param => { SaveFileDialog(param, DataExtension, DataFilter, SaveDataLayout); },
                        param => true
                    );
                return _saveData;
            }
        }

        /// <summary>
        /// Asks for a data-layout file and passes it to LoadDataLayout, which also refreshes the
        /// grid.
        /// </summary>
        public ICommand ClickLoadData
        {
            get
            {
                if (_loadData == null)
                    _loadData = new RelayCommand(
                        param => { LoadFileDialog(param, DataExtension, DataFilter, LoadDataLayout); },
                        param => true
                    );
                return _loadData;
            }
        }

        /// <summary>
        /// Opens the data parameter window created once in InitData.
        /// </summary>
        public ICommand ClickShowDataParam
        {
            get
            {
                if (_showDataParam == null)
                    _showDataParam = new RelayCommand(
                        param => { ShowDataParam(param); },
                        param => true
                    );
                return _showDataParam;
            }
        }

        /// <summary>
        /// Rebuilds the grid from Data using the current selection and time window.
        /// </summary>
        public ICommand ClickRefreshData
        {
            get
            {
                if (_refreshData == null)
                    _refreshData = new RelayCommand(
                        param => { RefreshData(); },
                        null
                    );
                return _refreshData;
            }
        }
        #endregion

        /// <summary>
        /// Reuses the single window built in InitData instead of creating a new one, so it keeps
        /// its context and state between openings.
        /// </summary>
        private void ShowDataParam(object param)
        {
            DataParam.Hide();
            DataParam.Show();
        }

        /// <summary>
        /// Must run before RefreshData or ExportDataCsv, since it creates DataPool, the binding
        /// keys, the columns and the parameter window that those methods use.
        /// </summary>
        public void InitData()
        {
            // Pool of reusable DataEntry objects built by the given factory; RefreshData picks
            // from it and returns the whole list to it.
            DataPool = new Pool<DataEntry>(() => { return new DataEntry(); }, 5000);
            DataBindingNames = new List<String>();

            // Keys are "{info}_{phase}" in phase-major order: every info of phase 0, then every
            // info of phase 1, and so on; the value for info 2 on phase 0 is stored under "2_0".
            // RefreshData relies on this exact order through its running counter.
            for (int i = 0; i < Utils.PhasesEnumLength; i++)
            {
                for (int j = 0; j < Utils.FrameInfoGraphEnumLength; j++)
                {
                    DataBindingNames.Add(String.Format("{0}_{1}", j, i));
                }
            }
            // Keys for the non-phase measurements come after all phase keys, e.g. "0_autre",
            // "1_autre".
            for (int i = 0; i < Utils.OtherInfoGraphEnumLength; i++)
            {
                DataBindingNames.Add(String.Format("{0}_autre", i));
            }


            // Shared date column, put back first on every refresh; the binding format gives a
            // fixed year-first timestamp.
            DateColumn = new DataGridTextColumn();
            DateColumn.Header = "Date";
            DateColumn.Binding = new Binding("Date");
            DateColumn.Binding.StringFormat = "yyyy/MM/dd HH:mm:ss";
            DateColumn.MinWidth = 130;


            // Every possible value column, built in the same order as DataBindingNames so one
            // running index can address both.
            AllColumns = new List<DataGridTextColumn>();

            for (int i = 0; i < Utils.PhasesEnumLength; i++)
            {
                for (int j = 0; j < Utils.FrameInfoGraphEnumLength; j++)
                {
                    DataGridTextColumn column = new DataGridTextColumn();
                    // The phase label is one-based for display, so phase index 0 appears as "L1".
                    column.Header = String.Format("(L{0}) {1} ({2})", i + 1, FrameInfoList[j], FrameUnitList[j]);
                    // Indexer binding into the entry's Values dictionary, using the same key text
                    // that RefreshData writes.
                    column.Binding = new Binding(String.Format("Values[{0}_{1}]", j, i));
                    column.MinWidth = 100;

                    AllColumns.Add(column);
                }
            }
            for (int i = 0; i < Utils.OtherInfoGraphEnumLength; i++)
            {
                DataGridTextColumn column = new DataGridTextColumn();
                column.Header = String.Format("{0} ({1})", OtherInfoList[i], OtherUnitList[i]);
                column.Binding = new Binding(String.Format("Values[{0}_autre]", i));
                column.MinWidth = 100;

                AllColumns.Add(column);
            }




            ListData = new List<DataEntry>();
            OnPropertyChanged("ListData");

            // The window receives this view model as context before its owner is set; it is shown
            // later through ShowDataParam.
            DataParam = new DataParamWindow();
            DataParam.InitWithContext(this);
            DataParam.Owner = this.MainWindow;

            // Defaults are in place before any file is read, so ParamData is never left unset if
            // loading fails.
            InitDataLayout();
            OnPropertyChanged("ParamData");


            // Alternating description|pattern pairs, as the file dialogs expect: .dta layouts
            // first, then all files.
            DataFilter = "Fichiers de disposition (" + "*.dta" + ")|" + "*.dta" + "|Tous les fichiers(*.*)|*";
            DataExtension = ".dta";

            // Default layout file: loaded when it exists, otherwise the defaults just set are
            // written so the file exists on the next start.
            String path = BaseFolder + "/defaut.dta";
            if (File.Exists(path))
            {
                LoadDataLayout(path);
            }
            else
            {
                SaveDataLayout(path);
            }
        }

        /// <summary>
        /// When Data is null the list is only emptied; columns and notifications are left as they
        /// were.
        /// </summary>
        public void RefreshData()
        {
            // Entries go back to the pool before the list is cleared, so the same objects are
            // reused for the new rows.
            DataPool.PutRange(ListData);
            ListData.Clear();

            if (Data != null)
            {
                // Columns are rebuilt from scratch so a changed selection takes effect; the date
                // column always comes first.
                DataGrid.Columns.Clear();
                DataGrid.Columns.Add(DateColumn);

                // The index advances for every phase/info pair, selected or not, so it stays
                // aligned with AllColumns.
                int index = 0;
                for (int i = 0; i < Utils.PhasesEnumLength; i++)
                {
                    for (int j = 0; j < Utils.FrameInfoGraphEnumLength; j++)
                    {
                        if (ParamData.SelectedPhaseValues[i][j])
                        {
                            DataGrid.Columns.Add(AllColumns[index]);
                        }
                        index++;
                    }
                }
                for (int i = 0; i < Utils.OtherInfoGraphEnumLength; i++)
                {
                    if (ParamData.SelectedOtherValues[i])
                    {
                        DataGrid.Columns.Add(AllColumns[index]);
                    }
                    index++;
                }


                // The list is read at the frame type's enum value minus one: a value of 1 reads
                // element 0.
                List<FrameDoc> listFrames = Data.FramesByType[(int)SelectedFrameTypeCommon - 1];
                // Only the hour and minute of the time pickers are added to the date; seconds are
                // ignored.
                var start = StartDateCommon.AddHours(StartTimeCommon.Hour).AddMinutes(StartTimeCommon.Minute);
                var end = EndDateCommon.AddHours(EndTimeCommon.Hour).AddMinutes(EndTimeCommon.Minute);

                // When the bounds come out inverted (ei below si, e.g. no frame in the window),
                // the fill loop is skipped and the grid stays empty.
                int si = FindFirstIndex(listFrames, start);
                int ei = FindLastIndex(listFrames, end);
                if (ei - si + 1 > 0)
                {
                    for (int i = si; i <= ei; i++)
                    {
                        // A pooled entry may hold values from an earlier use; every key and the
                        // date are overwritten below, so nothing stale survives.
                        DataEntry entry = DataPool.Pick();

                        entry.Date = listFrames[i].Date;
                        // The counter walks DataBindingNames in its build order, so phase j, info
                        // k lands on key "{k}_{j}".
                        int c = 0;
                        for (int j = 0; j < Utils.PhasesEnumLength; j++)
                        {
                            var phase = listFrames[i].GetPhase((Phases)j);

                            for (int k = 0; k < Utils.FrameInfoGraphEnumLength; k++)
                            {
                                // Every value is stored whatever the selection; the selection only
                                // controls which columns are visible and exported.
                                entry.Values[DataBindingNames[c++]] = phase.GetInfoGraph((FrameInfoGraph)k);
                            }
                        }

                        OtherValuesDoc other = listFrames[i].OtherValues;
                        for (int j = 0; j < Utils.OtherInfoGraphEnumLength; j++)
                        {
                            entry.Values[DataBindingNames[c++]] = other.GetInfoGraph((OtherInfoGraph)j);
                        }

                        ListData.Add(entry);
                    }
                }
                // The list instance is the same as before, so the grid is told explicitly to
                // re-read its items.
                OnPropertyChanged("ListData");
                if (DataGrid != null)
                {
                    DataGrid.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Writes the rows of the last refresh as semicolon-separated text, with a header and the
        /// selected columns in the same order as the grid.
        /// </summary>
        private void ExportDataCsv(String fileName)
        {
            // File.Create overwrites an existing file, and Encoding.UTF8 makes the writer emit a
            // byte-order mark first.
            StreamWriter writer = new StreamWriter(File.Create(fileName), Encoding.UTF8);

            writer.Write("Date");

            for (int i = 0; i < Utils.PhasesEnumLength; i++)
            {
                for (int j = 0; j < Utils.FrameInfoGraphEnumLength; j++)
                {
                    if (ParamData.SelectedPhaseValues[i][j])
                    {
                        writer.Write(String.Format(";(L{0}) {1} ({2})", i + 1, FrameInfoList[j], FrameUnitList[j]));
                    }
                }
            }
            for (int i = 0; i < Utils.OtherInfoGraphEnumLength; i++)
            {
                if (ParamData.SelectedOtherValues[i])
                {
                    writer.Write(";" + OtherInfoList[i] + " (" + OtherUnitList[i] + ")");
                }
            }
            // Ends the header line before the data rows.
            writer.WriteLine(String.Empty);

            foreach (var data in ListData)
            {
                // The date uses the current culture's default format here, not the fixed format of
                // the grid column.
                writer.Write(String.Format("{0}", data.Date));
                for (int j = 0; j < Utils.PhasesEnumLength; j++)
                {
                    for (int k = 0; k < Utils.FrameInfoGraphEnumLength; k++)
                    {
                        if (ParamData.SelectedPhaseValues[j][k])
                        {
                            // The key is rebuilt with the same "{info}_{phase}" pattern used when
                            // the entry was filled.
                            writer.Write(String.Format(";{0}", data.Values[String.Format("{0}_{1}", k, j)]));
                        }
                    }
                }
                for (int j = 0; j < Utils.OtherInfoGraphEnumLength; j++)
                {
                    if (ParamData.SelectedOtherValues[j])
                    {
                        writer.Write(String.Format(";{0}", data.Values[String.Format("{0}_autre", j)]));
                    }
                }
                writer.WriteLine(String.Empty);
            }
            // Closing flushes the buffered text to disk.
            writer.Close();
        }

        /// <summary>
        /// Serializes the whole ParamData to JSON, replacing any existing file content.
        /// </summary>
        private void SaveDataLayout(String fileName)
        {
            Utils.Log("SaveDataLayout with file " + fileName);
            var javaScriptSerializer = new JavaScriptSerializer();
            File.WriteAllText(fileName, javaScriptSerializer.Serialize(ParamData));
        }

        /// <summary>
        /// The file is read before the try block, so a read failure reaches the caller; later
        /// failures are shown in a message box.
        /// </summary>
        private void LoadDataLayout(String fileName)
        {
            Utils.Log("LoadDataLayout with file " + fileName);
            String jsonText = File.ReadAllText(fileName);
            var jsonSerializer = new JavaScriptSerializer();
            try
            {
                ParamData = jsonSerializer.Deserialize<ParamDataDoc>(jsonText);

                // A file that parses but has the wrong shape is reported to the user and replaced
                // by the defaults.
                if (!ValidateDataLayout())
                {
                    MessageBox.Show("Fichier " + fileName + " corrompu, réinitialisation des paramètres.");
                    InitDataLayout();
                }

                // Bindings are notified of the new object first, then the grid is rebuilt to match
                // the loaded selection.
                OnPropertyChanged("ParamData");
                RefreshData();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur de chargement du fichier " + fileName + " : \n\n " + ex.Message);
            }
        }

        /// <summary>
        /// One flag array per phase sized to the info count, plus one flag per other measurement;
        /// all flags start false and the other measurements stay unselected.
        /// </summary>
        private void InitDataLayout()
        {
            ParamData = new ParamDataDoc();
            ParamData.SelectedPhaseValues = new bool[Utils.PhasesEnumLength][];
            ParamData.SelectedOtherValues = new bool[Utils.OtherInfoGraphEnumLength];

            for (int i = 0; i < Utils.PhasesEnumLength; i++)
            {
                ParamData.SelectedPhaseValues[i] = new bool[Utils.FrameInfoGraphEnumLength];
                // By default only the average voltage is selected, on every phase.
                ParamData.SelectedPhaseValues[i][(int)FrameInfoGraph.AvgVoltage] = true;
            }
        }

        /// <summary>
        /// Accepts a layout only when every array exists and its size matches the current enum
        /// lengths, so the indexing in RefreshData and ExportDataCsv cannot go out of range.
        /// </summary>
        private bool ValidateDataLayout()
        {
            if (ParamData != null && ParamData.SelectedOtherValues != null && ParamData.SelectedPhaseValues != null &&
                ParamData.SelectedOtherValues.Count == Utils.OtherInfoGraphEnumLength &&
                ParamData.SelectedPhaseValues.Length == Utils.PhasesEnumLength)
            {
                for (int i = 0; i < Utils.PhasesEnumLength; i++)
                {
                    // A null inner array throws here instead of returning false; inside
                    // LoadDataLayout that exception is caught and reported.
                    if (ParamData.SelectedPhaseValues[i].Length != Utils.FrameInfoGraphEnumLength)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }


        #endregion



        #region Événements

        #region Properties
        /// <summary>
        /// Filtered events bound to the event grid; rebuilt by RefreshDataEvent.
        /// </summary>
        public List<VisualVoltageEventDoc> ListEvent { get; set; }
        /// <summary>
        /// Phase, type and duration filter flags; replaced as a whole on load or reset.
        /// </summary>
        public ParamEventDoc ParamEvent { get; set; }
        #endregion

        #region Commands


        /// <summary>
        /// Asks for a CSV file name and writes the current event list through ExportEventCsv.
        /// </summary>
        public ICommand ClickExportEvent
        {
            get
            {
                if (_exportEvent == null)
                    _exportEvent = new RelayCommand(
                        param => { SaveFileDialog(param, CsvExtension, CsvFilter, ExportEventCsv); },
                        param => true
                    );
                return _exportEvent;
            }
        }

        /// <summary>
        /// Asks for an event-layout file name and writes ParamEvent to it.
        /// </summary>
        public ICommand ClickSaveEvent
        {
            get
            {
                if (_saveEvent == null)
                    _saveEvent = new RelayCommand(
                        param => { SaveFileDialog(param, EventExtension, EventFilter, SaveEventLayout); },
                        param => true
                    );
                return _saveEvent;
            }
        }

        /// <summary>
        /// Asks for an event-layout file and loads it, which also refreshes the list.
        /// </summary>
        public ICommand ClickLoadEvent
        {
            get
            {
                if (_loadEvent == null)
                    _loadEvent = new RelayCommand(
                        param => { LoadFileDialog(param, EventExtension, EventFilter, LoadEventLayout); },
                        param => true
                    );
                return _loadEvent;
            }
        }

        /// <summary>
        /// Opens the event parameter window created once in InitEvenement.
        /// </summary>
        public ICommand ClickShowEventParam
        {
            get
            {
                if (_showEventParam == null)
                    _showEventParam = new RelayCommand(
                        param => { ShowEventParam(param); },
                        param => true
                    );
                return _showEventParam;
            }
        }

        /// <summary>
        /// Rebuilds the event list with the current filters and time window.
        /// </summary>
        public ICommand ClickRefreshEvent
        {
            get
            {
                if (_refreshEvent == null)
                    _refreshEvent = new RelayCommand(
                        param => { RefreshDataEvent(); },
                        null
                    );
                return _refreshEvent;
            }
        }
        #endregion

        /// <summary>
        /// Reuses the single window built in InitEvenement, keeping its state between openings.
        /// </summary>
        private void ShowEventParam(object param)
        {
            EventParam.Hide();
            EventParam.Show();
        }

        /// <summary>
        /// Same sequence as InitData: list, parameter window, defaults, then the default .evt file
        /// is loaded or created.
        /// </summary>
        public void InitEvenement()
        {
            ListEvent = new List<VisualVoltageEventDoc>();
            OnPropertyChanged("ListEvent");

            EventParam = new EventParamWindow();
            EventParam.InitWithContext(this);
            EventParam.Owner = this.MainWindow;

            InitEventLayout();
            OnPropertyChanged("ParamEvent");

            // File dialog filter for .evt layouts followed by all files.
            EventFilter = "Fichiers de disposition (" + "*.evt" + ")|" + "*.evt" + "|Tous les fichiers(*.*)|*";
            EventExtension = ".evt";

            String path = BaseFolder + "/defaut.evt";
            if (File.Exists(path))
            {
                LoadEventLayout(path);
            }
            else
            {
                SaveEventLayout(path);
            }
        }


        /// <summary>
        /// Keeps the events that fall in the shared time window and pass all three filters,
        /// converting each to its display form; the elapsed time is logged.
        /// </summary>
        public void RefreshDataEvent()
        {
            Stopwatch sw = Stopwatch.StartNew();
            Utils.Log("Start of RefreshDataEvent");
            ListEvent.Clear();

            if (Data != null)
            {

                // Same window bounds as RefreshData: date plus the hour and minute of the time
                // pickers.
                var start = StartDateCommon.AddHours(StartTimeCommon.Hour).AddMinutes(StartTimeCommon.Minute);
                var end = EndDateCommon.AddHours(EndTimeCommon.Hour).AddMinutes(EndTimeCommon.Minute);

                int si = FindFirstIndex(Data.Events, start);
                int ei = FindLastIndex(Data.Events, end);


                // An inverted range (ei below si) skips the loop and leaves the list empty.
                if (ei - si + 1 > 0)
                {
                    for (int i = si; i <= ei; i++)
                    {
                        // The && chain stops at the first failing filter, so DurationCheck only
                        // runs for events that pass the phase and type checks.
                        if (PhaseCheck(Data.Events[i]) && TypeCheck(Data.Events[i]) && DurationCheck(Data.Events[i]))
                        {
                            ListEvent.Add(VisualVoltageEventDoc.FromVoltageEvent(Data.Events[i]));
                        }
                    }
                }
                OnPropertyChanged("ListEvent");
                if (EventGrid != null)
                {
                    EventGrid.Items.Refresh();
                }
            }
            Utils.Log(String.Format("End of RefreshDataEvent: {0}", sw.ElapsedMilliseconds));
        }

        /// <summary>
        /// The high nibble of Type is a one-based phase number: Type 0x23 gives phase 2, which
        /// reads SelectedPhases[1]. A high nibble of 0 gives index -1 and throws.
        /// </summary>
        public bool PhaseCheck(VoltageEventDoc voltageEvent)
        {
            int phaseType = (voltageEvent.Type & 0xF0) >> 4;
            return ParamEvent.SelectedPhases[phaseType - 1];
        }

        /// <summary>
        /// The low nibble indexes SelectedVoltages directly from zero: Type 0x23 reads
        /// SelectedVoltages[3]. With seven flags, nibbles 0 to 6 are in range.
        /// </summary>
        public bool TypeCheck(VoltageEventDoc voltageEvent)
        {
            int type = voltageEvent.Type & 0x0F;
            return ParamEvent.SelectedVoltages[type];
        }

        /// <summary>
        /// The event duration is mapped to a Durations value under the current Standard, and that
        /// value indexes the six duration flags.
        /// </summary>
        public bool DurationCheck(VoltageEventDoc voltageEvent)
        {
            Durations duration = Utils.DurationEnumFromTime(voltageEvent.Duration, Standard);
            return ParamEvent.SelectedDurations[(int)duration];
        }

        /// <summary>
        /// Writes the current event list as semicolon-separated text; dates carry milliseconds,
        /// unlike the data export.
        /// </summary>
        private void ExportEventCsv(String fileName)
        {
            StreamWriter writer = new StreamWriter(File.Create(fileName), Encoding.UTF8);
            writer.WriteLine("Date;Phase;Type;Durée (ms);Tension (V)");

            foreach (VisualVoltageEventDoc voltageEvent in ListEvent)
            {
                writer.WriteLine(String.Format("{0};{1};{2};{3};{4}", voltageEvent.Date.ToString("yyyy/MM/dd HH:mm:ss.fff"), voltageEvent.Phase, voltageEvent.Severity, voltageEvent.Duration, voltageEvent.WorstVoltage));
            }
            writer.Close();
        }

        /// <summary>
        /// Serializes ParamEvent to JSON, replacing any existing file content.
        /// </summary>
        private void SaveEventLayout(String fileName)
        {
            Utils.Log("SaveEventLayout with file " + fileName);
            var javaScriptSerializer = new JavaScriptSerializer();
            File.WriteAllText(fileName, javaScriptSerializer.Serialize(ParamEvent));
        }

        /// <summary>
        /// As with LoadDataLayout, read errors reach the caller, while parse, validation and
        /// refresh errors are shown in a message box.
        /// </summary>
        private void LoadEventLayout(String fileName)
        {
            Utils.Log("LoadEventLayout with file " + fileName);
            String jsonText = File.ReadAllText(fileName);
            var jsonSerializer = new JavaScriptSerializer();
            try
            {
                ParamEvent = jsonSerializer.Deserialize<ParamEventDoc>(jsonText);

                if (!ValidateEventLayout())
                {
                    MessageBox.Show("Fichier " + fileName + " corrompu, réinitialisation des paramètres.");
                    InitEventLayout();
                }

                OnPropertyChanged("ParamEvent");
                RefreshDataEvent();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur de chargement du fichier " + fileName + " : \n\n " + ex.Message);
            }
        }

        /// <summary>
        /// Every phase, type and duration is selected by default; the array sizes 3, 7 and 6 are
        /// the ones ValidateEventLayout requires.
        /// </summary>
        private void InitEventLayout()
        {
            ParamEvent = new ParamEventDoc();
            ParamEvent.SelectedPhases = new bool[] { true, true, true };
            ParamEvent.SelectedVoltages = new bool[] { true, true, true, true, true, true, true };
            ParamEvent.SelectedDurations = new bool[] { true, true, true, true, true, true };
        }

        /// <summary>
        /// Only presence and array sizes are checked; the flag values themselves are accepted as
        /// they are.
        /// </summary>
        private bool ValidateEventLayout()
        {
            if (ParamEvent != null &&
                ParamEvent.SelectedPhases != null &&
                ParamEvent.SelectedVoltages != null &&
                ParamEvent.SelectedDurations != null &&
                ParamEvent.SelectedPhases.Count == 3 &&
                ParamEvent.SelectedVoltages.Count == 7 &&
                ParamEvent.SelectedDurations.Count == 6)
            {
                return true;
            }
            return false;
        }




        #endregion Événements

        #region Tendance

        #region Properties
        /// <summary>
        /// Settings for the trend graph, following the same save/load pattern as the data and event
        /// layouts.
        /// </summary>
        public ParamGraphDoc ParamGraph { get; set; }
        #endregion

        #region Commands


        /// <summary>
        /// Asks for a PNG file name and hands it to ExportGraphPng.
        /// </summary>
        public ICommand ClickExportGraph
        {
            get
            {
                if (_exportGraph == null)
                    _exportGraph = new RelayCommand(
                        param => { SaveFileDialog(param, PngExtension, PngFilter, ExportGraphPng); },
                        param => true
                    );
                return _exportGraph;
            }
        }

        /// <summary>
        /// Asks for a graph-layout file name and writes the settings through SaveGraphLayout.
        /// </summary>
        public ICommand ClickSaveGraph
        {
            get
            {
                if (_saveGraph == null)
                    _saveGraph = new RelayCommand(
                        param => { SaveFileDialog(param, GraphExtension, GraphFilter, SaveGraphLayout); },
                        param => true
                    );
                return _saveGraph;
            }
        }

        /// <summary>
        /// Asks for a graph-layout file and loads it through LoadGraphLayout.
        /// </summary>
        public ICommand ClickLoadGraph
        {
            get
            {
                if (_loadGraph == null)
                    _loadGraph = new RelayCommand(
                        param => { LoadFileDialog(param, GraphExtension, GraphFilter, LoadGraphLayout); },
                        param => true
                    );
                return _loadGraph;
            }
        }

        /// <summary>
        /// Opens the graph parameter window through ShowGraphParam.
        /// </summary>
        public ICommand ClickShowGraphParam
        {
            get
            {
                if (_showGraphParam == null)
                    _showGraphParam = new RelayCommand(
                        param => { ShowGraphParam(param); },
                        param => true
                    );
                return _showGraphParam;
            }
        }

        /// <summary>
        /// Redraws the trend graph through RefreshDataGraph.
        /// </summary>
        public ICommand ClickRefreshGraph
        {
            get
            {
                if (_refreshGraph == null)
                    _refreshGraph = new RelayCommand(
                        param => { RefreshDataGraph(); },
                        null
                    );
                return _refreshGraph;
            }
        }

        /// <summary>
        /// Restores the graph's initial zoom through ResetZoomGraph.
        /// </summary>
        public ICommand ClickResetZoomGraph
        {
            get
            {
                if (_resetZoomGraph == null)
                    _resetZoomGraph = new RelayCommand(
                        param => { ResetZoomGraph(); },
                        null
                    );
                return _resetZoomGraph;
            }
        }
        #endregion
        #endregion



        /// <summary>
        /// Series collection shown by the trend chart.
        /// </summary>
        public LiveCharts.SeriesCollection SeriesGraph { get; set; }

        #region Vieux Rapport

        /// <summary>
        /// Adds one report section on unbalance: a requirements table with its conformity result, a
        /// line chart of the value over the period with a threshold line, and a distribution
        /// histogram.
        /// </summary>
        private void BuildDeseqSection(Document doc, DateTime startDate, DateTime endDate)
        {
            Section section = doc.AddSection();


            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(1);
            paragraph.AddFormattedText("Déséquilibre", TextFormat.Bold);
            paragraph.Format.Alignment = ParagraphAlignment.Center;

            Table maintable = section.AddTable();
            maintable.Borders.Width = 1;
            maintable.AddColumn(Unit.FromCentimeter(16));
            maintable.AddColumn(Unit.FromCentimeter(4));

            Row row = maintable.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Shading.Color = Colors.Gray;
            row.Cells[0].AddParagraph("Exigences");
            row.Cells[1].AddParagraph("Résultat");

            // Frames at the standard's resolution, using the same minus-one indexing as
            // RefreshData.
            List<FrameDoc> frames = Data.FramesByType[(int)Standard.Resolution - 1];
            // Linear searches that return -1 when no frame matches; count is the number of frames
            // between them, bounds included.
            int di = frames.FindIndex(item => item.Date >= startDate);
            int df = frames.FindLastIndex(item => item.Date <= endDate);
            int count = df - di + 1;


            row = maintable.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Cells[0].AddParagraph(String.Format("{0}% des mesures inférieures à {1}%", Standard.DeseqQuantityRatio, Standard.DeseqValueRatio));
            // The conformity check receives the same frame list and index bounds that the charts
            // below use.
            AddConformityText(row.Cells[1].AddParagraph(), Conform.CheckDeseq(Data.FramesByType[(int)Standard.Resolution - 1], Standard, di, df));

            Paragraph p = section.AddParagraph();
            p.AddLineBreak();
            p.AddLineBreak();

            Chart chart = section.AddChart(ChartType.Line);
            chart.Width = "20cm";
            chart.Height = "7cm";
            chart.XAxis.Title.Caption = "Evolution du déséquilibre";
            chart.XAxis.MajorTickMark = TickMarkType.None;
            chart.XAxis.LineFormat.Width = 0.75;
            XSeries xTimeSeries = chart.XValues.AddXSeries();


            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.LineFormat.Width = 0.75;
            chart.YAxis.MinimumScale = 0;
            // The top of the axis is the threshold plus 5 %, rounded up to a whole number: a
            // threshold of 2 gives 2.1, then 3.
            chart.YAxis.MaximumScale = (double)Math.Ceiling(Standard.DeseqValueRatio * 1.05m);
            chart.YAxis.MajorTick = 1;
            // The escaped % is printed literally and the value is not multiplied: a DeseqInv of
            // 150 is plotted as 1.5 and labelled "1.5%".
            chart.YAxis.TickLabels.Format = "0.0\\%";

            // The line is drawn when more than two frames fall inside the window.
            if (count > 2 && di != -1)
            {
                Series series = chart.SeriesCollection.AddSeries();
                series.MarkerStyle = MarkerStyle.None;
                series.LineFormat.DashStyle = DashStyle.Solid;
                series.LineFormat.Color = new Color(237, 28, 36);
                series.Name = "Déséquilibre";

                if (di != -1 && df != -1)
                {
                    for (int i = di; i <= df; i++)
                    {
                        series.Add(frames[i].OtherValues.DeseqInv / 100.0);
                        // With at least five points, only some x positions get a label and the
                        // rest are blank, so labels stay aligned with points. For count 50 the
                        // test is (i + 5) % 10 == 0, labelling i = 5, 15, 25…; i is the absolute
                        // frame index, not its position in the window.
                        if (count >= 5)
                        {
                            if ((i + count / 10) % (count / 5) == 0)
                                xTimeSeries.Add(frames[i].Date.ToString("dd/MM HH:mm:ss") ?? "");
                            else
                                xTimeSeries.AddBlank();
                        }
                        else
                            xTimeSeries.Add(frames[i].Date.ToString("dd/MM HH:mm:ss") ?? "");
                    }
                }



                // Constant series with one point per frame in the window, drawn as a horizontal
                // magenta line at the threshold.
                KeyValuePair<double, Color> threshold = new KeyValuePair<double, Color>((double)Standard.DeseqValueRatio, Colors.Magenta);
                series = chart.SeriesCollection.AddSeries();
                series.Name = "Seuil";
                for (int i = 0; i < count; i++)
                    series.Add(threshold.Key);
                series.MarkerStyle = MarkerStyle.None;
                series.LineFormat.DashStyle = DashStyle.Solid;
                series.LineFormat.Color = threshold.Value;


            }







            p = section.AddParagraph();
            p.AddLineBreak();
            p.AddLineBreak();

            // Second chart: the share of frames falling in each unbalance bin.
            chart = section.AddChart(ChartType.Column2D);

            chart.Width = "20cm";
            chart.Height = "7cm";
            chart.XAxis.Title.Caption = "Distribution du déséquilibre (%)";
            chart.XAxis.MajorTickMark = TickMarkType.None;
            chart.XAxis.LineFormat.Width = 0.75;

            XSeries xValueSeries = chart.XValues.AddXSeries();

            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.LineFormat.Width = 0.5;
            chart.YAxis.TickLabels.Format = "#0%";

            // 100 bins of 10 raw units each, with bin 50 at zero: DeseqInv 123 goes to bin 62 and
            // 499 to bin 99. Values of 500 or more are skipped, and a value below -509 would give
            // a negative index.
            double[] distrByInv = new double[100];

            if (di != -1 && df != -1)
            {
                for (int i = di; i <= df; i++)
                {
                    FrameDoc frame = frames[i];
                    if (frame.OtherValues.DeseqInv < 500)
                    {
                        int x = frame.OtherValues.DeseqInv / 10 + 50;
                        distrByInv[x]++;
                    }
                }

                for (int i = 0; i < 100; i++)
                {
                    // Each bin becomes a fraction of all frames in the window, skipped ones
                    // included, so the bins can sum to less than 1. With "#0%" on the axis, 10 of
                    // 40 frames shows as "25%".
                    distrByInv[i] /= count;
                }
            }

            Series distr = chart.SeriesCollection.AddSeries();
            for (int i = 0; i < distrByInv.Length; i++)
            {
                distr.Add(distrByInv[i]);
                if (i % 10 == 0)
                {
                    // Every tenth bin is labelled with its whole-percent value: bin 50 reads "0%"
                    // and bin 60 reads "1%".
                    xValueSeries.Add(String.Format("{0}%", i / 10 - 5));
                }
                else
                {
                    xValueSeries.AddBlank();
                }
            }

            distr.MarkerStyle = MarkerStyle.None;
        }
        #endregion Vieux Rapport
    }
}
