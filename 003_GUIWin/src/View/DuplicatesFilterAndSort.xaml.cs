using System.Windows;
using System.Windows.Controls;
using GUI.Win.Controls;
using GUI.Win.ViewModel;

namespace GUI.Win.View
{
    public partial class DuplicatesFilterAndSort : UserControl
    {
        private readonly DuplicatesFilterAndSortViewModel _viewModel;

        /// <summary>
        /// The handlers read _viewModel, so it is assigned before the sliders get their starting
        /// values.
        /// </summary>
        public DuplicatesFilterAndSort(DuplicatesFilterAndSortViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            MinimumSlider.Value = viewModel.MinimumSize.SliderValue;
            MaximumSlider.Value = viewModel.MaximumSize.SliderValue;
            // A slider pushed past the other one moves the other one with it.
            viewModel.MinimumOutOfBounds += (s, e) => MinimumSlider.Value = e.Values.SliderValue;
            viewModel.MaximumOutOfBounds += (s, e) => MaximumSlider.Value = e.Values.SliderValue;
            DataContext = viewModel;
        }

        /// <summary>
        /// The null check covers ValueChanged raised before the constructor has assigned
        /// _viewModel.
        /// </summary>
        private void MinimumSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider position is mapped through this bound's own minimum, middle and maximum
            // values.
            _viewModel?.MinimumValueUpdatedCommand.Execute(ExponentialSliderValues.FromSlider(e.NewValue,
                _viewModel.MinimumSizeMinimumValue, _viewModel.MinimumSizeMiddleValue, _viewModel.MinimumSizeMaximumValue));
        }

        private void MaximumSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _viewModel?.MaximumValueUpdatedCommand.Execute(ExponentialSliderValues.FromSlider(e.NewValue,
                _viewModel.MaximumSizeMinimumValue, _viewModel.MaximumSizeMiddleValue, _viewModel.MaximumSizeMaximumValue));
        }
    }
}
