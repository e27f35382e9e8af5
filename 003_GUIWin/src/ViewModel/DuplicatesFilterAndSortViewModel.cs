/*
 * Backs the page filter and sort dialog. It holds a minimum and maximum file-size range from two
 * exponential sliders and a DuplicatesSortOrder. Slider commands push ExponentialSliderValues into
 * MinimumSize and MaximumSize. Each setter refreshes its text, and when the new value crosses the
 * other bound it raises an out-of-bounds event, so a listener can move the other slider. Apply
 * passes this view model to DuplicatesViewModel.ApplySortFilter in the background and closes on
 * completion. Sizes are bytes, and 1073741824 (1 GiB) or more means no upper limit.
 */
using Garleria.WPF;
using GUI.Win.Controls;
using GUI.Win.Model;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Utilizr.Conversion;
using Utilizr.Async;
using GetText;
using Action = System.Action;

namespace GUI.Win.ViewModel;

public class DuplicatesFilterAndSortViewModel : ParentViewModel
{
    private ExponentialSliderValues _minimumSize = new ExponentialSliderValues(0.0, 0.0);

    /// <summary>
    /// Its second argument is 1073741824, the same 1 GiB threshold at which MaximumSizeText reports
    /// "Not Limited".
    /// </summary>
    private ExponentialSliderValues _maximumSize = new ExponentialSliderValues(1.0, 1073741824.0);

    private readonly Action _close;

    private readonly DuplicatesViewModel _viewModel;

    public ITranslatable Title { get; } = GetText.L._i("Page Filter & Sort Options");

    public ITranslatable MinimumSizeText
    {
        get
        {
            // Convert.ToInt64 rounds the double to the nearest whole byte, with ties going to the
            // even value, so 1536.5 becomes 1536.
            var minimumBytes = Convert.ToInt64(MinimumSize.DisplayValue);
            return GetText.L._i("At least {0}", () => L.args(ByteConverter.ToBytesString(minimumBytes, 0, false)));
        }
    }

    public ITranslatable MaximumSizeText
    {
        get
        {
            var maximumBytes = Convert.ToInt64(MaximumSize.DisplayValue);
            // A maximum of exactly 1024 MiB (1073741824) shows "Not Limited". 1023 MiB
            // (1072693248) shows "Up to" with the formatted size.
            if (maximumBytes >= 1073741824)
            {
                return "Not Limited".WrapAsTranslatable();
            }
            return GetText.L._i("Up to {0}", () => L.args(ByteConverter.ToBytesString(maximumBytes, 0, false)));
        }
    }

    public ITranslatable ButtonText { get; } = GetText.L._i("Apply");

    public ITranslatable CancelButtonText { get; } = GetText.L._i("Cancel");

    public ITranslatable MinimumSizeLabel { get; } = GetText.L._i("Minimum Size");

    public ITranslatable MaximumSizeLabel { get; } = GetText.L._i("Maximum Size");

    public ITranslatable SortByLabel { get; } = GetText.L._i("Sort By");

    /// <summary>
    /// The minimum slider spans 0 to 1073741824, with a middle value of 104857600 (100 MiB).
    /// </summary>
    public double MinimumSizeMinimumValue => 0.0;

    public double MinimumSizeMiddleValue => 1048576.0 * 100.0;

    public double MinimumSizeMaximumValue => 1024.0 * 1048576.0;

    public ICommand MinimumValueUpdatedCommand { get; }

    /// <summary>
    /// The maximum slider starts at 1 MiB (1048576) and shares the same middle and top as the
    /// minimum slider.
    /// </summary>
    public double MaximumSizeMinimumValue => 1048576.0;

    public double MaximumSizeMiddleValue => 1048576.0 * 100.0;

    public double MaximumSizeMaximumValue => 1024.0 * 1048576.0;

    public ICommand MaximumValueUpdatedCommand { get; }

    public ExponentialSliderValues MinimumSize
    {
        get
        {
            return _minimumSize;
        }
        set
        {
            // There is no equality guard, so every assignment raises both notifications.
            _minimumSize = value;
            OnPropertyChanged("MinimumSize", "MinimumSizeText");
            var min = value?.DisplayValue;
            var max = MaximumSize?.DisplayValue;
            // Lifted comparison on double?; the event fires only when both values exist and the
            // new minimum is strictly above the maximum. For example, a minimum of 200 MiB against
            // a maximum of 100 MiB raises MaximumOutOfBounds with the new minimum's values. Equal
            // values raise nothing.
            if (min > max && min.HasValue && max.HasValue)
            {
                OnMaximumOutOfBounds(value);
            }
        }
    }

    public ExponentialSliderValues MaximumSize
    {
        get
        {
            return _maximumSize;
        }
        set
        {
            _maximumSize = value;
            OnPropertyChanged("MaximumSize", "MaximumSizeText");
            var min = MinimumSize?.DisplayValue;
            var max = value?.DisplayValue;
            // Mirror case: lowering the maximum below the current minimum raises
            // MinimumOutOfBounds, carrying the new maximum's values.
            if (min > max && min.HasValue && max.HasValue)
            {
                OnMinimumOutOfBounds(value);
            }
        }
    }

