using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Aquarel_plus.Pages
{
    /// <summary>
    /// A parameter window: the view model shows it again and again, so closing only hides it.
    /// </summary>
    public class ParamWindow : Window
    {
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// A check box bound to the flag of the view model at path.
        /// </summary>
        protected static CheckBox NewCheckBox(string label, string path)
        {
            CheckBox box = new CheckBox { Content = label, Margin = new Thickness(4) };
            box.SetBinding(CheckBox.IsCheckedProperty, path);
            return box;
        }
    }
}
