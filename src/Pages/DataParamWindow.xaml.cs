/*
 * Adds to Tabs one tab per phase, each with one check box per frame value bound to
 * ParamData.SelectedPhaseValues[phase][value], then a last tab with one check box per other value
 * bound to ParamData.SelectedOtherValues[value].
 */
using System;
using System.Windows.Controls;
using Aquarel_plus.ViewModels;

namespace Aquarel_plus.Pages
{
    /// <summary>
    /// The columns of the data table: one check box per phase and value, and per other value.
    /// </summary>
    public partial class DataParamWindow : ParamWindow
    {
        public DataParamWindow()
        {
            InitializeComponent();
        }

        public void InitWithContext(MainViewModel context)
        {
            // The context is set before the check boxes are built, so their binding paths resolve
            // against this view model's ParamData.
            DataContext = context;
            for (int i = 0; i < Utils.PhasesEnumLength; i++)
            {
                WrapPanel panel = new WrapPanel { Orientation = Orientation.Vertical };
                for (int j = 0; j < Utils.FrameInfoGraphEnumLength; j++)
                    panel.Children.Add(NewCheckBox(context.FrameInfoList[j], String.Format("ParamData.SelectedPhaseValues[{0}][{1}]", i, j)));
                Tabs.Items.Add(new TabItem { Header = context.PhaseList[i], Content = panel });
            }

            WrapPanel other = new WrapPanel { Orientation = Orientation.Vertical };
            for (int i = 0; i < Utils.OtherInfoGraphEnumLength; i++)
                other.Children.Add(NewCheckBox(context.OtherInfoList[i], String.Format("ParamData.SelectedOtherValues[{0}]", i)));
            // The last tab's header is the PhaseList entry at the index of Phases.other.
            Tabs.Items.Add(new TabItem { Header = context.PhaseList[(int)Phases.other], Content = other });
        }
    }
}
