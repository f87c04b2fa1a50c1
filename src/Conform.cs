using System;
using System.Collections.Generic;
using System.Linq;
using Aquarel_plus.Documents;

namespace Aquarel_plus
{
    /// <summary>
    /// The conformity checks of the report. Each takes the inclusive indexes of the window and
    /// fails when either is -1 or the window is empty.
    /// </summary>
    public static class Conform
    {
        public static bool CheckDuration(List<FrameDoc> frames, StandardDoc standard, int startIndex, int endIndex)
        {
            if (!IsWindow(startIndex, endIndex))
                return false;
            TimeSpan duration = frames[endIndex].Date - frames[startIndex].Date + Utils.SpanFromFrameType(standard.Resolution);
            return duration.TotalDays >= standard.MinDuration;
        }

        /// <summary>
        /// At least ratio % of the samples (mHz) lie within [low ; high] Hz.
        /// </summary>
        public static bool CheckFreqThreshold(List<KeyValuePair<DateTime, ushort>> frequencies, decimal low, decimal high, decimal ratio, int startIndex, int endIndex)
        {
            if (!IsWindow(startIndex, endIndex))
                return false;
            return Share(frequencies.GetRange(startIndex, endIndex - startIndex + 1), f => f.Value / 1000m >= low && f.Value / 1000m <= high) >= ratio;
        }

        /// <summary>
        /// On each phase checked (A, or A, B and C when isTri), at least ratio % of the average
        /// voltages lie within [low ; high] V.
        /// </summary>
        public static bool CheckVoltageThreshold(List<FrameDoc> frames, decimal low, decimal high, decimal ratio, int startIndex, int endIndex, bool isTri)
        {
            if (!IsWindow(startIndex, endIndex))
                return false;
            List<FrameDoc> window = frames.GetRange(startIndex, endIndex - startIndex + 1);
            Phases[] phases = isTri ? new[] { Phases.A, Phases.B, Phases.C } : new[] { Phases.A };
            return phases.All(p => Share(window, f => f.GetPhase(p).AvgVoltage / 100m >= low && f.GetPhase(p).AvgVoltage / 100m <= high) >= ratio);
        }

        /// <summary>
        /// At least DeseqQuantityRatio % of the unbalances stay below DeseqValueRatio %.
        /// </summary>
        public static bool CheckDeseq(List<FrameDoc> frames, StandardDoc standard, int startIndex, int endIndex)
        {
            if (!IsWindow(startIndex, endIndex))
                return false;
            return Share(frames.GetRange(startIndex, endIndex - startIndex + 1), f => f.OtherValues.DeseqInv / 100m < standard.DeseqValueRatio) >= standard.DeseqQuantityRatio;
        }

        /// <summary>
        /// On each phase, the harmonics 2 to 25 pass the rule of the report's harmonics page.
        /// </summary>
        public static bool CheckHarmo(List<FrameDoc> frames, StandardDoc standard, int startIndex, int endIndex)
        {
            if (!IsWindow(startIndex, endIndex))
                return false;
            decimal[] limits =
            {
                standard.HarmRatio2, standard.HarmRatio3, standard.HarmRatio4, standard.HarmRatio5, standard.HarmRatio6,
                standard.HarmRatio7, standard.HarmRatio8, standard.HarmRatio9, standard.HarmRatio10, standard.HarmRatio11,
                standard.HarmRatio12, standard.HarmRatio13, standard.HarmRatio14, standard.HarmRatio15, standard.HarmRatio16,
                standard.HarmRatio17, standard.HarmRatio18, standard.HarmRatio19, standard.HarmRatio20, standard.HarmRatio21,
                standard.HarmRatio22, standard.HarmRatio23, standard.HarmRatio24, standard.HarmRatio25
            };
            List<FrameDoc> window = frames.GetRange(startIndex, endIndex - startIndex + 1);
            return Enumerable.Range(0, limits.Length).All(h => new[] { Phases.A, Phases.B, Phases.C }.All(
                p => Percentile(window.Select(f => (decimal)f.GetPhase(p).VoltageHarm[h]), standard.HarmErrorRatio) / 100 < limits[h]));
        }

        /// <summary>
        /// On each phase, the total distortion passes the rule of the report's harmonics page.
        /// </summary>
        public static bool CheckTHD(List<FrameDoc> frames, StandardDoc standard, int startIndex, int endIndex)
        {
            if (!IsWindow(startIndex, endIndex))
                return false;
            List<FrameDoc> window = frames.GetRange(startIndex, endIndex - startIndex + 1);
            return new[] { Phases.A, Phases.B, Phases.C }.All(
                p => Percentile(window.Select(f => (decimal)f.GetPhase(p).VoltageDistoTotal), standard.HarmErrorRatio) / 100 < standard.DistoErrorRatio);
        }

        private static bool IsWindow(int startIndex, int endIndex)
        {
            return startIndex != -1 && endIndex != -1 && endIndex >= startIndex;
        }

        // Share of the items, in %, that meet the condition.
        private static decimal Share<T>(List<T> items, Func<T, bool> condition)
        {
            return items.Count(condition) * 100m / items.Count;
        }

        // The sorted values' rank ceil(count x ratio / 100) - 1, as in BuildHarmoSection.
        private static decimal Percentile(IEnumerable<decimal> values, decimal ratio)
        {
            List<decimal> sorted = values.OrderBy(v => v).ToList();
            return sorted[(int)Decimal.Ceiling(sorted.Count * ratio / 100) - 1];
        }
    }
}
