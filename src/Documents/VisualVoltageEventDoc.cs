/*
 * Turns a raw voltage event into a display row, scaling its worst voltage and splitting its type
 * byte into phase and severity.
 */
using System;

namespace Aquarel_plus.Documents
{
    public class VisualVoltageEventDoc : IDateDoc
    {
        public int Phase { get; set; }

        public string Severity { get; set; }

        //Date inherited from IDateDOc
        public DateTime Date { get; set; }

        public decimal WorstVoltage { get; set; }

        public uint Duration { get; set; }

        /// <summary>
        /// Type 0x26 gives Phase 2 and looks up severity key 6, and WorstVoltage 23012 becomes
        /// 230.12; Date and Duration are copied unchanged.
        /// </summary>
        public static VisualVoltageEventDoc FromVoltageEvent(VoltageEventDoc evt)
        {
            return new VisualVoltageEventDoc
            {
                WorstVoltage = evt.WorstVoltage / 100M,
                Duration = evt.Duration,
                Date = evt.Date,
                Phase = (evt.Type & 0xF0) >> 4,
                Severity = Utils.EventTypesDict[evt.Type & 0xF],
            };
        }
    }
}
