/*
 * Fills three panels with check boxes bound to the view model's ParamEvent: one per phase, one per
 * event type of Utils.EventTypesDict, and one per duration class.
 */
using System;
using Aquarel_plus.ViewModels;

namespace Aquarel_plus.Pages
{
    /// <summary>
    /// The filter of the event list: phases, types and duration classes.
    /// </summary>
    public partial class EventParamWindow : ParamWindow
    {
        /// <summary>
        /// Six labels, in the order of the classes returned by Utils.DurationEnumFromTime; label i
        /// binds SelectedDurations[i].
        /// </summary>
        private static readonly string[] DurationNames = { "10 - 200 ms", "200 - 500 ms", "500 - 1000 ms", "1000 - 5000 ms",
            "5000 - 60000 ms", "60000 ms et plus" };

        public EventParamWindow()
        {
            InitializeComponent();
        }

        public void InitWithContext(MainViewModel context)
        {
            DataContext = context;
            for (int i = 0; i < Utils.PhasesEnumLength; i++)
                PhasePanel.Children.Add(NewCheckBox(context.PhaseList[i], String.Format("ParamEvent.SelectedPhases[{0}]", i)));
            // The binding index is the dictionary key, 0 to 6, not a loop counter.
            foreach (var type in Utils.EventTypesDict)
                TypePanel.Children.Add(NewCheckBox(type.Value, String.Format("ParamEvent.SelectedVoltages[{0}]", type.Key)));
            for (int i = 0; i < DurationNames.Length; i++)
                DurationPanel.Children.Add(NewCheckBox(DurationNames[i], String.Format("ParamEvent.SelectedDurations[{0}]", i)));
        }
    }
}