    private DuplicatesSortOrder _selectedSortOrder;

    /// <summary>
    /// Holds one wrapper per enum value. Index 0, the lowest-valued order, becomes the initial
    /// selection.
    /// </summary>
    public List<DuplicatesSortOrderWrapper> SortOrders { get; }

    public DuplicatesSortOrder SelectedSortOrder
    {
        get
        {
            return _selectedSortOrder;
        }
        set
        {
            if (_selectedSortOrder != value)
            {
                _selectedSortOrder = value;
                OnPropertyChanged("SelectedSortOrder");
            }
        }
    }

    public ICommand OkayCommand { get; }

    public ICommand CancelCommand { get; }

    /// <summary>
    /// Each event is named for the bound that now lies out of range. Its args carry the values just
    /// set on the other slider.
    /// </summary>
    public event EventHandler<FilterSizeOutOfBoundsEventArgs> MinimumOutOfBounds;

    public event EventHandler<FilterSizeOutOfBoundsEventArgs> MaximumOutOfBounds;

    /// <summary>
    /// These are binary units, so 1 MB here is 1048576 bytes.
    /// </summary>
    public double Size1KB { get; } = 1024.0;


    public double Size1MB { get; } = 1024.0 * 1024.0;


    public double Size1GB { get; } = 1024.0 * 1024.0 * 1024.0;

    public DuplicatesFilterAndSortViewModel(DuplicatesViewModel vm, Action close)
    {
        _close = close;
        _viewModel = vm;
        SortOrders = new List<DuplicatesSortOrderWrapper>();
        foreach (DuplicatesSortOrder order in Enum.GetValues(typeof(DuplicatesSortOrder)))
        {
            SortOrders.Add(new DuplicatesSortOrderWrapper(order));
        }
        SelectedSortOrder = SortOrders[0].Order;
        OkayCommand = new RelayCommand(Apply);
        CancelCommand = new RelayCommand(Cancel);
        MinimumValueUpdatedCommand = new RelayCommand(UpdateMinimumSize);
        MaximumValueUpdatedCommand = new RelayCommand(UpdateMaximumSize);
        GetText.L.LocaleChanged += delegate
        {
            InitText();
        };
    }

    private void InitText()
    {
        // The computed size texts are included, so they rebuild in the new locale.
        OnPropertyChanged("Title", "ButtonText", "SortByLabel", "CancelButtonText", "MinimumSizeText", "MinimumSizeLabel", "MaximumSizeText", "MaximumSizeLabel");
        SortOrders.ForEach(delegate (DuplicatesSortOrderWrapper p)
        {
            p.InvalidateLocale();
        });
    }

    /// <summary>
    /// The completion callback calls Close directly, without dispatching to the UI thread.
    /// </summary>
    private void Apply(object parameter = null)
    {
        try
        {
            AsyncHelper.BeginExecute(delegate
            {
                _viewModel.ApplySortFilter(this);
            }, delegate (IAsyncResult ar)
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                    Close();
                }
                catch (Exception ex)
                {
                    ShowError(ex);
                }
            });
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
    }

    /// <summary>
    /// There is no snapshot or revert here, so edits made before Cancel remain on the view model.
    /// </summary>
    private void Cancel(object parameter = null)
    {
        Close();
    }

    private void UpdateMinimumSize(object parameter = null)
    {
        // Parameters that are not ExponentialSliderValues, including null, leave MinimumSize
        // unchanged.
        if (parameter is ExponentialSliderValues values)
        {
            MinimumSize = values;
        }
    }

    private void UpdateMaximumSize(object parameter = null)
    {
        if (parameter is ExponentialSliderValues values)
        {
            MaximumSize = values;
        }
    }

    protected virtual void OnMinimumOutOfBounds(ExponentialSliderValues values)
    {
        // With no subscribers the null-conditional makes this a no-op.
        MinimumOutOfBounds?.Invoke(this, new FilterSizeOutOfBoundsEventArgs(values));
    }

    protected virtual void OnMaximumOutOfBounds(ExponentialSliderValues values)
    {
        MaximumOutOfBounds?.Invoke(this, new FilterSizeOutOfBoundsEventArgs(values));
    }

    private void Close()
    {
        _close();
    }

    internal static void ShowError(Exception ex)
    {
        // The message is put on its own line, so "Disk full" displays as "An error occurred:"
        // followed by "Disk full" on the next line.
        var error = GetText.L._i("An error occurred:{0}{1}", () => L.args(Environment.NewLine, ex.Message));
        MainWindowViewModel.Instance.ShowErrorLightgbox(error);
    }
}

/// <summary>
/// Carries the slider values whose change pushed the other bound out of range.
/// </summary>
public class FilterSizeOutOfBoundsEventArgs : EventArgs
{
    public ExponentialSliderValues Values { get; }

    public FilterSizeOutOfBoundsEventArgs(ExponentialSliderValues values)
    {
        Values = values;
    }
}
