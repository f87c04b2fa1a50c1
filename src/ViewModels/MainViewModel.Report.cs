/*
 * Builds three sections of a MigraDoc report from the measurement data in Data, judged against the
 * limits in Standard: frequency, voltage dips and surges, and voltage harmonics. Each builder
 * appends its own section to the document it is given. Each narrows its source list to the samples
 * dated inside [startDate, endDate], using a first and a last matching position, both inclusive.
 * The frequency section has a conformity table, a line chart of the samples with four threshold
 * lines, and a histogram in 0.1 Hz bins. The event section tallies events per phase into
 * depth-by-duration tables, and the harmonic section reports a percentile of each order per phase.
 * Data and Standard must both be set before any builder runs.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows;

using Aquarel_plus.Documents;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;

using System.Linq;
using System.Windows.Controls;
using MigraDocCore.DocumentObjectModel.Shapes;

using Color = MigraDocCore.DocumentObjectModel.Color;
using Colors = MigraDocCore.DocumentObjectModel.Colors;
using Math = System.Math;
using VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment;

namespace Aquarel_plus.ViewModels
{
    using MigraDoc = MigraDocCore;

    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Measurement source read by all three builders through its Frequencies, Events and
        /// FramesByType lists.
        /// </summary>
        public DataDoc Data { get; set; }
        /// <summary>
        /// Limits, tolerance ratios and class bounds that every builder compares the measurements
        /// with or prints in its headers.
        /// </summary>
        public StandardDoc Standard { get; set; }

        /// <summary>
        /// Adds the frequency section. Two tolerance bands go into a table with their conformity
        /// result. The windowed samples are drawn as a line against the band edges, then counted
        /// into a histogram whose bars are fractions of the window.
        /// </summary>
        private void BuildFrequencySection(Document doc, DateTime startDate, DateTime endDate)
        {
            // create section
            Section section = doc.AddSection();

            // create title
            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.SpaceAfter = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(1);
            paragraph.AddFormattedText("Fréquence", TextFormat.Bold);
            paragraph.Format.Alignment = ParagraphAlignment.Center;

            // tableau
            Table table = section.AddTable();
            table.Borders.Width = 1;
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(16));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(4));

            // header
            var row = table.AddRow();
            row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Shading.Color = Colors.Gray;
            row.Cells[0].AddParagraph("Exigences");
            row.Cells[1].AddParagraph("Résultat");

            // Both bounds are inclusive positions in Frequencies, which is assumed sorted by date.
            // FindIndex returns -1 when nothing matches, and the -1 checks below guard that case.
            // count can then be wrong, but the line chart is then left without series.
            int startIndex = Data.Frequencies.FindIndex(item => item.Key >= startDate);
            int endIndex = Data.Frequencies.FindLastIndex(item => item.Key <= endDate);
            // Number of samples in the window: positions 10 to 109 give 100. It sets the length of
            // each threshold line and divides the histogram tallies.
            int count = endIndex - startIndex + 1;

            row = table.AddRow();
            row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            // Each bound is the nominal frequency shifted by its ratio taken as a percentage of
            // it: with Frequency 50 and a ratio of -1, 50 + (-1 × 50 / 100) = 49.5 Hz.
            decimal low1 = (Standard.Frequency + Standard.FreqLowRatio1 * Standard.Frequency / 100);
            decimal high1 = (Standard.Frequency + Standard.FreqHighRatio1 * Standard.Frequency / 100);
            row.Cells[0].AddParagraph(String.Format("{0}% des mesures entre {1} Hz et {2} Hz", Standard.FreqErrorRatio1, low1, high1));
            // Both bands are checked over the same inclusive window positions that the charts
            // below use.
            AddConformityText(row.Cells[1].AddParagraph(), Conform.CheckFreqThreshold(Data.Frequencies, low1, high1, Standard.FreqErrorRatio1, startIndex, endIndex));

            row = table.AddRow();
            row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            decimal low2 = (Standard.Frequency + Standard.FreqLowRatio2 * Standard.Frequency / 100);
            decimal high2 = (Standard.Frequency + Standard.FreqHighRatio2 * Standard.Frequency / 100);
            row.Cells[0].AddParagraph(String.Format("{0}% des mesures entre {1} Hz et {2} Hz", Standard.FreqErrorRatio2, low2, high2));
            AddConformityText(row.Cells[1].AddParagraph(), Conform.CheckFreqThreshold(Data.Frequencies, low2, high2, Standard.FreqErrorRatio2, startIndex, endIndex));

            // add graph evolution
            Paragraph para = section.AddParagraph();
            para.AddLineBreak();
            para.AddLineBreak();
            Chart chart = section.AddChart(ChartType.Line);
            chart.Width = "20cm";
            chart.Height = "7cm";
            chart.XAxis.Title.Caption = "Evolution de la fréquence";
            chart.XAxis.MajorTickMark = TickMarkType.None;
            chart.XAxis.LineFormat.Width = 0.75;
            XSeries dates = chart.XValues.AddXSeries();
            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.LineFormat.Width = 0.5;
            // The y range pads the widest band by 5% and rounds outward to whole Hz: with a lowest
            // edge of 45 and a highest of 55, 42.75 becomes 42 and 57.75 becomes 58.
            chart.YAxis.MinimumScale = (double)Math.Floor(Math.Min(low1, low2) * 0.95m);
            chart.YAxis.MaximumScale = (double)Math.Ceiling(Math.Max(high1, high2) * 1.05m);
            chart.YAxis.MajorTick = 2;
            chart.YAxis.TickLabels.Format = "#0Hz";
            Series series = chart.SeriesCollection.AddSeries();
            series.Name = "Fréquence";
            if (startIndex != -1 && endIndex != -1)
            {
                // count / 5 aims at about five date labels, and the Max keeps the step at least 1
                // so the modulo never divides by zero. The count / 10 offset moves the labels off
                // the first point: with positions 0 to 99, step 20 and offset 10 label points 10,
                // 30, 50, 70 and 90. Every other point gets a blank label, so the x values stay
                // aligned with the data.
                int labelStep = Math.Max(1, count / 5);
                // Both ends are included, so this plots count points, as many as each threshold
                // series below.
                for (int i = startIndex; i <= endIndex; i++)
                {
                    // Each stored value is divided by 1000 to put it on the Hz scale of the axis
                    // and the threshold lines, the same scale as the histogram's f / 1000 test.
                    series.Add((double)Data.Frequencies[i].Value / 1000);
                    if ((i + (count / 10)) % labelStep ==  0)
                        dates.Add(Data.Frequencies[i].Key.ToString("dd/MM HH:mm:ss") ?? "");
                    else
                        dates.AddBlank();
                }
            }
            series.MarkerStyle = MarkerStyle.None;
            series.LineFormat.DashStyle = DashStyle.Solid;
            series.LineFormat.Color = Colors.Blue;

            // Band edges drawn as flat lines, magenta for the first band and red for the second,
            // low edges first.
            KeyValuePair<double, Color>[] pairs = new KeyValuePair<double, Color>[4]
            {
                new KeyValuePair<double, Color>((double)low1, Colors.Magenta),
                new KeyValuePair<double, Color>((double)low2, Colors.Red),
                new KeyValuePair<double, Color>((double)high1, Colors.Magenta),
                new KeyValuePair<double, Color>((double)high2, Colors.Red),
            };
            for (int j = 0; j < 4; j++)
            {
                series = chart.SeriesCollection.AddSeries();
                // Each line gets count points, so it spans the same x positions as the frequency
                // series.
                for (int i = 0; i < count; i++)
                    series.Add(pairs[j].Key);
                series.MarkerStyle = MarkerStyle.None;
                series.LineFormat.DashStyle = DashStyle.Solid;
                series.LineFormat.Color = pairs[j].Value;
            }
            // A line needs two points: with fewer samples in the window, the chart has no data.
            if (count < 2 || startIndex == -1)
                chart.SeriesCollection.Clear();

            // add distribution
            Paragraph para2 = section.AddParagraph();
            para2.AddLineBreak();
            para2.AddLineBreak();
            chart = section.AddChart(ChartType.Column2D);
            chart.Width = "20cm";
            chart.Height = "7cm";
            chart.XAxis.Title.Caption = "Distribution de la fréquence (Hz)";
            chart.XAxis.MajorTickMark = TickMarkType.None;
            chart.XAxis.LineFormat.Width = 0.75;
            XSeries dist = chart.XValues.AddXSeries();
            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.LineFormat.Width = 0.5;
            chart.YAxis.TickLabels.Format = "#0%";
            // 100 bins, each 0.1 Hz wide, with bin 50 starting at Standard.Frequency. They stay
            // zero when the window has no sample.
            double[] val = new double[100];
            if (startIndex != -1 && endIndex != -1)
            {
                for (int i = startIndex; i <= endIndex; i++)
                {
                    ushort f = Data.Frequencies[i].Value;
                    // The test uses integer division: with Frequency 50 it keeps f / 1000 from 46
                    // to 54, so f from 46000 to 54999. Samples outside are not tallied, yet they
                    // still count in the divisor below.
                    if ((f / 1000 > Standard.Frequency - 5) && (f / 1000 < Standard.Frequency + 5))
                    {
                        // Bin offset from the nominal frequency in tenths of Hz: f = 49870 gives
                        // 498 - 500 = -2, so bin 48, labelled 49.8. Within the range above, index
                        // runs from -40 to 49, so only bins 10 to 99 can receive counts.
                        int index = (f / 100) - (Standard.Frequency * 10);
                        val[index + 50]++;
                    }
                }
                for (int i = 0; i < 100; i++)
                {
                    // Dividing by count turns the tallies into fractions of the window, which the
                    // axis shows as a percentage.
                    val[i] /= count;
                }
            }
            series = chart.SeriesCollection.AddSeries();
            for (int i = 0; i < val.Length; i++)
            {
                series.Add(val[i]);
                // Only every tenth bin is labelled, with its lower edge in Hz. With Frequency 50,
                // bins 0, 10 and so on up to 90 read 45, 46 and so on up to 54, and blanks keep
                // the rest aligned.
                if (i % 10 == 0)
                    dist.Add($"{Standard.Frequency + (i - 50)*0.1}");
                else
                    dist.AddBlank();
            }
            series.MarkerStyle = MarkerStyle.None;
        }

        /// <summary>
        /// Tallies the voltage events dated in the window into two tables: dips by depth and
        /// duration, and surges by level and duration. Each cell shows three counts separated by
        /// slashes, one per phase.
        /// </summary>
        private void BuildEventSection(Document doc, DateTime startDate, DateTime endDate)
        {
            // create section
            Section section = doc.AddSection();

            // create title
            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.SpaceAfter = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(1);
            paragraph.AddFormattedText("Creux de tension et surtensions", TextFormat.Bold);
            paragraph.Format.Alignment = ParagraphAlignment.Center;

            // tableau
            decimal[] v = new decimal[3 * 5 * 5];
            // v holds the dip counts in 75 slots laid out as 15 × depth row + 3 × duration column
            // + phase. s holds the surge counts in 18 slots as 9 × level row + 3 × duration column
            // + phase, and i is reused for the computed slot.
            decimal[] s = new decimal[9 * 2];
            int i = 0;
            int startIndex = Data.Events.FindIndex(item => item.Date >= startDate);
            int endIndex = Data.Events.FindLastIndex(item => item.Date <= endDate);
            if (startIndex != -1 && endIndex != -1)
            {
                for (int c = startIndex; c <= endIndex; c++)
                {
                    VoltageEventDoc item = Data.Events[c];
                    // The low nibble of Type selects the kind. At 2 and above it is a dip whose
                    // depth row is the nibble minus 2, and at 0 or 1 it is a surge whose level row
                    // is the nibble itself. The high nibble is the phase, 1 to 3, shifted below to
                    // 0 to 2.
                    if ((item.Type & 0xF) >= 0x2)
                    {
                        // The result, taken against the thresholds in Standard, is used as the
                        // 0-based duration column.
                        int duration = (int)Utils.DurationEnumFromTime(item.Duration, Standard);
                        // The table has five duration columns: a longer event has none and is
                        // left out.
                        if (duration >= 5)
                            continue;
                        // Example: Type 0x13 with duration column 2 gives 0 + 6 + (3 - 2) × 15 =
                        // 21. The table prints it in depth row 1, fourth cell, as the first of
                        // that cell's three counts. A slot stays inside v only for a low nibble of
                        // 2 to 6 and a high nibble of 1 to 3.
                        i = (item.Type >> 4) - 1;
                        i += duration * 3;
                        i += ((item.Type & 0xF) - 0x2) * 15;
                        v[i] += 1;
                    }
                    else
                    {
                        int duration = (int)Utils.DurationEnumFromTimeSurge(item.Duration, Standard);
                        // The table has three duration columns: a longer event has none and is
                        // left out.
                        if (duration >= 3)
                            continue;
                        // Example: Type 0x21 with duration column 0 gives 1 + 0 + 1 × 9 = 10, the
                        // middle count of the first duration cell in the [120% ; 110%[ row.
                        i = (item.Type >> 4) - 1;
                        i += duration * 3;
                        i += (item.Type & 0xF) * 9;
                        s[i] += 1;
                    }
                }
            }

            // The first column holds the depth label, followed by five equal columns for the
            // duration classes.
            Table table = section.AddTable();
            table.Borders.Width = 1;
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(4));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(3.2));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(3.2));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(3.2));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(3.2));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(3.2));

            // en-tete
            var row = table.AddRow();
            row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Shading.Color = Colors.Gray;
            row.Cells[0].AddParagraph("Durée (ms) / Profondeur (% Un)");
            // Cell k shows duration column k - 1 from v, headed by the half-open range between
            // markers k and k + 1.
            row.Cells[1].AddParagraph($"[{Standard.VoltageDropMarker1} ; {Standard.VoltageDropMarker2}[");
            row.Cells[2].AddParagraph($"[{Standard.VoltageDropMarker2} ; {Standard.VoltageDropMarker3}[");
            row.Cells[3].AddParagraph($"[{Standard.VoltageDropMarker3} ; {Standard.VoltageDropMarker4}[");
            row.Cells[4].AddParagraph($"[{Standard.VoltageDropMarker4} ; {Standard.VoltageDropMarker5}[");
            row.Cells[5].AddParagraph($"[{Standard.VoltageDropMarker5} ; {Standard.VoltageDropMarker6}[");

            // Row c prints depth row c, which holds the dips whose type low nibble is c + 2.
            string[] names = new string[] { "]90% ; 80%]", "]80% ; 70%]", "]70% ; 40%]", "]40% ; 5%]", "< 5%" };
            for (int c = 0; c < 5; c++)
            {
                row = table.AddRow();
                row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.5);
                row.VerticalAlignment = VerticalAlignment.Center;
                row.Cells[0].AddParagraph(names[c]);
                // Each cell prints three consecutive slots of v, the phase counts for one depth
                // row and one duration column.
                row.Cells[1].AddParagraph($"{v[15 * c]} / {v[15 * c + 1]} / {v[15 * c + 2]}");
                row.Cells[2].AddParagraph($"{v[15 * c + 3]} / {v[15 * c + 4]} / {v[15 * c + 5]}");
                row.Cells[3].AddParagraph($"{v[15 * c + 6]} / {v[15 * c + 7]} / {v[15 * c + 8]}");
                row.Cells[4].AddParagraph($"{v[15 * c + 9]} / {v[15 * c + 10]} / {v[15 * c + 11]}");
                row.Cells[5].AddParagraph($"{v[15 * c + 12]} / {v[15 * c + 13]} / {v[15 * c + 14]}");
            }

            Paragraph para = section.AddParagraph();
            para.AddLineBreak();
            para.AddLineBreak();

            table = section.AddTable();
            table.Borders.Width = 1;
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(4));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(5.3));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(5.3));
            table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(5.3));

            // en-tete
            row = table.AddRow();
            row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Shading.Color = Colors.Gray;
            row.Cells[0].AddParagraph("Durée (ms) / Profondeur (% Un)");
            // The surge table has three duration columns, headed by markers 1, 3, 5 and 6, one for
            // each column number that is not skipped.
            row.Cells[1].AddParagraph($"[{Standard.VoltageDropMarker1} ; {Standard.VoltageDropMarker3}[");
            row.Cells[2].AddParagraph($"[{Standard.VoltageDropMarker3} ; {Standard.VoltageDropMarker5}[");
            row.Cells[3].AddParagraph($"[{Standard.VoltageDropMarker5} ; {Standard.VoltageDropMarker6}[");

            row = table.AddRow();
            row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Cells[0].AddParagraph(" > 120%");
            // s[0] to s[8] hold the surges with low nibble 0 and fill this row, and s[9] to s[17]
            // hold those with low nibble 1 and fill the next.
            row.Cells[1].AddParagraph($"{s[0]} / {s[1]} / {s[2]}");
            row.Cells[2].AddParagraph($"{s[3]} / {s[4]} / {s[5]}");
            row.Cells[3].AddParagraph($"{s[6]} / {s[7]} / {s[8]}");
            row = table.AddRow();
            row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Cells[0].AddParagraph("[120% ; 110%[");
            row.Cells[1].AddParagraph($"{s[9]} / {s[10]} / {s[11]}");
            row.Cells[2].AddParagraph($"{s[12]} / {s[13]} / {s[14]}");
            row.Cells[3].AddParagraph($"{s[15]} / {s[16]} / {s[17]}");
        }

        /// <summary>
        /// Reports, for each phase, the HarmErrorRatio percentile of the odd orders 3 to 25, the
        /// even orders 2 to 22 and the total distortion. Each value sits next to its limit from
        /// Standard and is taken over the frames of the configured resolution that are dated in the
        /// window.
        /// </summary>
        private void BuildHarmoSection(Document doc, DateTime startDate, DateTime endDate)
        {
            // create section
            Section section = doc.AddSection();

            // limits[k] is the limit for order k + 2. Slot 24 repeats HarmRatio25 and is the one
            // the H25 row reads.
            decimal[] limits = new decimal[25];
            limits[0] = Standard.HarmRatio2;
            limits[1] = Standard.HarmRatio3;
            limits[2] = Standard.HarmRatio4;
            limits[3] = Standard.HarmRatio5;
            limits[4] = Standard.HarmRatio6;
            limits[5] = Standard.HarmRatio7;
            limits[6] = Standard.HarmRatio8;
            limits[7] = Standard.HarmRatio9;
            limits[8] = Standard.HarmRatio10;
            limits[9] = Standard.HarmRatio11;
            limits[10] = Standard.HarmRatio12;
            limits[11] = Standard.HarmRatio13;
            limits[12] = Standard.HarmRatio14;
            limits[13] = Standard.HarmRatio15;
            limits[14] = Standard.HarmRatio16;
            limits[15] = Standard.HarmRatio17;
            limits[16] = Standard.HarmRatio18;
            limits[17] = Standard.HarmRatio19;
            limits[18] = Standard.HarmRatio20;
            limits[19] = Standard.HarmRatio21;
            limits[20] = Standard.HarmRatio22;
            limits[21] = Standard.HarmRatio23;
            limits[22] = Standard.HarmRatio24;
            limits[23] = Standard.HarmRatio25;
            limits[24] = Standard.HarmRatio25;

            // harm[p × 24 + j] collects every frame's VoltageHarm[j] for phase p (0 = A, 1 = B, 2
            // = C), and the table treats it as order j + 2. dist[p] collects that phase's total
            // distortion.
            List<decimal>[] harm = new List<decimal>[72];
            List< decimal>[] dist = new List<decimal>[3];
            for (int i = 0; i < 72; i++)
            {
                harm[i] = new List<decimal>();
            }
            for (int i = 0; i < 3; i++)
            {
                dist[i] = new List<decimal>();
            }

            // Resolution is used 1-based to pick the frame list, and FindFirstIndex and
            // FindLastIndex give the inclusive window bounds within it.
            var frames = Data.FramesByType[(int)Standard.Resolution-1];
            int startIndex = FindFirstIndex(frames, startDate);
            int endIndex = FindLastIndex(frames, endDate);
            int count = endIndex - startIndex + 1;
            for (int i = startIndex; i <= endIndex; i++)
            {
                for (int j = 0; j < 24; j++)
                    harm[j].Add(frames[i].PhaseA.VoltageHarm[j]);
                dist[0].Add(frames[i].PhaseA.VoltageDistoTotal);

                for (int j = 0; j < 24; j++)
                    harm[j + 24].Add(frames[i].PhaseB.VoltageHarm[j]);
                dist[1].Add(frames[i].PhaseB.VoltageDistoTotal);

                for (int j = 0; j < 24; j++)
                    harm[j + 48].Add(frames[i].PhaseC.VoltageHarm[j]);
                dist[2].Add(frames[i].PhaseC.VoltageDistoTotal);
            }

            // Sorting each list ascending, with one value per frame, is what lets the single rank
            // below act as a percentile.
            for (int i = 0; i < 72; i++)
            {
                harm[i].Sort();
            }
            for (int i = 0; i < 3; i++)
            {
                dist[i].Sort();
            }

            // Rank of the harmonic percentile: the ceiling of count × HarmErrorRatio / 100, minus
            // one, picks the value that HarmErrorRatio percent of the sorted samples stay at or
            // below. Example: 1008 frames with a ratio of 95 gives ceiling(957.6) - 1 = 957. With
            // no frame in range, count is zero or less and the rank negative: the values stay
            // blank and each order is non-conform, as on the first page.
            int index = (int)Decimal.Ceiling(count * Standard.HarmErrorRatio / 100) - 1;
            // Stored values are 100 times the printed percentage. A HarmErrorRatio above 0 and up
            // to 100 keeps the rank between 0 and count - 1.
            Func<List<decimal>, decimal?> valueAt = list => index >= 0 ? list[index] / 100 : (decimal?)null;
            for (int p = 0; p < 3; p++)
            {
                // create title
                Paragraph paragraph = section.AddParagraph();
                paragraph.Format.SpaceBefore = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.3);
                paragraph.Format.SpaceAfter = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.3);
                paragraph.AddFormattedText($"Harmoniques L{p + 1}", TextFormat.Bold);
                paragraph.Format.Alignment = ParagraphAlignment.Center;

                Table table = section.AddTable();
                table.Borders.Width = 1;
                table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(2.5));
                table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(2.5));
                table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(2.5));
                table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(2.5));
                table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(2.5));
                table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(2.5));
                table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(2.5));
                table.AddColumn(MigraDoc.DocumentObjectModel.Unit.FromCentimeter(2.5));

                var row = table.AddRow();
                row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.4);
                row.VerticalAlignment = VerticalAlignment.Center;
                row.Shading.Color = Colors.Gray;
                row.Cells[0].AddParagraph("Harmoniques impaires");
                // MergeRight = 3 makes each heading span its own cell and the three to its right,
                // covering one half of the table.
                row.Cells[0].MergeRight = 3;
                row.Cells[4].AddParagraph("Harmoniques paires");
                row.Cells[4].MergeRight = 3;

                row = table.AddRow();
                row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.4);
                row.VerticalAlignment = VerticalAlignment.Center;
                row.Cells[0].AddParagraph("Ordre");
                row.Cells[1].AddParagraph("Limite");
                row.Cells[2].AddParagraph("Valeur (*)");
                row.Cells[3].AddParagraph("Résultat");
                row.Cells[4].AddParagraph("Ordre");
                row.Cells[5].AddParagraph("Limite");
                row.Cells[6].AddParagraph("Valeur (*)");
                row.Cells[7].AddParagraph("Résultat");
                // This blank paragraph is added to the section after the table object, so it
                // renders below the whole table even though the rows are added later.
                section.AddParagraph().AddLineBreak();

                // Row i pairs odd order 2i + 3 (harm slot 2i + 1) with even order 2i + 2 (harm
                // slot 2i): i = 0 gives H3 and H2, and i = 10 gives H23 and H22.
                for (int i = 0; i < 11; i++)
                {
                    row = table.AddRow();
                    row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.4);
                    row.VerticalAlignment = VerticalAlignment.Center;
                    row.Cells[0].AddParagraph($"H{(i + 1) * 2 + 1}");
                    row.Cells[1].AddParagraph($"{limits[i * 2 + 1]}%");
                    // The format prints two decimals and a literal percent sign. The test is
                    // strict, so a value equal to its limit passes false.
                    row.Cells[2].AddParagraph($"{valueAt(harm[p * 24 + i * 2 + 1]):0.00'%'}");
                    AddConformityText(row.Cells[3].AddParagraph(), valueAt(harm[p * 24 + i * 2 + 1]) < limits[i * 2 + 1]);
                    row.Cells[4].AddParagraph($"H{(i + 1) * 2}");
                    row.Cells[5].AddParagraph($"{limits[i * 2]}%");
                    row.Cells[6].AddParagraph($"{valueAt(harm[p * 24 + i * 2]):0.00'%'}");
                    AddConformityText(row.Cells[7].AddParagraph(), valueAt(harm[p * 24 + i * 2]) < limits[i * 2]);
                }

                // The last row holds H25 (harm slot 23) on the left and, on the right, the total
                // distortion checked against DistoErrorRatio.
                row = table.AddRow();
                row.Height = MigraDoc.DocumentObjectModel.Unit.FromCentimeter(0.4);
                row.VerticalAlignment = VerticalAlignment.Center;
                row.Cells[0].AddParagraph("H25");
                row.Cells[1].AddParagraph($"{limits[24]}%");
                row.Cells[2].AddParagraph($"{valueAt(harm[p * 24 + 23]):0.00'%'}");
                AddConformityText(row.Cells[3].AddParagraph(), valueAt(harm[p * 24 + 23]) < limits[24]);

                row.Cells[4].AddParagraph($"Distorsion");
                row.Cells[5].AddParagraph($"{Standard.DistoErrorRatio}%");
                row.Cells[6].AddParagraph($"{valueAt(dist[p]):0.00'%'}");
                AddConformityText(row.Cells[7].AddParagraph(), valueAt(dist[p]) < Standard.DistoErrorRatio);


                // The footnote ties the (*) columns to the percentile rank computed above.
                section.AddParagraph($"(*) {Standard.HarmErrorRatio}% des échantillons inférieurs ou égaux à cette valeur.");
            }
        }
    }
}
