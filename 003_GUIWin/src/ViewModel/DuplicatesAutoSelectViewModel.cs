/*
 * Backs a dialog that auto-selects duplicate files. The user picks four file-kind toggles and one
 * DuplicatesAutoSelectCriteria value. Apply passes the whole view model to the owning
 * DuplicatesViewModel.UpdateSelection in the background, then closes through the supplied close
 * action. Failures go to the main window's error lightbox. PersistCurrentValues takes a snapshot
 * that Cancel restores through RevertCurrentValues. The snapshot fields start at false and
 * default, so Persist must run before any Cancel, or a revert turns every toggle off.
 */
using Garleria.WPF;
using GUI.Win.Model;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Utilizr.Async;
using GetText;
using Action = System.Action;

namespace GUI.Win.ViewModel;

public class DuplicatesAutoSelectViewModel : ParentViewModel
{
    private bool _includePhotos = true;

    private bool _includeDocuments = true;

    private bool _includeVideos = true;

    private bool _includeOthers = true;

    private readonly Action _close;

    private readonly DuplicatesViewModel _viewModel;

    private bool _cachedIncludePhotos;

    private bool _cachedIncludeDocuments;

    private bool _cachedIncludeVideos;

    private bool _cachedIncludeOthers;

    private DuplicatesAutoSelectCriteria _cachedSelectedCriteria;

    /// <summary>
    /// True only when all four kinds are on; IncludedNothing is its opposite case. Neither has a
    /// backing field, so each Include setter re-raises both to keep bindings current.
    /// </summary>
    public bool IncludedEverything => IncludePhotos && IncludeVideos && IncludeDocuments && IncludeOthers;

    public bool IncludedNothing => !IncludePhotos && !IncludeVideos && !IncludeDocuments && !IncludeOthers;

    public bool IncludePhotos
    {
        get => _includePhotos;
        set
        {
            // The equality guard means assigning the same value raises nothing. A revert to
            // unchanged values is therefore silent.
            if (_includePhotos != value)
            {
                _includePhotos = value;
                OnPropertyChanged("IncludedEverything");
                OnPropertyChanged("IncludedNothing");
                OnPropertyChanged("IncludePhotos");
            }
        }
    }

    public bool IncludeDocuments
    {
        get => _includeDocuments;
        set
        {
            if (_includeDocuments != value)
            {
                _includeDocuments = value;
                OnPropertyChanged("IncludedEverything");
                OnPropertyChanged("IncludedNothing");
                OnPropertyChanged("IncludeDocuments");
            }
        }
    }

    public bool IncludeVideos
    {
        get => _includeVideos;
        set
        {
            if (_includeVideos != value)
            {
                _includeVideos = value;
                OnPropertyChanged("IncludedEverything");
                OnPropertyChanged("IncludedNothing");
                OnPropertyChanged("IncludeVideos");
            }
        }
    }

    public bool IncludeOthers
    {
        get => _includeOthers;
        set
        {
            if (_includeOthers != value)
            {
                _includeOthers = value;
                OnPropertyChanged("IncludedEverything");
                OnPropertyChanged("IncludedNothing");
                OnPropertyChanged("IncludeOthers");
            }
        }
    }

    /// <summary>
    /// Holds one wrapper per enum value, built once in the constructor and never changed afterward.
    /// </summary>
    public List<DuplicatesAutoSelectCriteriaWrapper> Criterias { get; }

    public ITranslatable Title { get; } = GetText.L._i("Auto-Select");

    private DuplicatesAutoSelectCriteria _selectedCriteria;

    public DuplicatesAutoSelectCriteria SelectedCriteria
    {
        get => _selectedCriteria;
        set
        {
            if (_selectedCriteria != value)
            {
                _selectedCriteria = value;
                OnPropertyChanged("SelectedCriteria");
            }
        }
    }

    public ICommand AutoSelectCommand { get; }

    public ITranslatable ButtonText { get; } = GetText.L._i("Select files that are:");

    public ICommand CancelCommand { get; }

