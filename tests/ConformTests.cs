using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Aquarel_plus;
using Aquarel_plus.Documents;
using Xunit;

namespace Analyseur.Tests
{
    public class ConformTests
    {
        private static readonly DateTime T0 = new DateTime(2026, 1, 1);

        // The standard that ships with the program, read as the program reads it.
        private static readonly StandardDoc Standard = new JavaScriptSerializer().Deserialize<StandardDoc>(
            File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Standards", "EN50160.json")));

        [Fact]
        public void TheShippedStandardIsEN50160()
        {
            Assert.Equal("EN 50160", Standard.Name);
            Assert.Equal(new object[] { 50, 230, FrameType.Avg10min, 7 },
                new object[] { Standard.Frequency, Standard.Voltage, Standard.Resolution, Standard.MinDuration });
            Assert.Equal(new[] { -1, 1, 99.5m, -6, 4, 100, -10, 10, 95, -15, 10, 100, 2, 95, 95, 8 }, new[]
            {
                Standard.FreqLowRatio1, Standard.FreqHighRatio1, Standard.FreqErrorRatio1,
                Standard.FreqLowRatio2, Standard.FreqHighRatio2, Standard.FreqErrorRatio2,
                Standard.VoltageLowRatio1, Standard.VoltageHighRatio1, Standard.VoltageErrorRatio1,
                Standard.VoltageLowRatio2, Standard.VoltageHighRatio2, Standard.VoltageErrorRatio2,
                Standard.DeseqValueRatio, Standard.DeseqQuantityRatio, Standard.HarmErrorRatio, Standard.DistoErrorRatio
            });
            Assert.Equal(new[] { 2, 5, 1, 6, 0.5m, 5, 0.5m, 1.5m, 0.5m, 3.5m, 0.5m, 3, 0.5m, 0.5m, 0.5m, 2, 0.5m, 1.5m, 0.5m, 0.5m, 0.5m, 1.5m, 0.5m, 1.5m },
                Enumerable.Range(2, 24).Select(h => (decimal)typeof(StandardDoc).GetProperty("HarmRatio" + h).GetValue(Standard)));
            Assert.Equal(new[] { 10, 200, 500, 1000, 5000, 60000 },
                Enumerable.Range(1, 6).Select(m => (int)typeof(StandardDoc).GetProperty("VoltageDropMarker" + m).GetValue(Standard)));
        }

        [Fact]
        public void TheWindowMustLastTheMinimumDuration()
        {
            // Seven days are the span between the first and the last frame plus one period.
            var week = new List<FrameDoc> { Frame(T0), Frame(T0.AddDays(7).AddMinutes(-10)) };
            var shorter = new List<FrameDoc> { Frame(T0), Frame(T0.AddDays(7).AddMinutes(-10).AddSeconds(-1)) };

            Assert.True(Conform.CheckDuration(week, Standard, 0, 1));
            Assert.False(Conform.CheckDuration(shorter, Standard, 0, 1));
            Assert.False(Conform.CheckDuration(week, Standard, 1, 0));
        }

        [Fact]
        public void FrequencyBandsAreInclusiveAndTheShareIsAMinimum()
        {
            var samples = new ushort[] { 49500, 50500, 50501, 50000 }.Select(f => new KeyValuePair<DateTime, ushort>(T0, f)).ToList();

            Assert.True(Conform.CheckFreqThreshold(samples, 49.5m, 50.5m, 75, 0, 3));
            Assert.False(Conform.CheckFreqThreshold(samples, 49.5m, 50.5m, 75.1m, 0, 3));
        }

        [Fact]
        public void VoltageIsCheckedOnEachPhaseOfAThreePhaseRecording()
        {
            var frames = new[] { 20700, 25300, 23000, 25301 }.Select(c => Frame(T0, voltageC: (ushort)c)).ToList();

            Assert.True(Conform.CheckVoltageThreshold(frames, 207, 253, 100, 0, 3, false));
            Assert.True(Conform.CheckVoltageThreshold(frames, 207, 253, 75, 0, 3, true));
            Assert.False(Conform.CheckVoltageThreshold(frames, 207, 253, 75.1m, 0, 3, true));
        }

        [Fact]
        public void UnbalanceMustStayBelowItsLimitOftenEnough()
        {
            // 2 % is not below 2 %: 19 frames of 20 below it make 95 %, 18 too few.
            Assert.True(Conform.CheckDeseq(Frames(19, 1, f => f.OtherValues.DeseqInv = 199, f => f.OtherValues.DeseqInv = 200), Standard, 0, 19));
            Assert.False(Conform.CheckDeseq(Frames(18, 2, f => f.OtherValues.DeseqInv = 199, f => f.OtherValues.DeseqInv = 200), Standard, 0, 19));
        }

        [Fact]
        public void HarmonicsAreJudgedOnTheir95PercentValue()
        {
            // Of 20 sorted values the 19th counts: one high value passes, two fail.
            Assert.True(Conform.CheckHarmo(Frames(19, 1, f => f.PhaseB.VoltageHarm[0] = 199, f => f.PhaseB.VoltageHarm[0] = 900), Standard, 0, 19));
            Assert.False(Conform.CheckHarmo(Frames(18, 2, f => f.PhaseB.VoltageHarm[0] = 199, f => f.PhaseB.VoltageHarm[0] = 900), Standard, 0, 19));
            Assert.False(Conform.CheckHarmo(Frames(20, 0, f => f.PhaseC.VoltageHarm[23] = 150, null), Standard, 0, 19));

            Assert.True(Conform.CheckTHD(Frames(19, 1, f => f.PhaseA.VoltageDistoTotal = 799, f => f.PhaseA.VoltageDistoTotal = 2000), Standard, 0, 19));
            Assert.False(Conform.CheckTHD(Frames(20, 0, f => f.PhaseA.VoltageDistoTotal = 800, null), Standard, 0, 19));
        }

        [Fact]
        public void NoFrameInTheWindowFailsEveryCheck()
        {
            var frames = Frames(20, 0, f => { }, null);
            var samples = new List<KeyValuePair<DateTime, ushort>> { new KeyValuePair<DateTime, ushort>(T0, 50000) };

            Assert.False(Conform.CheckDuration(frames, Standard, -1, 19));
            Assert.False(Conform.CheckFreqThreshold(samples, 49.5m, 50.5m, 0, 0, -1));
            Assert.False(Conform.CheckVoltageThreshold(frames, 207, 253, 0, -1, 19, false));
            Assert.False(Conform.CheckDeseq(frames, Standard, 0, -1));
            Assert.False(Conform.CheckHarmo(frames, Standard, -1, 19));
            Assert.False(Conform.CheckTHD(frames, Standard, 0, -1));
        }

        private static FrameDoc Frame(DateTime date, ushort voltageC = 23000)
        {
            return new FrameDoc
            {
                Date = date,
                PhaseA = Phase(23000),
                PhaseB = Phase(23000),
                PhaseC = Phase(voltageC),
                OtherValues = new OtherValuesDoc()
            };
        }

        private static PhaseFrameDoc Phase(ushort voltage)
        {
            return new PhaseFrameDoc { AvgVoltage = voltage, VoltageHarm = new ushort[31] };
        }

        // count frames set by low, then high frames set by high.
        private static List<FrameDoc> Frames(int count, int high, Action<FrameDoc> setLow, Action<FrameDoc> setHigh)
        {
            var frames = Enumerable.Range(0, count + high).Select(i => Frame(T0.AddMinutes(10 * i))).ToList();
            for (int i = 0; i < frames.Count; i++)
                (i < count ? setLow : setHigh)(frames[i]);
            return frames;
        }
    }
}
