/*
 * Holds three flag lists for phases, voltages and durations; nothing checks their lengths.
 */
using System.Collections.Generic;

namespace Aquarel_plus.Documents
{
    public class ParamEventDoc
    {
        public IList<bool> SelectedPhases { get; set; }

        public IList<bool> SelectedVoltages { get; set; }

        public IList<bool> SelectedDurations { get; set; }
    }
}
