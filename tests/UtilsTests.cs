using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aquarel_plus;
using Aquarel_plus.Documents;
using Xunit;

namespace Analyseur.Tests
{
    public class UtilsTests
    {
        private static readonly StandardDoc Markers = new StandardDoc
        {
            VoltageDropMarker1 = 10, VoltageDropMarker2 = 200, VoltageDropMarker3 = 500,
            VoltageDropMarker4 = 1000, VoltageDropMarker5 = 5000, VoltageDropMarker6 = 60000
        };

        [Fact]
        public void Crc32GivesTheCheckValue()
        {
            Utils.InitCRC32();
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0xCBF43926u, Utils.INDEP_LIBx_CalculCRC32_2(data, (ushort)data.Length, 0));
        }

        [Fact]
        public void RecordDatesAreSixBytesFromTheYear2000()
        {
            var stream = new MemoryStream();
            DateTime date = new DateTime(2026, 12, 13, 23, 59, 58);
            Utils.WriteDateTime(date, new BinaryWriter(stream));

            Assert.Equal(new byte[] { 26, 12, 13, 23, 59, 58 }, stream.ToArray());
            Assert.Equal(date, Utils.ReaderDateTime(new BinaryReader(new MemoryStream(stream.ToArray()))));
        }

        [Fact]
        public void DurationClassesChangeAtEachMarker()
        {
            uint[] dips = { 199, 200, 499, 500, 999, 1000, 4999, 5000, 59999, 60000 };
            Assert.Equal(new[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5 }, dips.Select(ms => (int)Utils.DurationEnumFromTime(ms, Markers)));

            uint[] swells = { 499, 500, 4999, 5000, 59999, 60000 };
            Assert.Equal(new[] { 0, 1, 1, 2, 2, 3 }, swells.Select(ms => Utils.DurationEnumFromTimeSurge(ms, Markers)));
        }

        [Fact]
        public void AnInterruptionIsWhereThreeEventsOverlap()
        {
            DateTime t0 = new DateTime(2026, 1, 1, 12, 0, 0);
            var events = new List<KeyValuePair<DateTime, uint>>
            {
                new KeyValuePair<DateTime, uint>(t0, 10000),
                new KeyValuePair<DateTime, uint>(t0.AddSeconds(2), 10000),
                // It starts as the first one ends: no overlap with it.
                new KeyValuePair<DateTime, uint>(t0.AddSeconds(10), 5000),
            };
            Assert.Empty(Utils.Get3OverlappingEvents(events));

            events.Add(new KeyValuePair<DateTime, uint>(t0.AddSeconds(4), 10000));
            Assert.Equal(new[]
            {
                new KeyValuePair<DateTime, DateTime>(t0.AddSeconds(4), t0.AddSeconds(10)),
                new KeyValuePair<DateTime, DateTime>(t0.AddSeconds(10), t0.AddSeconds(12)),
            }, Utils.Get3OverlappingEvents(events));
        }

        [Fact]
        public void AnEventShowsItsPhaseTypeAndVolts()
        {
            var evt = new VoltageEventDoc { Type = 0x23, WorstVoltage = 18412, Duration = 100 };

            VisualVoltageEventDoc visual = VisualVoltageEventDoc.FromVoltageEvent(evt);

            Assert.Equal(2, visual.Phase);
            Assert.Equal(Utils.EventTypesDict[3], visual.Severity);
            Assert.Equal(184.12m, visual.WorstVoltage);
        }
    }
}
