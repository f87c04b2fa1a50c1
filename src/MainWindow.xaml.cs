/*
 * Builds the main window, hands its two grids and its chart to one view model, and gives the chart
 * one X axis and one Y axis per name in AxisNames. Once the content has rendered, it creates the
 * user's folder under the application data folder and runs the view model's four Init steps before
 * giving the chart the view model's series.
 */
using System;
using System.IO;
using System.Windows;
using Aquarel_plus.ViewModels;
using LiveCharts.Wpf;

namespace Aquarel_plus
{
    public partial class MainWindow : Window
    {
        private readonly MainViewModel viewModel = new MainViewModel();

        public MainWindow()
        {
            InitializeComponent();

            viewModel.MainWindow = this;
            viewModel.DataGrid = DataTable;
            viewModel.EventGrid = EventTable;
            viewModel.ChartGraph = Chart;
            Chart.AxisX.Add(new Axis());
            // The Y axes are added in the order of AxisNames, so an axis index from
            // FrameAxisIdxList names the axis at that position.
            foreach (String name in viewModel.AxisNames)
                Chart.AxisY.Add(new Axis { Title = name });
            DataContext = viewModel;
        }

        // The parameter windows are owned by this one, so the view model starts once it is shown.
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // BaseFolder is set before InitCampagne, which builds the contact paths from it.
            viewModel.BaseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Analyseur");
            Directory.CreateDirectory(viewModel.BaseFolder);
            viewModel.InitCampagne();
            viewModel.InitData();
            viewModel.InitEvenement();
            viewModel.InitGraphique();
            Chart.Series = viewModel.SeriesGraph;
        }
    }
}
