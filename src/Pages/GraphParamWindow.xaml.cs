/*
 * Builds one row per curve in the Rows grid, with a check box, a type combo box over PhaseList, a
 * value combo box and a colour text box, and writes each user change straight into the view
 * model's ParamGraph lists at that curve's slot. When the view model raises a change of
 * ParamGraph, Fill copies all the settings back into the controls. The filling flag makes the
 * handlers ignore changes made by code, so Fill and ChangeType do not write back what they only
 * display.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Aquarel_plus.ViewModels;

namespace Aquarel_plus.Pages
{
    /// <summary>
    /// The 10 curves of the chart: active, type, value and colour. The value list depends on the
    /// type, so the controls are filled from ParamGraph by code and write back what the user
    /// changes.
    /// </summary>
    public partial class GraphParamWindow : ParamWindow
    {
        private const int Count = 10;
        private readonly CheckBox[] actives = new CheckBox[Count];
        private readonly ComboBox[] types = new ComboBox[Count];
        private readonly ComboBox[] values = new ComboBox[Count];
        private readonly TextBox[] colors = new TextBox[Count];
        private MainViewModel context;
        /// <summary>
        /// True while code sets the controls; the selection handlers then return without touching
        /// ParamGraph.
        /// </summary>
        private bool filling;

        public GraphParamWindow()
        {
            InitializeComponent();
        }

        public void InitWithContext(MainViewModel context)
        {
            this.context = context;
            DataContext = context;
            for (int i = 0; i < Count; i++)
            {
                // A separate copy of i per pass: the for variable is shared by all passes, so
                // handlers capturing i would all see Count.
                int slot = i;
                actives[i] = new CheckBox { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
                actives[i].Click += (s, e) => context.ParamGraph.ActiveList[slot] = actives[slot].IsChecked == true;
                types[i] = new ComboBox { Margin = new Thickness(4), ItemsSource = context.PhaseList };
                types[i].SelectionChanged += (s, e) => ChangeType(slot);
                values[i] = new ComboBox { Margin = new Thickness(4) };
                values[i].SelectionChanged += (s, e) =>
                {
                    // SelectedIndex is -1 when nothing is selected, and that value is not stored.
                    if (!filling && values[slot].SelectedIndex >= 0)
                        context.ParamGraph.ValueList[slot] = values[slot].SelectedIndex;
                };
                colors[i] = new TextBox { Margin = new Thickness(4) };
                colors[i].LostFocus += (s, e) => ChangeColor(slot);

                Rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Control[] row = { actives[i], types[i], values[i], colors[i] };
                for (int c = 0; c < row.Length; c++)
                {
                    // Curve i goes to grid row i + 1, and its controls to columns 0 to 3 in the
                    // order check box, type, value, colour.
                    Grid.SetRow(row[c], i + 1);
                    Grid.SetColumn(row[c], c);
                    Rows.Children.Add(row[c]);
                }
            }
            Rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ThresholdBox.Click += (s, e) => context.ParamGraph.IsThresholdActive = ThresholdBox.IsChecked == true;

            // Fill runs only on this notification, so the controls stay empty until the view model
            // raises ParamGraph.
            context.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ParamGraph")
                    Fill();
            };
        }

        private void Fill()
        {
            filling = true;
            for (int i = 0; i < Count; i++)
            {
                actives[i].IsChecked = context.ParamGraph.ActiveList[i];
                // Setting the type fires ChangeType, which returns at once because filling is set.
                types[i].SelectedIndex = context.ParamGraph.TypeList[i];
                // The value list is set before the value index, so the index is read against the
                // list of this curve's type.
                values[i].ItemsSource = ValueNames(context.ParamGraph.TypeList[i]);
                values[i].SelectedIndex = context.ParamGraph.ValueList[i];
                colors[i].Text = context.ParamGraph.ColorList[i].ToString();
            }
            ThresholdBox.IsChecked = context.ParamGraph.IsThresholdActive;
            filling = false;
        }

        // A new type changes the list of values, so the curve takes its first value.
        private void ChangeType(int slot)
        {
            if (filling)
                return;
            // Example: switching curve 2 to the type at Phases.other stores that type and value 0,
            // and its value box then lists OtherInfoList from "Puissance apparente totale".
            context.ParamGraph.TypeList[slot] = types[slot].SelectedIndex;
            context.ParamGraph.ValueList[slot] = 0;
            filling = true;
            values[slot].ItemsSource = ValueNames(types[slot].SelectedIndex);
            values[slot].SelectedIndex = 0;
            filling = false;
        }

        private void ChangeColor(int slot)
        {
            try
            {
                // The text may be a colour name or a # hex code, e.g. "Red"; text that cannot be
                // converted throws, and the catch puts back the stored colour's text, so ColorList
                // keeps its last valid value.
                context.ParamGraph.ColorList[slot] = (Color)ColorConverter.ConvertFromString(colors[slot].Text);
            }
            catch (Exception)
            {
                colors[slot].Text = context.ParamGraph.ColorList[slot].ToString();
            }
        }

        private List<string> ValueNames(int type)
        {
            // Only the type equal to Phases.other lists the other values; every phase type lists
            // the frame values.
            return type == (int)Phases.other ? context.OtherInfoList : context.FrameInfoList;
        }
    }
}
