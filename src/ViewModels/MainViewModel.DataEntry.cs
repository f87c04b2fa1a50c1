using Aquarel_plus.Controls;
using Aquarel_plus.Documents;
using Aquarel_plus.Pages;
using LiveCharts;
using LiveCharts.Configurations;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows;

namespace Aquarel_plus.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Groups one loaded recording with the event lists and value containers built from it,
        /// each kept alongside a filtered copy for display. It is also a row of the data table: a
        /// Date and the Values under their binding names.
        /// </summary>
        public class DataEntry
        {
            public DateTime Date { get; set; }
            public Dictionary<string, decimal> Values { get; set; } = new Dictionary<string, decimal>();

            public List<VisualTCFMEventDoc> TCFMEvents { get; set; }

            public List<VisualVoltageEventDoc> Evts { get; set; }
            public List<VisualVoltageEventDoc> EvtsFiltered { get; set; }

            /// <summary>
            /// One container per phase; the filtered array is expected to line up index for index
            /// with the unfiltered one.
            /// </summary>
            public ModelContainer[] PhaseValuesContainers { get; set; }
            public ModelContainer[] PhaseValuesFilteredContainers { get; set; }

            public ModelContainer OtherValuesContainer { get; set; }
            public ModelContainer OtherValuesFilteredContainer { get; set; }
            public DataDoc DataDoc { get; set; }
            public string Name { get; set; }
        }

    }
}
