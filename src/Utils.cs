using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Aquarel_plus.Documents;

namespace Aquarel_plus
{
    /// <summary>
    /// Helpers shared by the documents and the view model: enum lengths, log, CRC, dates of the
    /// records, periods and classes of the events.
    /// </summary>
    public static class Utils
    {
        // The phases of a frame are the members of Phases before other.
        public static readonly int PhasesEnumLength = (int)Phases.other;
        public static readonly int FrameInfoGraphEnumLength = Enum.GetNames(typeof(FrameInfoGraph)).Length;
        public static readonly int OtherInfoGraphEnumLength = Enum.GetNames(typeof(OtherInfoGraph)).Length;

        /// <summary>
        /// Low nibble of an event type, as in the report's tables.
        /// </summary>
        public static readonly Dictionary<int, string> EventTypesDict = new Dictionary<int, string>
        {
            { 0, "Surtension > 120%" },
            { 1, "Surtension [120% ; 110%[" },
            { 2, "Creux ]90% ; 80%]" },
            { 3, "Creux ]80% ; 70%]" },
            { 4, "Creux ]70% ; 40%]" },
            { 5, "Creux ]40% ; 5%]" },
            { 6, "Coupure < 5%" },
        };

        private static uint[] crcTable;

        public static void Log(string message)
        {
            Trace.WriteLine(String.Format("{0:yyyy/MM/dd HH:mm:ss.fff} {1}", DateTime.Now, message));
        }

        /// <summary>
        /// Builds the table of the reflected CRC-32 (polynomial 0xEDB88320) once.
        /// </summary>
        public static void InitCRC32()
        {
            if (crcTable != null)
                return;
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            crcTable = table;
        }

        /// <summary>
        /// CRC-32 of the first len bytes of buf, continuing from crc (0 to start).
        /// </summary>
        public static uint INDEP_LIBx_CalculCRC32_2(byte[] buf, ushort len, uint crc)
        {
            crc = ~crc;
            for (int i = 0; i < len; i++)
                crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }

        /// <summary>
        /// Reads the 6-byte date of a record: year - 2000, month, day, hour, minute, second.
        /// </summary>
        public static DateTime ReaderDateTime(BinaryReader br)
        {
            byte[] b = br.ReadBytes(6);
            return new DateTime(2000 + b[0], b[1], b[2], b[3], b[4], b[5]);
        }

        public static void WriteDateTime(DateTime date, BinaryWriter bw)
        {
            bw.Write(new byte[] { (byte)(date.Year - 2000), (byte)date.Month, (byte)date.Day,
                (byte)date.Hour, (byte)date.Minute, (byte)date.Second });
        }

        public static TimeSpan SpanFromFrameType(FrameType type)
        {
            switch (type)
            {
                case FrameType.Avg30s:
                    return TimeSpan.FromSeconds(30);
                case FrameType.Avg1min:
                    return TimeSpan.FromMinutes(1);
                case FrameType.Avg5min:
                    return TimeSpan.FromMinutes(5);
                case FrameType.Avg10min:
                    return TimeSpan.FromMinutes(10);
                case FrameType.Avg15min:
                    return TimeSpan.FromMinutes(15);
                case FrameType.Avg30min:
                    return TimeSpan.FromMinutes(30);
                default:
                    return TimeSpan.FromMinutes(60);
            }
        }

        /// <summary>
        /// Number of 10-second frequency samples in one period of the type.
        /// </summary>
        public static int FreqCounFromFrameType(FrameType type)
        {
            return (int)(SpanFromFrameType(type).TotalSeconds / 10);
        }

        /// <summary>
        /// Duration class of a dip: one class per interval [Mk ; Mk+1[ of the standard's markers.
        /// </summary>
        public static Durations DurationEnumFromTime(uint ms, StandardDoc standard)
        {
            if (ms < standard.VoltageDropMarker2)
                return Durations.Duration_10_200;
            if (ms < standard.VoltageDropMarker3)
                return Durations.Duration_200_500;
            if (ms < standard.VoltageDropMarker4)
                return Durations.Duration_500_1000;
            if (ms < standard.VoltageDropMarker5)
                return Durations.Duration_1000_5000;
            if (ms < standard.VoltageDropMarker6)
                return Durations.Duration_5000_60000;
            return Durations.Duration_60000_plus;
        }

        /// <summary>
        /// Duration column of a swell: [M1 ; M3[ 0, [M3 ; M5[ 1, [M5 ; M6[ 2, and 3 from M6 on.
        /// </summary>
        public static int DurationEnumFromTimeSurge(uint ms, StandardDoc standard)
        {
            if (ms < standard.VoltageDropMarker3)
                return 0;
            if (ms < standard.VoltageDropMarker5)
                return 1;
            if (ms < standard.VoltageDropMarker6)
                return 2;
            return 3;
        }

        /// <summary>
        /// The periods (start, end) during which at least three of the events, given by their
        /// start and duration in ms, overlap.
        /// </summary>
        public static List<KeyValuePair<DateTime, DateTime>> Get3OverlappingEvents(List<KeyValuePair<DateTime, uint>> events)
        {
            // +1 at each start and -1 at each end; at the same time an end comes first.
            var edges = events.SelectMany(e => new[]
                {
                    new KeyValuePair<DateTime, int>(e.Key, 1),
                    new KeyValuePair<DateTime, int>(e.Key.AddMilliseconds(e.Value), -1)
                })
                .OrderBy(e => e.Key).ThenBy(e => e.Value);

            var periods = new List<KeyValuePair<DateTime, DateTime>>();
            int count = 0;
            DateTime start = DateTime.MinValue;
            foreach (var edge in edges)
            {
                count += edge.Value;
                if (count == 3 && edge.Value > 0)
                    start = edge.Key;
                else if (count == 2 && edge.Value < 0)
                    periods.Add(new KeyValuePair<DateTime, DateTime>(start, edge.Key));
            }
            return periods;
        }
    }
}
