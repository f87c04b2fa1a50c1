/*
 * Holds the main window's parts, the label, unit and axis tables, and runs the campaign.
 * InitCampagne sets the default frame type and the conformity settings and loads their standard.
 * The open-file command reads a recording through DataDoc.FromStream, sets the common and
 * conformity windows from its first and last frames, builds the TCFM list and refreshes the table,
 * the events and the chart. FindFirstIndex and FindLastIndex turn a date window into inclusive
 * indexes of a date-sorted list, the form the Conform checks take; EncodeVisual and ExportTCFMCsv
 * write a control as PNG and the TCFM list as CSV.
 */
using Aquarel_plus.Documents;
using Aquarel_plus.Pages;
using DordaLio.Utils;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Aquarel_plus.ViewModels
{
    /// <summary>
    /// The campaign: the window's parts, the lists of values, the file dialogs, the opened
    /// recording with its common window, and the TCFM list.
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        #region Fenêtre

        /// <summary>
        /// The main window sets the window, both grids and the chart in its constructor; the file
        /// dialogs use MainWindow as their owner.
        /// </summary>
        public Window MainWindow { get; set; }
        public DataGrid DataGrid { get; set; }
        public DataGrid EventGrid { get; set; }
        public CartesianChart ChartGraph { get; set; }
        public DataParamWindow DataParam { get; set; }
        public EventParamWindow EventParam { get; set; }
        public GraphParamWindow GraphParam { get; set; }

        /// <summary>
        /// The user's folder of the program: default layouts and contacts.
        /// </summary>
        public String BaseFolder { get; set; }

        public String CsvExtension { get; } = ".csv";
        public String CsvFilter { get; } = "Fichiers CSV (*.csv)|*.csv|Tous les fichiers(*.*)|*";
        public String PngExtension { get; } = ".png";
        public String PngFilter { get; } = "Images PNG (*.png)|*.png|Tous les fichiers(*.*)|*";
        public String DataExtension { get; set; }
        public String DataFilter { get; set; }
        public String EventExtension { get; set; }
        public String EventFilter { get; set; }
        public String GraphExtension { get; set; }
        public String GraphFilter { get; set; }

        /// <summary>
        /// Commands are built on the first read of their property, as ClickOpenFile shows, and then
        /// reused.
        /// </summary>
        private ICommand _exportData, _saveData, _loadData, _showDataParam, _refreshData;
        private ICommand _exportEvent, _saveEvent, _loadEvent, _showEventParam, _refreshEvent;
        private ICommand _exportGraph, _saveGraph, _loadGraph, _showGraphParam, _refreshGraph, _resetZoomGraph;
        private ICommand _exportTCFM, _openFile, _loadStandard, _exportConform;

        /// <summary>
        /// Asks for a file to write, then hands its path to action.
        /// </summary>
        private void SaveFileDialog(object param, String extension, String filter, Action<String> action)
        {
            // The dialogs open in BaseFolder.
            var dialog = new Microsoft.Win32.SaveFileDialog { DefaultExt = extension, Filter = filter, InitialDirectory = BaseFolder };
            // ShowDialog returns true only when the user confirms; cancelling or closing runs
            // nothing.
            if (dialog.ShowDialog(MainWindow) == true)
                action(dialog.FileName);
        }

        /// <summary>
        /// Asks for a file to read, then hands its path to action.
        /// </summary>
        private void LoadFileDialog(object param, String extension, String filter, Action<String> action)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { DefaultExt = extension, Filter = filter, InitialDirectory = BaseFolder };
            if (dialog.ShowDialog(MainWindow) == true)
                action(dialog.FileName);
        }

        #endregion

        #region Valeurs

        // Labels and units of the values, in the order of FrameInfoGraph and OtherInfoGraph.
        public List<String> FrameInfoList { get; } = new List<String> { "Tension min", "Tension moyenne", "Tension max",
            "Tension fondamentale", "Courant min", "Courant moyen", "Courant max", "Courant fondamental", "Angle de phase",
            "Cos phi", "THD tension", "THD courant", "Puissance apparente", "Puissance active", "Puissance réactive",
            "Energie apparente", "Energie active", "Energie réactive" }
            .Concat(Enumerable.Range(2, 31).Select(h => "Harmonique U" + h))
            .Concat(Enumerable.Range(2, 31).Select(h => "Harmonique I" + h)).ToList();
        /// <summary>
        /// 18 units, then 62 "%" for the two runs of 31 harmonics (2 to 32), so unit v matches
        /// label v of FrameInfoList, 80 entries each; OtherUnitList matches OtherInfoList the same
        /// way, 10 each.
        /// </summary>
        public List<String> FrameUnitList { get; } = new List<String> { "V", "V", "V", "V", "A", "A", "A", "A", "°", "", "%", "%",
            "VA", "W", "var", "VAh", "Wh", "varh" }.Concat(Enumerable.Repeat("%", 62)).ToList();
        public List<String> OtherInfoList { get; } = new List<String> { "Puissance apparente totale", "Puissance active totale",
            "Puissance réactive totale", "Energie apparente totale", "Energie active totale", "Energie réactive totale",
            "Fréquence", "Cos phi total", "Déséquilibre homopolaire", "Déséquilibre inverse" };
        public List<String> OtherUnitList { get; } = new List<String> { "VA", "W", "var", "VAh", "Wh", "varh", "Hz", "", "%", "%" };
        /// <summary>
        /// Entry i names phase i; the entry at Phases.other heads the other values in the parameter
        /// windows.
        /// </summary>
        public List<String> PhaseList { get; } = new List<String> { "L1", "L2", "L3", "Autre" };

        // The Y axes of the chart, the smallest span of each, and the axis of each value: the
        // frame values, then the other values.
        public List<String> AxisNames { get; } = new List<String> { "Tension (V)", "Courant (A)", "Angle (°)", "Cos phi",
            "Déséquilibre (%)", "THD (%)", "Puissance apparente (VA)", "Puissance active (W)", "Puissance réactive (var)",
            "Energie", "Harmoniques (%)", "Fréquence (Hz)" };
        /// <summary>
        /// One minimum span per entry of AxisNames, in the same order, e.g. 0.2 Hz for the
        /// frequency axis.
        /// </summary>
        public double[] AxisMinRange { get; } = { 2, 1, 10, 0.1, 1, 1, 10, 10, 10, 10, 1, 0.2 };
        /// <summary>
        /// 90 entries: frame value v at index v, other value v at 80 + v. Example: "THD tension"
        /// (frame value 10) goes to axis 5, "THD (%)"; "Fréquence" (other value 6, index 86) to
        /// axis 11, "Fréquence (Hz)".
        /// </summary>
        public int[] FrameAxisIdxList { get; } = new[] { 0, 0, 0, 0, 1, 1, 1, 1, 2, 3, 5, 5, 6, 7, 8, 9, 9, 9 }
            .Concat(Enumerable.Repeat(10, 62))
            .Concat(new[] { 6, 7, 8, 9, 9, 9, 11, 3, 4, 4 }).ToArray();

        public const int SeriesCount = 20;
        public List<KeyValuePair<DateTime, double>> ScrapObjectList { get; set; }

        public Pool<DataEntry> DataPool { get; set; }
        public List<String> DataBindingNames { get; set; }
        public DataGridTextColumn DateColumn { get; set; }
        public List<DataGridTextColumn> AllColumns { get; set; }

        #endregion

        #region Campagne

        // The common window of the data table, the event list and the chart.
        public DateTime StartDateCommon { get; set; }
        /// <summary>
        /// Date and time are separate properties; OpenFile sets both of a pair from the same
        /// DateTime.
        /// </summary>
        public DateTime StartTimeCommon { get; set; }
        public DateTime EndDateCommon { get; set; }
        public DateTime EndTimeCommon { get; set; }
        public FrameType SelectedFrameTypeCommon { get; set; }

        public ICommand ClickOpenFile
        {
            get
            {
                // Built once and always enabled; the dialog has no default extension and lists all
                // files, and OpenFile receives the chosen path.
                if (_openFile == null)
                    _openFile = new RelayCommand(
                        param => { LoadFileDialog(param, String.Empty, "Tous les fichiers(*.*)|*", OpenFile); },
                        param => true
                    );
                return _openFile;
            }
        }

        /// <summary>
        /// Creates the conformity settings, loads their standard and starts an empty TCFM list.
        /// </summary>
        public void InitCampagne()
        {
            // The notification lets bound controls show the default frame type.
            SelectedFrameTypeCommon = FrameType.Avg10min;
            OnPropertyChanged("SelectedFrameTypeCommon");
            ListTCFM = new List<VisualTCFMEventDoc>();

            ParamConform = new ParamConformDoc();
            // Five flags, all set, so every page is selected by default.
            ParamConform.SelectedPages = new bool[] { true, true, true, true, true };
            // Both contact files sit in BaseFolder, which must be set before this call.
            ParamConform.ContactFrom = BaseFolder + "/emetteur.json";
            ParamConform.ContactTo = BaseFolder + "/destinataire.json";
            // The standard comes from the Standards folder beside the program and is loaded at
            // once.
            ParamConform.StandardPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Standards", "EN50160.json");
            OnPropertyChanged("ParamConform");
            LoadStandard(ParamConform.StandardPath);
        }

        private void OpenFile(String fileName)
        {
            Utils.Log("OpenFile with file " + fileName);
            try
            {
                DataDoc data;
                // The reader, and the file with it, is closed before the data is used, even when
                // reading throws.
                using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
                {
                    data = DataDoc.FromStream(reader);
                }
                // A null result means the file holds too few measures; nothing is changed.
                if (data == null)
                {
                    MessageBox.Show("Fichier " + fileName + " trop court : il ne contient pas assez de mesures.");
                    return;
                }
                data.Name = Path.GetFileName(fileName);
                Data = data;

                // The window runs from the first to the last frame. The end time keeps only hours
                // and minutes, so it is taken one minute later to keep the last frame.
                List<FrameDoc> frames = Data.FramesByType[0];
                // An empty list of frames throws here and ends in the catch's message box.
                DateTime first = frames[0].Date;
                DateTime last = frames[frames.Count - 1].Date;
                StartDateCommon = first.Date;
                StartTimeCommon = first;
                // Example: a last frame at 23:59:30 gives an end time of 00:00:30, and the end
                // date moves to the next day with it, so date and time agree.
                EndDateCommon = last.AddMinutes(1).Date;
                EndTimeCommon = last.AddMinutes(1);
                // The conformity window ends exactly at the last frame, without the extra minute.
                StartDateConform = first;
                EndDateConform = last;

                // Each TCFM becomes an event numbered from 1 with a single detail; e.g.
                // WorstVoltage 2350 gives a rate of 23.50.
                ListTCFM = Data.TCFM.Select((tcfm, i) => new VisualTCFMEventDoc
                {
                    Index = i + 1,
                    Type = "TCFM",
                    Date = tcfm.Date,
                    Details = new List<VisualTCFMDetailDoc>
                    {
                        new VisualTCFMDetailDoc { Num = 1, Rate = tcfm.WorstVoltage / 100m, Width = tcfm.Duration }
                    }
                }).ToList();

                // One notification per property changed above, so the bindings reread them before
                // the refreshes.
                foreach (String name in new[] { "Data", "StartDateCommon", "StartTimeCommon", "EndDateCommon", "EndTimeCommon",
                    "StartDateConform", "EndDateConform", "ListTCFM" })
                {
                    OnPropertyChanged(name);
                }

                // The refreshes run only after Data and both windows are set.
                RefreshData();
                RefreshDataEvent();
                RefreshDataGraph();
            }
            catch (Exception ex)
            {
                // Any exception from reading, setting the windows or refreshing is shown here
                // instead of leaving the handler.
                MessageBox.Show("Erreur de chargement du fichier " + fileName + " : \n\n " + ex.Message);
            }
        }

        /// <summary>
        /// First index dated at or after date, in a list sorted by date (Count when none).
        /// </summary>
        private static int FindFirstIndex<T>(List<T> list, DateTime date) where T : IDateDoc
        {
            // Lower bound. Example with dates 10:00, 10:10, 10:20: 10:05 gives 1, 10:10 gives 1,
            // and 10:30 gives 3, the Count.
            int low = 0, high = list.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (list[middle].Date < date)
                    low = middle + 1;
                else
                    high = middle;
            }
            return low;
        }

        /// <summary>
        /// Last index dated at or before date, in a list sorted by date (-1 when none).
        /// </summary>
        private static int FindLastIndex<T>(List<T> list, DateTime date) where T : IDateDoc
        {
            // Upper bound minus one. Same dates: 10:05 gives 0, 10:10 gives 1, and 09:00 gives -1.
            int low = 0, high = list.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (list[middle].Date <= date)
                    low = middle + 1;
                else
                    high = middle;
            }
            return low - 1;
        }

        #endregion

        #region Tendance et TCFM

        private void EncodeVisual(FrameworkElement visual, String fileName)
        {
            // The size is the control's laid-out size cut to whole pixels; at 96 dpi one pixel is
            // one device-independent unit.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)visual.ActualWidth, (int)visual.ActualHeight, 96, 96,
                System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // File.Create replaces an existing file of that name.
            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        private void ExportTCFMCsv(String fileName)
        {
            // Encoding.UTF8 writes a byte order mark at the start of the file.
            StreamWriter writer = new StreamWriter(File.Create(fileName), Encoding.UTF8);
            writer.WriteLine("Index;Date;Num;Taux;Largeur (ms)");

            foreach (VisualTCFMEventDoc tcfm in ListTCFM)
            {
                foreach (VisualTCFMDetailDoc detail in tcfm.Details)
                {
                    // One row per detail, so an event with n details gives n rows sharing Index
                    // and Date; the rate uses the current culture, and the semicolon keeps a
                    // decimal comma from splitting the field.
                    writer.WriteLine(String.Format("{0};{1};{2};{3};{4}", tcfm.Index, tcfm.Date.ToString("yyyy/MM/dd HH:mm:ss.fff"), detail.Num, detail.Rate, detail.Width));
                }
            }
            // Closing flushes the buffered rows to the file; rows still in the buffer are not
            // written until then.
            writer.Close();
        }

        #endregion
    }
}