    public ITranslatable CancelButtonText { get; } = GetText.L._i("Cancel");

    public ITranslatable CriteriaLabel { get; } = GetText.L._i("Files to select");

    public ITranslatable PhotoLabel { get; } = GetText.L._i("Photos");

    public ITranslatable DocumentLabel { get; } = GetText.L._i("Documents");

    public ITranslatable VideosLabel { get; } = GetText.L._i("Videos");

    public ITranslatable OthersLabel { get; } = GetText.L._i("Others");

    public DuplicatesAutoSelectViewModel(DuplicatesViewModel vm, Action close)
    {
        _close = close;
        _viewModel = vm;
        Criterias = new List<DuplicatesAutoSelectCriteriaWrapper>();
        // Enum.GetValues returns members sorted by underlying value, so Criterias[0] below is the
        // lowest-valued criterion. An empty enum would make that index throw.
        foreach (DuplicatesAutoSelectCriteria criteria in Enum.GetValues(typeof(DuplicatesAutoSelectCriteria)))
        {
            Criterias.Add(new DuplicatesAutoSelectCriteriaWrapper(criteria));
        }

        SelectedCriteria = Criterias[0].Criteria;
        AutoSelectCommand = new RelayCommand(Apply);
        CancelCommand = new RelayCommand(Cancel);
        // Every locale change re-raises the label bindings and refreshes each wrapper's localised
        // text.
        GetText.L.LocaleChanged += delegate
        {
            InitText();
        };
    }

    private void InitText()
    {
        // The ITranslatable objects are not replaced; raising these names only makes bindings read
        // them again.
        OnPropertyChanged("Title", "ButtonText", "CriteriaLabel", "CancelButtonText", "PhotoLabel", "DocumentLabel", "VideosLabel", "OthersLabel");
        Criterias.ForEach(delegate (DuplicatesAutoSelectCriteriaWrapper p)
        {
            p.InvalidateLocale();
        });
    }

    /// <summary>
    /// UpdateSelection runs through AsyncHelper.BeginExecute. Any exception that EndExecute
    /// rethrows in the completion callback goes to ShowError, and the dialog stays open. The outer
    /// catch covers failures in starting the call.
    /// </summary>
    private void Apply(object parameter = null)
    {
        try
        {
            AsyncHelper.BeginExecute(delegate
            {
                _viewModel.UpdateSelection(this);
            }, delegate (IAsyncResult ar)
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                    // Close is marshalled onto the application Dispatcher, so the close action
                    // runs on the UI thread rather than the completion callback's thread.
                    SafeInvoker.SafeInvoke(System.Windows.Application.Current.Dispatcher, Close);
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
    /// Closes first, then restores the toggles and criterion to the last PersistCurrentValues
    /// snapshot.
    /// </summary>
    private void Cancel(object parameter = null)
    {
        Close();
        RevertCurrentValues();
    }

    private void Close()
    {
        _close();
    }

    public void PersistCurrentValues()
    {
        _cachedIncludeDocuments = IncludeDocuments;
        _cachedIncludeOthers = IncludeOthers;
        _cachedIncludePhotos = IncludePhotos;
        _cachedIncludeVideos = IncludeVideos;
        _cachedSelectedCriteria = SelectedCriteria;
    }

    /// <summary>
    /// Each setter notifies only for values that actually change.
    /// </summary>
    public void RevertCurrentValues()
    {
        IncludeDocuments = _cachedIncludeDocuments;
        IncludeOthers = _cachedIncludeOthers;
        IncludePhotos = _cachedIncludePhotos;
        IncludeVideos = _cachedIncludeVideos;
        SelectedCriteria = _cachedSelectedCriteria;
    }

    /// <summary>
    /// For an exception message "Disk full", this shows "An error occurred: Disk full".
    /// </summary>
    internal static void ShowError(Exception ex)
    {
        var error = GetText.L._i("An error occurred: {0}", () => L.args(ex.Message));
        MainWindowViewModel.Instance.ShowErrorLightgbox(error);
    }
}
