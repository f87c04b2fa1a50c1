/*
 * Drives the main window's time-series chart: InitGraphique builds the chart series and the
 * settings window and then loads or writes a default layout, and RefreshDataGraph fills the chart
 * from frames within the chosen date range. The layout (ParamGraph) holds ten slots, each with an
 * active flag, a phase type, a value and a colour. LoadGraphLayout, SaveGraphLayout,
 * InitGraphLayout and ValidateGraphLayout read, write, reset and check that layout. SeriesGraph is
 * shared state: entries 0 to 9 draw the user slots and entries 10 to 19 draw threshold lines, and
 * each Y axis of ChartGraph is shown only when a drawn slot uses it. The file also exports the
 * chart as PNG and offers a command that exports TCFM data to CSV.
 */
using Aquarel_plus;
using Aquarel_plus.Documents;
using Aquarel_plus.Pages;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Geared;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Aquarel_plus.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Builds the series, the settings window and the layout, and must run before any refresh.
        /// RefreshDataGraph indexes SeriesGraph up to entry 19, so SeriesCount has to be at least
        /// 20. The layout is reset to defaults before the default file is checked, so a first run
        /// writes those defaults to disk and a later run replaces them with the saved file.
        /// </summary>
        public void InitGraphique()
        {
            // X is seconds counted from DateTime.MinValue, kept as a double so it can be plotted.
            // For example, two samples taken 90 seconds apart land 90 units apart on the X axis.
            CartesianMapper<KeyValuePair<DateTime, double>> mapper = Mappers.Xy<KeyValuePair<DateTime, double>>()
                .X(p => (double)p.Key.Ticks / TimeSpan.TicksPerSecond)
                .Y(p => p.Value);

            this.SeriesGraph = new SeriesCollection(mapper);

            // All series start empty, with no point markers, a transparent fill and straight
            // segments (smoothness 0). RefreshDataGraph later restyles each one and fills its
            // values.
            for (int i=0;i<SeriesCount;i++)
            {
                SeriesGraph.Add(new GLineSeries
                {
                    Title = "",
                    Values = new GearedValues<KeyValuePair<DateTime, double>>(),
                    PointGeometry = DefaultGeometries.None,
                    Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0)),
                    StrokeThickness = 1,
                    LineSmoothness = 0
                });
            }

            // Only one settings window is created. It receives this view model as its context and
            // is owned by the main window, and ShowGraphParam reuses it.
            this.GraphParam = new GraphParamWindow();
            this.GraphParam.InitWithContext(this);
            this.GraphParam.Owner = MainWindow;

            // Shared buffer that RefreshDataGraph refills for each slot. The capacity of 500 is
            // only a starting size, and the list grows past it when needed.
            ScrapObjectList = new List<KeyValuePair<DateTime, double>>(500);

            InitGraphLayout();
            OnPropertyChanged("ParamGraph");

            this.GraphFilter = "Fichiers de disposition (*.gra)|*.gra|Tous les fichiers(*.*)|*";
            this.GraphExtension = ".gra";

            // On a first run the file is missing and the defaults are written to it. When the file
            // exists, LoadGraphLayout replaces the defaults with the saved layout and also
            // triggers RefreshDataGraph, which is why SeriesGraph is built earlier in this method.
            String fileName = this.BaseFolder + "/defaut.gra";
            if (File.Exists(fileName))
            {
                LoadGraphLayout(fileName);
            }
            else
            {
                SaveGraphLayout(fileName);
            }
        }

        /// <summary>
        /// The parameter is ignored. Hiding and then showing the window re-displays the single
        /// instance created in InitGraphique.
        /// </summary>
        private void ShowGraphParam(object param)
        {
            GraphParam.Hide();
            GraphParam.Show();
        }

        /// <summary>
        /// In LiveCharts, NaN limits mean the axis ranges itself from its data, so this clears any
        /// zoom or fixed range. Nothing happens when the chart control has not been assigned yet.
        /// </summary>
        private void ResetZoomGraph()
        {
            if (ChartGraph != null)
            {
                foreach (Axis axeX in ChartGraph.AxisX)
                {
                    axeX.MinValue = double.NaN;
                    axeX.MaxValue = double.NaN;
                }

                foreach (Axis axeY in ChartGraph.AxisY)
                {
                    axeY.MinValue = double.NaN;
                    axeY.MaxValue = double.NaN;
                }
            }
        }

        /// <summary>
        /// Redraws the chart from the current layout and date range. Every axis and series is first
        /// collapsed or hidden. Only the slots and thresholds that get data are then made visible
        /// again. As a result, a threshold whose condition no longer holds stays hidden, even
        /// though its old points are not cleared.
        /// </summary>
        public void RefreshDataGraph()
        {
            // Used only for the timing written to the end log line.
            Stopwatch clock = Stopwatch.StartNew();

            Utils.Log(string.Format("Start of RefreshDataGraph with color {0}", ParamGraph.ColorList[0]));

            OnPropertyChanged("ParamGraph");

            ResetZoomGraph();

            if (ChartGraph != null)
            {
                for (int i = 0; i < AxisNames.Count; i++)
                {
                    ChartGraph.AxisY[i].Visibility = Visibility.Collapsed;
                    ChartGraph.AxisY[i].ShowLabels = false;
                    ChartGraph.AxisY[i].IsEnabled = false;
                    ChartGraph.AxisY[i].IsMerged = true;
                    ChartGraph.AxisY[i].Title = string.Empty;
                }

                for (int i = 0; i < SeriesCount; i++)
                {
                    SeriesGraph[i].Visibility = Visibility.Hidden;
                }
            }

            if (this.Data != null)
            {
                // SelectedFrameTypeCommon counts from 1, while FramesByType is indexed from 0,
                // hence the minus one.
                List<FrameDoc> documents = Data.FramesByType[(int)SelectedFrameTypeCommon - 1];

                // Only hours and minutes of the time pickers are added. For example, a start time
                // of 14:35:20 adds 14 hours and 35 minutes to StartDateCommon, and the 20 seconds
                // are dropped.
                DateTime timeStart = StartDateCommon.AddHours(StartTimeCommon.Hour).AddMinutes(StartTimeCommon.Minute);
                DateTime timeEnd = EndDateCommon.AddHours(EndTimeCommon.Hour).AddMinutes(EndTimeCommon.Minute);
                // Both indexes are inclusive bounds into documents, and the loop below runs from
                // indexStart through indexEnd.
                int indexStart = FindFirstIndex(documents, timeStart);
                int indexEnd = FindLastIndex(documents, timeEnd);
                bool[] usedAxes = new bool[AxisNames.Count];

                // Checks that the range holds at least one frame. For example, indexStart 5 and
                // indexEnd 4 give 4 - 5 + 1 = 0, so nothing is drawn and every axis stays
                // collapsed.
                if (indexEnd - indexStart + 1 > 0)
                {
                    // The dates of the first and last frames become the two end points of every
                    // horizontal threshold line.
                    DateTime firstDateTime = documents.ElementAt(indexStart).Date;
                    DateTime lastDateTime = documents.ElementAt(indexEnd).Date;

                    int index;
                    // The layout always has ten user slots, and slot N is drawn by SeriesGraph
                    // entry N.
                    for (index = 0; index < 10; index++)
                    {
                        LineSeries currSeries = (LineSeries)SeriesGraph[index];
                        if (ParamGraph.ActiveList[index])
                        {
                            int valueIndex = ParamGraph.ValueList[index];
                            string strInfo = FrameInfoList[ParamGraph.ValueList[index]];
                            string unitName = FrameUnitList[ParamGraph.ValueList[index]];

                            // Values of the other type come from their own enum and their own
                            // label lists. Offsetting by FrameInfoGraphEnumLength lets
                            // FrameAxisIdxList hold the frame values first and the other values
                            // after them. For example, other value 2 reads entry
                            // FrameInfoGraphEnumLength + 2.
                            if (ParamGraph.TypeList[index] == (int)Phases.other)
                            {
                                strInfo = OtherInfoList[ParamGraph.ValueList[index]];
                                unitName = OtherUnitList[ParamGraph.ValueList[index]];
                                valueIndex += Utils.FrameInfoGraphEnumLength;
                            }

                            currSeries.Stroke = new SolidColorBrush(ParamGraph.ColorList[index]);
                            currSeries.Visibility = Visibility.Visible;
                            currSeries.Title = "(" + PhaseList[ParamGraph.TypeList[index]] + ") " + strInfo;
                            currSeries.Values.Clear();
                            currSeries.PointGeometry = DefaultGeometries.None;
                                // unitName is declared inside the loop body, so each series'
                                // tooltip captures its own unit rather than the unit of the last
                                // slot.
                                currSeries.LabelPoint = delegate(ChartPoint e)
                                {
                                    return e.Y.ToString() + " " + unitName;
                                };

                            // usedAxes records which Y axes carry data. It decides both which
                            // threshold groups are drawn and which axes are shown at the end.
                            int axis = FrameAxisIdxList[valueIndex];
                            currSeries.ScalesYAt = axis;
                            usedAxes[axis] = true;

                            // Cleared for each slot so that points from the previous slot are not
                            // added to this series.
                            ScrapObjectList.Clear();
                            for (int i = indexStart; i <= indexEnd; i++)
                            {
                                if (ParamGraph.TypeList[index] == (int)Phases.other)
                                {
                                    ScrapObjectList.Add(new KeyValuePair<DateTime, double>(documents.ElementAt(i).Date,
                                        (double)documents.ElementAt(i).OtherValues.GetInfoGraph((OtherInfoGraph)ParamGraph.ValueList[index])));
                                }
                                else
                                {
                                    PhaseFrameDoc phaseInfo = documents.ElementAt(i).GetPhase((Phases)ParamGraph.TypeList[index]);
                                    ScrapObjectList.Add(new KeyValuePair<DateTime, double>(documents.ElementAt(i).Date,
                                        (double)phaseInfo.GetInfoGraph((FrameInfoGraph)ParamGraph.ValueList[index])));
                                }
                            }

                            // A single sample gives no line segment to draw. So it gets a square
                            // marker, plus NaN neighbours one second before and after it, which
                            // give the X axis a span around the point.
                            if (ScrapObjectList.Count == 1)
                            {
                                ScrapObjectList.Add(new KeyValuePair<DateTime, double>(ScrapObjectList[0].Key.AddSeconds(1), double.NaN));
                                ScrapObjectList.Add(new KeyValuePair<DateTime, double>(ScrapObjectList[0].Key.AddSeconds(-1), double.NaN));
                                currSeries.PointGeometry = DefaultGeometries.Square;
                            }

                            (currSeries.Values as GearedValues<KeyValuePair<DateTime, double>>).AddRange(ScrapObjectList);
                        }
                    }

                    // Threshold series are filled only when thresholds are switched on, and each
                    // group also depends on what is plotted. Because every series was hidden at
                    // the start, an unused group stays invisible.
                    if (ParamGraph.IsThresholdActive)
                    {
                        // Series 10 to 13 never set ScalesYAt, so they stay on the first Y axis
                        // (the LiveCharts default). That is the axis usedAxes[0] refers to.
                        if (usedAxes[0])
                        {
                            LineSeries serieThreshold1 = (LineSeries)SeriesGraph[10];
                            serieThreshold1.Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                            serieThreshold1.Visibility = Visibility.Visible;
                            serieThreshold1.Title = "Seuil tension 1";
                            serieThreshold1.Values.Clear();
                            serieThreshold1.StrokeDashArray = new DoubleCollection() { 2 };
                            var valuesThreshold1 = serieThreshold1.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            // The ratios are signed percentage offsets from the nominal voltage,
                            // and the cast makes the division by 100 keep fractions. For example,
                            // Voltage 230 with a ratio of -5 gives 230 * 95 = 21850, and 21850 /
                            // 100 = 218.5.
                            double limit1 = (double)(Standard.Voltage * (100 + Standard.VoltageLowRatio1)) / 100;
                            valuesThreshold1.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit1));
                            valuesThreshold1.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit1));

                            LineSeries serieThreshold2 = (LineSeries)SeriesGraph[11];
                            serieThreshold2.Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                            serieThreshold2.Visibility = Visibility.Visible;
                            serieThreshold2.Title = "Seuil tension 2";
                            serieThreshold2.Values.Clear();
                            serieThreshold2.StrokeDashArray = new DoubleCollection() { 2 };
                            var valuesThreshold2 = serieThreshold2.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            limit1 = (double)(Standard.Voltage * (100 + Standard.VoltageHighRatio1)) / 100;
                            valuesThreshold2.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit1));
                            valuesThreshold2.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit1));

                            // The second pair of voltage limits uses the LowRatio2/HighRatio2
                            // offsets and is drawn green with longer dashes (4), so it can be told
                            // apart from the red first pair.
                            LineSeries serieThreshold3 = (LineSeries)SeriesGraph[12];
                            serieThreshold3.Stroke = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                            serieThreshold3.Visibility = Visibility.Visible;
                            serieThreshold3.Title = "Seuil tension 3";
                            serieThreshold3.Values.Clear();
                            serieThreshold3.StrokeDashArray = new DoubleCollection() { 4 };
                            var valuesThreshold3 = serieThreshold3.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            double limit2 = (double)(Standard.Voltage * (100 + Standard.VoltageLowRatio2)) / 100;
                            valuesThreshold3.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit2));
                            valuesThreshold3.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit2));

                            LineSeries serieThreshold4 = (LineSeries)SeriesGraph[13];
                            serieThreshold4.Stroke = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                            serieThreshold4.Visibility = Visibility.Visible;
                            serieThreshold4.Title = "Seuil tension 4";
                            serieThreshold4.Values.Clear();
                            serieThreshold4.StrokeDashArray = new DoubleCollection() { 4 };
                            var valuesThreshold4 = serieThreshold4.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            limit2 = (double)(Standard.Voltage * (100 + Standard.VoltageHighRatio2)) / 100;
                            valuesThreshold4.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit2));
                            valuesThreshold4.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit2));
                        }

                        // The THD limit is shown if any active slot selects THDVoltage, and it
                        // uses that value's axis.
                        bool ratioCurve = false;
                        for (int i = 0; i < 10; i++)
                        {
                            if (ParamGraph.ValueList[i] == (int)FrameInfoGraph.THDVoltage && ParamGraph.ActiveList[i])
                            {
                                ratioCurve = true;
                            }
                        }
                        if (ratioCurve)
                        {
                            LineSeries serieThreshold1 = (LineSeries)SeriesGraph[14];
                            serieThreshold1.Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                            serieThreshold1.Visibility = Visibility.Visible;
                            serieThreshold1.Title = "Seuil THD";
                            serieThreshold1.Values.Clear();
                            serieThreshold1.ScalesYAt = FrameAxisIdxList[(int)FrameInfoGraph.THDVoltage];
                            serieThreshold1.StrokeDashArray = new DoubleCollection() { 2 };
                            var valuesThreshold1 = serieThreshold1.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            // The THD limit is drawn as the raw DistoErrorRatio value, with no
                            // nominal base and no percentage scaling.
                            double limit1 = (double)Standard.DistoErrorRatio;
                            valuesThreshold1.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit1));
                            valuesThreshold1.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit1));
                        }

                        // Frequency uses the fixed axis 11, so AxisNames needs at least 12 entries
                        // for usedAxes[11] to exist.
                        if (usedAxes[11])
                        {
                            LineSeries serieThreshold1 = (LineSeries)SeriesGraph[15];
                            serieThreshold1.Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                            serieThreshold1.Visibility = Visibility.Visible;
                            serieThreshold1.Title = "Seuil fréquence 1";
                            serieThreshold1.Values.Clear();
                            serieThreshold1.StrokeDashArray = new DoubleCollection() { 2 };
                            serieThreshold1.ScalesYAt = 11;
                            var valuesThreshold1 = serieThreshold1.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            // Uses the same percentage formula as the voltage limits. For example,
                            // Frequency 50 with a ratio of 1 gives 50 * 101 / 100 = 50.5.
                            double limit1 = (double)(Standard.Frequency * (100 + Standard.FreqLowRatio1)) / 100;
                            valuesThreshold1.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit1));
                            valuesThreshold1.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit1));

                            LineSeries serieThreshold2 = (LineSeries)SeriesGraph[16];
                            serieThreshold2.Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                            serieThreshold2.Visibility = Visibility.Visible;
                            serieThreshold2.Title = "Seuil fréquence 2";
                            serieThreshold2.Values.Clear();
                            serieThreshold2.StrokeDashArray = new DoubleCollection() { 2 };
                            serieThreshold2.ScalesYAt = 11;
                            var valuesThreshold2 = serieThreshold2.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            limit1 = (double)(Standard.Frequency * (100 + Standard.FreqHighRatio1)) / 100;
                            valuesThreshold2.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit1));
                            valuesThreshold2.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit1));

                            LineSeries serieThreshold3 = (LineSeries)SeriesGraph[17];
                            serieThreshold3.Stroke = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                            serieThreshold3.Visibility = Visibility.Visible;
                            serieThreshold3.Title = "Seuil fréquence 3";
                            serieThreshold3.Values.Clear();
                            serieThreshold3.StrokeDashArray = new DoubleCollection() { 4 };
                            serieThreshold3.ScalesYAt = 11;
                            var valuesThreshold3 = serieThreshold3.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            double limit2 = (double)(Standard.Frequency * (100 + Standard.FreqLowRatio2)) / 100;
                            valuesThreshold3.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit2));
                            valuesThreshold3.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit2));

                            LineSeries serieThreshold4 = (LineSeries)SeriesGraph[18];
                            serieThreshold4.Stroke = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                            serieThreshold4.Visibility = Visibility.Visible;
                            serieThreshold4.Title = "Seuil fréquence 4";
                            serieThreshold4.Values.Clear();
                            serieThreshold4.StrokeDashArray = new DoubleCollection() { 4 };
                            serieThreshold4.ScalesYAt = 11;
                            var valuesThreshold4 = serieThreshold4.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            limit2 = (double)(Standard.Frequency * (100 + Standard.FreqHighRatio2)) / 100;
                            valuesThreshold4.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit2));
                            valuesThreshold4.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit2));
                        }

                        // Unlike the THD check, this one also requires the slot's type to be the
                        // other type. DeseqInv and DeseqHomo are OtherInfoGraph values, so a phase
                        // slot holding the same number must not match.
                        bool deseqCurve = false;
                        for (int i = 0; i < 10; i++)
                        {
                            if ((ParamGraph.ValueList[i] == (int)OtherInfoGraph.DeseqInv || ParamGraph.ValueList[i] == (int)OtherInfoGraph.DeseqHomo)
                                && ParamGraph.TypeList[i] == (int)Phases.other && ParamGraph.ActiveList[i])
                            {
                                deseqCurve = true;
                            }
                        }
                        if (deseqCurve)
                        {
                            LineSeries serieThreshold1 = (LineSeries)SeriesGraph[19];
                            serieThreshold1.Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                            serieThreshold1.Visibility = Visibility.Visible;
                            serieThreshold1.Title = "Seuil Désequilibre";
                            serieThreshold1.Values.Clear();
                            serieThreshold1.StrokeDashArray = new DoubleCollection() { 2 };
                            // The imbalance limit is fixed to axis 4 rather than looked up through
                            // FrameAxisIdxList.
                            serieThreshold1.ScalesYAt = 4;
                            var valuesThreshold1 = serieThreshold1.Values as GearedValues<KeyValuePair<DateTime, double>>;
                            double limit1 = (double)Standard.DeseqValueRatio;
                            valuesThreshold1.Add(new KeyValuePair<DateTime, double>(firstDateTime, limit1));
                            valuesThreshold1.Add(new KeyValuePair<DateTime, double>(lastDateTime, limit1));
                        }
                    }

                    // This first forced update lets ActualMinValue and ActualMaxValue reflect the
                    // new data before the axes are adjusted below.
                    ChartGraph.Update(false, true);
                    for (int i = 0; i < AxisNames.Count; i++)
                    {
                        if (usedAxes[i])
                        {
                            Axis yAxis = ChartGraph.AxisY[i];
                            yAxis.Visibility = Visibility.Visible;
                            yAxis.ShowLabels = true;
                            yAxis.IsEnabled = true;
                            yAxis.IsMerged = false;
                            yAxis.Title = AxisNames[i];
                            // recompute range to allow step below one
                            double min = yAxis.ActualMinValue;
                            double max = yAxis.ActualMaxValue;
                            // A narrow data span is widened to at least AxisMinRange[i] around its
                            // midpoint. For example, min 229.8, max 230.2 and range 2 give
                            // MinValue (460 - 2) / 2 = 229 and MaxValue (460 + 2) / 2 = 231.
                            double range = AxisMinRange[i];
                            if (max - min < range)
                            {
                                yAxis.MinValue = (max + min - range) / 2.0;
                                yAxis.MaxValue = (max + min + range) / 2.0;
                            }
                        }
                    }
                    // This second update applies the axis visibility, titles and widened ranges
                    // set in the loop above.
                    ChartGraph.Update(false, true);
                }
            }

            Utils.Log(string.Format("End of RefreshDataGraph: {0}", clock.ElapsedMilliseconds));
    }

        /// <summary>
        /// Passes the chart control and the target path to EncodeVisual, which writes the image.
        /// </summary>
        public void ExportGraphPng(String fileName)
        {
            EncodeVisual(ChartGraph, fileName);
        }

        public List<VisualTCFMEventDoc> ListTCFM { get; set; }
        public List<VisualTCFMDetailDoc> ListTCFMDetail { get; set; }
        public ParamTCFMDoc ParamTCFM { get; set; }

        /// <summary>
        /// Writes the whole ParamGraph as JSON and overwrites any existing file. Write errors are
        /// not caught here, so they reach the caller.
        /// </summary>
        private void SaveGraphLayout(String fileName)
        {
            Utils.Log("SaveGraphLayout with file " + fileName);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            File.WriteAllText(fileName, serializer.Serialize(this.ParamGraph));
        }

        /// <summary>
        /// Replaces the layout with the file's content, shows a message when the file cannot be
        /// used, and ends with a full chart refresh.
        /// </summary>
        private void LoadGraphLayout(String fileName)
        {
            Utils.Log("LoadGraphLayout with file " + fileName);
            // The read happens outside the try block, so a missing or unreadable file throws to
            // the caller instead of showing the message box.
            string sContent = File.ReadAllText(fileName);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            try
            {
                // If deserialization throws, this assignment never happens and the previous layout
                // stays in place.
                ParamGraph = serializer.Deserialize<ParamGraphDoc>(sContent);
                if (!ValidateGraphLayout())
                {
                    MessageBox.Show("Fichier " + fileName + " corrompu, réinitialisation des paramètres.");
                    InitGraphLayout();
                }
                OnPropertyChanged("ParamGraph");
                // The refresh runs inside the try block, so an exception thrown while drawing is
                // also reported as a load error for this file.
                RefreshDataGraph();
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur de chargement du fichier " + fileName + " : \n\n " + e.Message);
            }
        }

        /// <summary>
        /// Default layout: three active slots showing average voltage on phases A, B and C, each in
        /// its own colour.
        /// </summary>
        private void InitGraphLayout()
        {
            this.ParamGraph = new ParamGraphDoc();
            this.ParamGraph.ActiveList = new bool[10];
            this.ParamGraph.TypeList = new int[10];
            this.ParamGraph.ValueList = new int[10];
            this.ParamGraph.ColorList = new System.Windows.Media.Color[10];

            this.ParamGraph.ActiveList[0] = true;
            this.ParamGraph.TypeList[0] = (int)Phases.A; this.ParamGraph.ValueList[0] = (int)FrameInfoGraph.AvgVoltage; this.ParamGraph.ColorList[0] = Color.FromRgb(237, 28, 36);

            this.ParamGraph.ActiveList[1] = true;
            this.ParamGraph.TypeList[1] = (int)Phases.B; this.ParamGraph.ValueList[1] = (int)FrameInfoGraph.AvgVoltage; this.ParamGraph.ColorList[1] = Color.FromRgb(34, 177, 76);

            this.ParamGraph.ActiveList[2] = true;
            this.ParamGraph.TypeList[2] = (int)Phases.C; this.ParamGraph.ValueList[2] = (int)FrameInfoGraph.AvgVoltage; this.ParamGraph.ColorList[2] = Color.FromRgb(63, 72, 204);

            // Slots 3 to 9 stay inactive, with type and value left at 0 and a black colour.
            for (int i = 3; i < 10; i++)
            {
                this.ParamGraph.ColorList[i] = Color.FromRgb(0, 0, 0);
            }
        }

        /// <summary>
        /// Accepts a layout only when all four lists are present and each holds exactly ten
        /// entries, since the drawing code indexes slots 0 to 9 directly. The stored type and value
        /// numbers themselves are not checked.
        /// </summary>
        private bool ValidateGraphLayout()
        {
            if (this.ParamGraph != null && this.ParamGraph.ActiveList != null
                && this.ParamGraph.TypeList != null && this.ParamGraph.ValueList != null && this.ParamGraph.ColorList != null
                && this.ParamGraph.ActiveList.Count == 10
                && this.ParamGraph.TypeList.Count == 10 && this.ParamGraph.ValueList.Count == 10 && this.ParamGraph.ColorList.Count == 10)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The command is created on first access and then cached in _exportTCFM. It is always
        /// executable, and it opens a save dialog using the CSV extension and filter, passing
        /// ExportTCFMCsv as the method to run on the chosen path.
        /// </summary>
        public ICommand ClickExportTCFM {
            get
            {
                if (this._exportTCFM == null)
                {
                    this._exportTCFM = new RelayCommand(
                        param => this.SaveFileDialog(param, this.CsvExtension, this.CsvFilter, this.ExportTCFMCsv),
                        param => true
                );
                }

                return this._exportTCFM;
            }
        }
    }
}
