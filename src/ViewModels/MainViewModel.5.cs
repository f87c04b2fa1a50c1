using Aquarel_plus.Controls;
using Aquarel_plus.Documents;
using Aquarel_plus.Pages;
using LiveCharts;
using LiveCharts.Configurations;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes.Charts;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using Xceed.Wpf.Toolkit;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows;

namespace Aquarel_plus.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Groups one loaded recording with the event lists and value containers built from it,
        /// each kept alongside a filtered copy for display.
        /// </summary>
        public struct DataEntry
        {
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
