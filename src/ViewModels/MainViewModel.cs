/*
 * Builds two parts of a MigraDoc report from the view model's Data, Standard and conformity
 * settings. BuildFirstPage writes a title block, contact and measurement boxes into the document's
 * last section, so a section must already exist when it is called. It then adds a compliance
 * section whose table rows each come from a Conform check. BuildVoltageSection always adds its own
 * section, with a table of two voltage bands, a line chart and a voltage histogram. Both methods
 * pick the frame list for Standard.Resolution and find a date window with FindIndex/FindLastIndex,
 * then pass those indexes to the checks and loops.
 */
using Aquarel_plus.Documents;
using System;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using System.Collections.Generic;
using MigraDocCore.DocumentObjectModel.Shapes;

namespace Aquarel_plus.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Create first page with header information and contact informations.
        /// </summary>
        private void BuildFirstPage(Document doc, DateTime startDate, DateTime endDate)
        {
            // Get last section
            Section section = doc.LastSection;

            // Create standard header and apply style
            Paragraph paragraph = section.AddParagraph();
            // Title lines are separated by line breaks inside one paragraph, so the font, centring
            // and shading set below cover the whole block as one shaded band.
            paragraph.AddLineBreak();
            paragraph.AddText("RAPPORT QUALITE TENSION");
            paragraph.AddLineBreak();
            paragraph.AddText("Standard " + Standard.Name);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();

            // Format belongs to the paragraph as a whole, so setting it after the text still
            // applies to every line added above.
            paragraph.Format.Font.Size = Unit.FromPoint(16);
            paragraph.Format.Alignment = ParagraphAlignment.Center;
            paragraph.Format.Shading.Color = Colors.SlateGray;

            // One Border template is built once and cloned onto each side, so every side gets its
            // own Border instance instead of sharing one object.
            var borderStyle = new Border();
            borderStyle.Width = "1pt";
            borderStyle.Color = Colors.DarkGray;

            paragraph = section.AddParagraph();
            paragraph.Format.Borders.Top = borderStyle.Clone();
            paragraph.Format.Borders.Bottom = borderStyle.Clone();
            paragraph.Format.Borders.Left = borderStyle.Clone();
            paragraph.Format.Borders.Right = borderStyle.Clone();
            // The 1 cm space above and below separates this boxed block from the title, and
            // Borders.Distance keeps the text 0.2 cm inside the frame.
            paragraph.Format.SpaceBefore = Unit.FromCentimeter(1);
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(1);
            paragraph.Format.Borders.Distance = Unit.FromCentimeter(0.2);

            // Edition date
            paragraph.AddLineBreak();
            // DateTime.Now is formatted with the default DateTime format of the current culture,
            // so the printed edition date follows the machine's regional settings.
            paragraph.AddFormattedText(string.Format("Date d'édition du rapport : {0}", DateTime.Now), TextFormat.Bold);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();

            // Contact 1
            paragraph.AddFormattedText("Emetteur :", TextFormat.Bold);
            paragraph.AddLineBreak();
            // One ContactDoc variable serves both the sender and the recipient; it is reassigned
            // before the second WriteContact call.
            ContactDoc contact = null;
            // When the file named by ParamConform.ContactFrom exists, its whole text is parsed as
            // JSON into a ContactDoc. When the file is missing, a default-constructed ContactDoc
            // is written instead. An exception from reading or deserializing is not caught here
            // and leaves BuildFirstPage.
            if (System.IO.File.Exists(ParamConform.ContactFrom))
            {
                var text = System.IO.File.ReadAllText(ParamConform.ContactFrom);

                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                contact = serializer.Deserialize<ContactDoc>(text);
            }
            else
            {
                contact = new ContactDoc();
            }
            WriteContact(paragraph, contact);

            // Contact 2
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();
            paragraph.AddFormattedText("Destinataire :", TextFormat.Bold);
            paragraph.AddLineBreak();
            // Same lookup for the recipient, using ParamConform.ContactTo, with the same fallback
            // to a default ContactDoc when the file is absent.
            if (System.IO.File.Exists(ParamConform.ContactTo))
            {
                var text = System.IO.File.ReadAllText(ParamConform.ContactTo);

                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                contact = serializer.Deserialize<ContactDoc>(text);
            }
            else
            {
                contact = new ContactDoc();
            }
            WriteContact(paragraph, contact);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();

            // Measure information
            paragraph = section.AddParagraph();
            // The second box reuses the same borderStyle template, cloned again per side, so both
            // boxes look the same.
            paragraph.Format.Borders.Top = borderStyle.Clone();
            paragraph.Format.Borders.Bottom = borderStyle.Clone();
            paragraph.Format.Borders.Left = borderStyle.Clone();
            paragraph.Format.Borders.Right = borderStyle.Clone();
            paragraph.Format.SpaceBefore = Unit.FromCentimeter(1);
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(1);
            paragraph.Format.Borders.Distance = Unit.FromCentimeter(0.2);

            paragraph.AddLineBreak();
            // startDate and endDate are only printed here. The compliance table below uses
            // StartDateConform and EndDateConform to choose its frames.
            paragraph.AddFormattedText(string.Format("Date des mesures: du {0} au {1}", startDate, endDate), TextFormat.Bold);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();

            // Records information
            paragraph.AddText("Sources des mesures:\t" + Data.Name);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();
            paragraph.AddText("Informations sur l'équipement :");
            paragraph.AddLineBreak();
            // The hardware version is shown as hex padded to at least 4 digits and the software
            // version to at least 8. For example, a hardware value of 0x1A2 prints as 0x01A2.
            paragraph.AddText(string.Format("\tVersion matérielle :\t0x{0:X4}", Data.Header.HWVersion));
            paragraph.AddLineBreak();
            paragraph.AddText(string.Format("\tVersion logicielle :\t0x{0:X8}", Data.Header.SWVersion));
            paragraph.AddLineBreak();
            paragraph.AddText("\tNuméro de série :\t" + Data.Header.ScleSerial);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();
            
            // New page for compliance
            Section conformSection = doc.AddSection();

            // The compliance part goes in its own section, so its content starts after the
            // measurement information.
            paragraph = conformSection.AddParagraph();
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(1);
            paragraph.AddFormattedText("Exigences du standard", TextFormat.Bold);
            paragraph.Format.Alignment = ParagraphAlignment.Center;

            // Tableau
            var table = conformSection.AddTable();
            table.Borders.Width = 1;

            // Two 10 cm columns make the table 20 cm wide: criterion on the left, result on the
            // right.
            table.AddColumn(Unit.FromCentimeter(10));
            table.AddColumn(Unit.FromCentimeter(10));

            Row row;

            // Header
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Shading.Color = Colors.Gray;
            row.Cells[0].AddParagraph("Critere");
            row.Cells[1].AddParagraph("Résultat");

            // Standard.Resolution is cast to int and reduced by one to index FramesByType, so a
            // resolution value of 1 selects the first list. startIndex is the first frame at or
            // after StartDateConform. endIndex is the last frame at or before EndDateConform.
            // Either one is -1 when no frame matches, and the values go to the Conform checks as
            // they are.
            int startIndex = Data.FramesByType[(int)Standard.Resolution - 1]
                                    .FindIndex((item) => item.Date >= StartDateConform);

            int endIndex = Data.FramesByType[(int)Standard.Resolution - 1]
                                    .FindLastIndex((item) => item.Date <= EndDateConform);

            // Duration
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Cells[0].AddParagraph("Durée de surveillance des mesures");
            var durConform = Conform.CheckDuration(Data.FramesByType[(int)Standard.Resolution - 1],
                                            Standard,
                                            startIndex,
                                            endIndex);
            AddConformityText(row.Cells[1].AddParagraph(), durConform);

            // Frequency
            int beginIndex = Data.Frequencies.FindIndex((item) => item.Key >= StartDateConform);
            int finishIndex = Data.Frequencies.FindLastIndex((item) => item.Key <= EndDateConform);

            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Cells[0].AddParagraph("Variation de la fréquence");
            
            // Each limit is the nominal value plus a signed percentage of it. With Frequency 50
            // and FreqLowRatio1 -1, low1 = 50 + (-1 × 50 / 100) = 49.5. A high ratio of 1 gives
            // high1 = 50.5. A low ratio only falls below nominal if it is negative.
            decimal low1 = Standard.Frequency + (Standard.FreqLowRatio1 * Standard.Frequency / 100);
            decimal high1 = Standard.Frequency + (Standard.FreqHighRatio1 * Standard.Frequency / 100);
            decimal low2 = Standard.Frequency + (Standard.FreqLowRatio2 * Standard.Frequency / 100);
            decimal high2 = Standard.Frequency + (Standard.FreqHighRatio2 * Standard.Frequency / 100);

            // Each frequency band is checked with its own allowed error ratio. The row passes only
            // when both bands pass.
            var freqConform1 = Conform.CheckFreqThreshold(Data.Frequencies,
                                                            low1,
                                                            high1,
                                                            Standard.FreqErrorRatio1,
                                                            beginIndex,
                                                            finishIndex);

            var freqConform2 = Conform.CheckFreqThreshold(Data.Frequencies,
                                                            low2,
                                                            high2,
                                                            Standard.FreqErrorRatio2,
                                                            beginIndex,
                                                            finishIndex);
            
            AddConformityText(row.Cells[1].AddParagraph(), (freqConform1 && freqConform2));
            
            // Voltage
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Cells[0].AddParagraph("Variation de la tension");
            
            // Voltage limits use the same signed-percentage rule. With Voltage 230 and ratios -10
            // and +10, the band is 207 V to 253 V.
            decimal lowVal1 = Standard.Voltage + (Standard.VoltageLowRatio1 * Standard.Voltage / 100);
            decimal highVal1 = Standard.Voltage + (Standard.VoltageHighRatio1 * Standard.Voltage / 100);
            decimal lowVal2 = Standard.Voltage + (Standard.VoltageLowRatio2 * Standard.Voltage / 100);
            decimal highVal2 = Standard.Voltage + (Standard.VoltageHighRatio2 * Standard.Voltage / 100);

            // IsFileTriPhase's result goes to both voltage checks together with the frame window
            // from the conformity dates.
            bool isTri = IsFileTriPhase(Data);
            var voltageConform1 = Conform.CheckVoltageThreshold(Data.FramesByType[(int)Standard.Resolution - 1],
                                                                    lowVal1,
                                                                    highVal1,
                                                                    Standard.VoltageErrorRatio1,
                                                                    startIndex,
                                                                    endIndex,
                                                                    isTri);

            var voltageConform2 = Conform.CheckVoltageThreshold(Data.FramesByType[(int)Standard.Resolution - 1],
                                                                    lowVal2,
                                                                    highVal2,
                                                                    Standard.VoltageErrorRatio2,
                                                                    startIndex,
                                                                    endIndex,
                                                                    isTri);

            AddConformityText(row.Cells[1].AddParagraph(), (voltageConform1 && voltageConform2));

            // Deseq
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Cells[0].AddParagraph("Déséquilibre de tension");
            // Unbalance is judged on the same frame window as the duration and voltage rows.
            var deseqConform = Conform.CheckDeseq(Data.FramesByType[(int)Standard.Resolution - 1],
                                                    Standard,
                                                    startIndex,
                                                    endIndex);
            
            AddConformityText(row.Cells[1].AddParagraph(), deseqConform);
            
            // Harmo
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Cells[0].AddParagraph("Tensions harmoniques");
            // The harmonics row combines the per-harmonic check with the THD check. Failing either
            // one marks the row as non-conforming.
            var harmoConform = Conform.CheckHarmo(Data.FramesByType[(int)Standard.Resolution - 1],
                                                    Standard,
                                                    startIndex,
                                                    endIndex);
            var thdConform = Conform.CheckTHD(Data.FramesByType[(int)Standard.Resolution - 1],
                                                    Standard,
                                                    startIndex,
                                                    endIndex);
            AddConformityText(row.Cells[1].AddParagraph(), harmoConform && thdConform);
            
            // Conformity
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Shading.Color = Colors.LightGray;
            row.Cells[0].AddParagraph("Bilan Analyse");
            // The summary ANDs every separate result, including both frequency bands and both
            // voltage bands. A single failed check makes the overall verdict fail, even where a
            // row's own display merges two results.
            AddConformityText(row.Cells[1].AddParagraph(), durConform && freqConform1 && freqConform2 && voltageConform1 && voltageConform2 && harmoConform && thdConform && deseqConform);

            // Commentaire
            paragraph = conformSection.AddParagraph();
            paragraph.AddLineBreak();
            paragraph.AddFormattedText("Commentaire :", TextFormat.Bold);
            paragraph.AddLineBreak();
            // CommentConform is added as plain text after the table. Line breaks come only from
            // the paragraph's own AddLineBreak calls.
            paragraph.AddText(this.CommentConform);
            paragraph.AddLineBreak();
        }

        /// <summary>
        /// Adds a voltage section with a requirements table, a line chart of the per-phase averages
        /// with threshold lines, and a column chart of how voltages are spread. Unlike the
        /// compliance table, it picks its frames with the startDate and endDate parameters.
        /// </summary>
        private void BuildVoltageSection(Document doc, DateTime startDate, DateTime endDate)
        {
            Section section = doc.AddSection();

            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(1);
            paragraph.AddFormattedText("Tensions", TextFormat.Bold);
            paragraph.Format.Alignment = ParagraphAlignment.Center;

            var table = section.AddTable();
            table.Borders.Width = 1;

            table.AddColumn(Unit.FromCentimeter(16));
            table.AddColumn(Unit.FromCentimeter(4));

            Row row;

            // Header
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Shading.Color = Colors.Gray;
            row.Cells[0].AddParagraph("Exigences");
            row.Cells[1].AddParagraph("Résultat");

            // Get start and end index
            List<FrameDoc> frameList = Data.FramesByType[(int)Standard.Resolution - 1];
            // startIndex is the first frame at or after startDate and endIndex the last at or
            // before endDate. Each is -1 when nothing matches.
            int startIndex = frameList.FindIndex((item) => item.Date >= startDate);
            int endIndex = frameList.FindLastIndex((item) => item.Date <= endDate);

            // Window size, inclusive at both ends: indexes 10 to 19 give length 10. The value only
            // counts the window when both indexes were found. The chart code below checks this
            // before using it.
            int length = endIndex - startIndex + 1;
            bool isTri = IsFileTriPhase(Data);

            // Voltage threshold and percentage 1
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;

            decimal low1 = Standard.Voltage + (Standard.VoltageLowRatio1 * Standard.Voltage / 100);
            decimal high1 = Standard.Voltage + (Standard.VoltageHighRatio1 * Standard.Voltage / 100);

            // The label shows the required share of measurements and the computed limits, so the
            // reader sees the actual volts being tested.
            row.Cells[0].AddParagraph(string.Format("{0}% des mesures entre {1} V et {2} V", Standard.VoltageErrorRatio1, low1, high1));

            bool isConform = Conform.CheckVoltageThreshold(Data.FramesByType[(int)Standard.Resolution - 1],
                                                                    low1,
                                                                    high1,
                                                                    Standard.VoltageErrorRatio1,
                                                                    startIndex,
                                                                    endIndex,
                                                                    isTri);
            AddConformityText(row.Cells[1].AddParagraph(), isConform);

            // Voltage threshold and percentage 2
            row = table.AddRow();
            row.Height = Unit.FromCentimeter(0.5);
            row.VerticalAlignment = VerticalAlignment.Center;

            // The second band is worked out just like the first but from the second pair of
            // ratios. Both bands are used again below as chart thresholds and scale bounds.
            decimal low2 = Standard.Voltage + (Standard.VoltageLowRatio2 * Standard.Voltage / 100);
            decimal high2 = Standard.Voltage + (Standard.VoltageHighRatio2 * Standard.Voltage / 100);

            row.Cells[0].AddParagraph(string.Format("{0}% des mesures entre {1} V et {2} V", Standard.VoltageErrorRatio2, low2, high2));

            isConform = Conform.CheckVoltageThreshold(Data.FramesByType[(int)Standard.Resolution - 1],
                                                                    low2,
                                                                    high2,
                                                                    Standard.VoltageErrorRatio2,
                                                                    startIndex,
                                                                    endIndex,
                                                                    isTri);
            AddConformityText(row.Cells[1].AddParagraph(), isConform);

            // Line chart
            paragraph = section.AddParagraph();
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();
            // The line chart is added even when no series follow, so an empty or very short window
            // still shows an empty chart.
            Chart chart = section.AddChart(ChartType.Line);
            chart.FooterArea.AddLegend();
            chart.Width = "20cm";
            chart.Height = "7cm";
            chart.XAxis.Title.Caption = "Evolution de la tension";
            chart.XAxis.MajorTickMark = TickMarkType.None;
            chart.XAxis.LineFormat.Width = 0.75;
            XSeries dateAxis = chart.XValues.AddXSeries();

            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.LineFormat.Width = 0.75;
            // The Y scale is widened 5% beyond the outermost thresholds and rounded out to whole
            // volts. With limits 207 and 253: floor(207 × 0.95 = 196.65) = 196 and ceil(253 × 1.05
            // = 265.65) = 266.
            chart.YAxis.MinimumScale = (double)Math.Floor(Math.Min(low1, low2) * 0.95m);
            chart.YAxis.MaximumScale = (double)Math.Ceiling(Math.Max(high1, high2) * 1.05m);
            chart.YAxis.MajorTick = 10;
            chart.YAxis.TickLabels.Format = "#0V";

            // Fixed colours for the three phase series, in the order L1, L2, L3.
            Color[] phaseColor = new Color[3];
            phaseColor[0] = new Color(237, 28, 36);
            phaseColor[1] = new Color(34, 177, 76);
            phaseColor[2] = new Color(63, 72, 204);

            Series phaseSerie = null;
            Series[] lineSerie = new Series[3];

            // The line series are only created when the window holds more than two frames. With
            // fewer, or none after startDate, the chart is still added but has no data.
            if (length > 2 && startIndex != -1)
            {
                // Line serie - Voltage measures
                for (int i = 0; i < 3; i++)
                {
                    // One series per phase, named L1 to L3 for the legend added to the footer
                    // area.
                    lineSerie[i] = chart.SeriesCollection.AddSeries();
                    lineSerie[i].MarkerStyle = MarkerStyle.None;
                    lineSerie[i].LineFormat.DashStyle = DashStyle.Solid;
                    lineSerie[i].LineFormat.Color = phaseColor[i];
                    lineSerie[i].Name = string.Format("L{0}", (i+1));
                }

                if (startIndex != -1 && endIndex != -1)
                {
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        // AvgVoltage is divided by 100.0 in floating point to plot in the V units
                        // of the axis, so 23045 plots as 230.45. All three phases are plotted
                        // whatever isTri is.
                        lineSerie[0].Add(frameList[i].PhaseA.AvgVoltage / 100.0);
                        lineSerie[1].Add(frameList[i].PhaseB.AvgVoltage / 100.0);
                        lineSerie[2].Add(frameList[i].PhaseC.AvgVoltage / 100.0);
                        if (length >= 5)
                        {
                            // For windows of 5 or more frames only some points get a date label;
                            // the others get blanks to keep the axis readable. The modulo uses the
                            // absolute index i and integer division. With length 50, length/10 = 5
                            // and length/5 = 10, so i = 5, 15, 25, … are labelled. With length 5
                            // to 9, length/10 is 0 and length/5 is 1, so every point is labelled.
                            if ((i + (length / 10)) % (length / 5) == 0)
                                dateAxis.Add(frameList[i].Date.ToString("dd/MM HH:mm:ss"));
                            else
                                dateAxis.AddBlank();
                        }
                        else
                            dateAxis.Add(frameList[i].Date.ToString("dd/MM HH:mm:ss"));
                    }
                }

                // Threshold serie
                KeyValuePair<double, Color>[] thresolds = new KeyValuePair<double, Color>[4] { 
                    new KeyValuePair<double, Color>((double)low1, Colors.Magenta), 
                    new KeyValuePair<double, Color>((double)low2, Colors.Red),
                    new KeyValuePair<double, Color>((double)high1, Colors.Magenta), 
                    new KeyValuePair<double, Color>((double)high2, Colors.Red) 
                };
                // Each threshold is drawn as a flat, unnamed series with one point per frame, so
                // it runs the full width of the measurement lines. Band 1 limits are magenta, band
                // 2 limits red.
                for (int i = 0; i < thresolds.Length; i++)
                {
                    phaseSerie = chart.SeriesCollection.AddSeries();
                    phaseSerie.Name = null;
                    for (int j = 0; j < length; j++)
                        phaseSerie.Add(thresolds[i].Key);
                    phaseSerie.MarkerStyle = MarkerStyle.None;
                    phaseSerie.LineFormat.DashStyle = DashStyle.Solid;
                    phaseSerie.LineFormat.Color = thresolds[i].Value;
                }
            }

            // Bar chart
            paragraph = section.AddParagraph();
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();
            // The second chart is a column histogram of per-phase average voltages in 1 V bins
            // around the nominal voltage.
            chart = section.AddChart(ChartType.Column2D);
            chart.Width = "20cm";
            chart.Height = "7cm";
            chart.XAxis.Title.Caption = "Distribution de la tension (V)";
            chart.XAxis.MajorTickMark = TickMarkType.None;
            chart.XAxis.LineFormat.Width = 0.75;
            XSeries valueAxis = chart.XValues.AddXSeries();

            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.LineFormat.Width = 0.5;
            chart.YAxis.TickLabels.Format = "#0%";

            // Bar serie 
            double[] bars = new double[100];
            if (startIndex != -1 && endIndex != -1)
            {
                for (int i = startIndex; i <= endIndex; i++)
                {
                    FrameDoc frame = frameList[i];

                    // Integer division truncates the average to whole volts before comparing. Only
                    // values strictly within ±25 V of nominal count, so only bins 26 to 74 are
                    // ever filled. With nominal 230, AvgVoltage 23199 → 231 → index 1 → bin 51. A
                    // reading of 25500 (255 V) is left out.
                    if ((frame.PhaseA.AvgVoltage / 100) > Standard.Voltage - 25 && (frame.PhaseA.AvgVoltage / 100) < Standard.Voltage + 25)
                    {
                        int index = (frame.PhaseA.AvgVoltage / 100) - Standard.Voltage;
                        bars[index + 50]++;
                    }

                    if ((frame.PhaseB.AvgVoltage / 100) > Standard.Voltage - 25 && (frame.PhaseB.AvgVoltage / 100) < Standard.Voltage + 25)
                    {
                        int index = (frame.PhaseB.AvgVoltage / 100) - Standard.Voltage;
                        bars[index + 50]++;
                    }

                    if ((frame.PhaseC.AvgVoltage / 100) > Standard.Voltage - 25 && (frame.PhaseC.AvgVoltage / 100) < Standard.Voltage + 25)
                    {
                        int index = (frame.PhaseC.AvgVoltage / 100) - Standard.Voltage;
                        bars[index + 50]++;
                    }
                }
                // Counts become fractions of all samples, to match the "#0%" Y labels. With isTri
                // each frame adds up to three samples, so the divisor is 3 × length; otherwise it
                // is length. All three phases are counted above in either case.
                for (int i = 0; i < 100; i++)
                {
                    if (isTri)
                        bars[i] /= (3 * length);
                    else
                        bars[i] /= length;
                }
            }

            phaseSerie = chart.SeriesCollection.AddSeries();
            for (int i = 0; i < bars.Length; i++)
            {
                phaseSerie.Add(bars[i]);
                // Every tenth bin gets a voltage label. With nominal 230, bins 0, 10, …, 90 are
                // labelled 180, 190, …, 270, and the other bins are blank.
                if (i % 10 == 0)
                    valueAxis.Add(string.Format("{0}", Standard.Voltage + (i - 50)));
                else
                    valueAxis.AddBlank();
            }
            // Markers are turned off on the histogram series, as on the line chart series.
            phaseSerie.MarkerStyle = MarkerStyle.None;
        }
    }
}
