/*
 * Runs the duplicate-file search screen from start to finish: the intro, scan progress, a results
 * list with filter, sort and auto-select, delete confirmation, cleaning progress and the done
 * view. One lazily created instance subscribes to a WinFileDuplicatesManagement engine. Its
 * ItemFound and ItemScanned events feed progress, ScanCompleted turns the found groups into
 * _rawResults and the displayed Results list, and ItemDeleted and CleanCompleted drive the
 * cleaning view. Results is a flat list in which an expanded group's items sit directly after the
 * group row, and selection and the arrow-key commands walk that list. A scan starts only from the
 * Stopped state, and ResetValues is what puts everything back there. The class also reports into
 * Smart Scan through the segment flags and the inline duplicates results view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using static Engine.Win.SSApp;
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Util;
using GUI.Win.View;
using GUI.Win.View.SmartScan;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.User;
using SystemToolsWindows.DuplicateFiles;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Extensions;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Util;
using Garleria.WPF;
using Garleria.WPF.Model;
using Garleria.WPF.Util;
using WC = System.Windows.Controls;
using ByteConverter = Utilizr.Conversion.ByteConverter;

namespace GUI.Win.ViewModel
{
	/// <summary>
	/// The constructor is private, so Instance is the only way to get this view model. Every lazily
	/// built view gets this instance as its DataContext.
	/// </summary>
	public class DuplicatesViewModel : ParentViewModel, INavigationProvider, IScanIntroViewModel, IScanProgressViewModel, ICleanProgressViewModel, ICleanDoneViewModel, IRestrictedViewModel, SmartScan.ISmartScanScannerViewModel, SmartScan.ISmartScanResultsNavReturnableViewModel
	{
		/// <summary>
		/// Signature for SelectedDuplicateGroupChanged and SelectedDuplicateItemChanged. The
		/// argument is the row that just became selected.
		/// </summary>
		public delegate void SelectionChanged(IFileDuplicateListViewItem item);

		/// <summary>
		/// Created on the first read of Instance and reused after that.
		/// </summary>
		private static DuplicatesViewModel _instance;

		private ITranslatable _resultsHeaderFilteredText;

		private LightBoxInfo _currentLightBox;

		/// <summary>
		/// The displayed rows. These are the groups that pass the current filter, in sort order,
		/// with the items of each expanded group inserted after it. The list is replaced rather
		/// than edited whenever a change must reach the view.
		/// </summary>
		private List<IFileDuplicateListViewItem> _results;

		/// <summary>
		/// True only when a scan found groups but the current size filter hides all of them.
		/// </summary>
		private bool _filteredTooMany;

		/// <summary>
		/// Snapshot of every item marked IsDeletePending, taken by ConfirmDelete. It is handed to
		/// StartCleanAsync and used as the denominator for cleaning progress in ItemDeleted.
		/// </summary>
		private List<IFileDuplicateItem> _confirmDeleteFiles;

		private bool _showConfirmDeleteWarning;

		private IFileDuplicateListViewItem _selected;

		/// <summary>
		/// Row index in Results, bound from the view. The up and down arrow commands read it to
		/// find the neighbouring rows.
		/// </summary>
		private int _selectedIndex;

		/// <summary>
		/// Keeps the group of the latest selection even when Selected itself is an item row.
		/// UpdatePreview reads it for group previews.
		/// </summary>
		private WinFileDuplicateGroup _lastSelectedGroup;

		/// <summary>
		/// Keeps the latest item selection, so that choosing a group row can keep the preview on
		/// that item when it belongs to the group.
		/// </summary>
		private WinFileDuplicateItem _lastSelectedItem;

		private double _progressPercent;

		private OperationControlState _progressState;

		private string _progressCurrentObject;

		private bool _hasScanned;

		/// <summary>
		/// Set when a scan finishes while Smart Scan is scanning.
		/// </summary>
		private bool _hasScannedAsSegmentInCurrentSmartScan;

		/// <summary>
		/// Set when a scan finds nothing or a clean completes. Cleared by ResetValues.
		/// </summary>
		private bool _isSmartScanSegmentSatisfied;

		/// <summary>
		/// Reset to false by each StartScan. When true, CleanCompleted dismisses the results
		/// straight away and the free or trial nag lightbox may be shown.
		/// </summary>
		private bool _cleaningViaSmartScanResults;

		private bool _hasCleaned;

		private string _previewedFilePath;

		/// <summary>
		/// ApplySortFilter sets this false and then true. Because the setter ignores equal values,
		/// this pair of steps makes sure a change notification fires even when the flag is already
		/// true.
		/// </summary>
		private bool _resetScrollViewToTop;

		/// <summary>
		/// Hidden whenever the nav item is unshown. While shown, DismissResults returns the user to
		/// the Smart Scan results.
		/// </summary>
		private bool _showSmartScanResultsNavButton;

		/// <summary>
		/// Number of duplicates removed in the current clean, taken from ItemDeleted.
		/// </summary>
		private readonly DataPointInfo _filesRemovedDataPoint;

		/// <summary>
		/// Bytes freed in the current clean, taken from ItemDeleted.
		/// </summary>
		private readonly DataPointInfo _spaceRegainedDataPoint;

		/// <summary>
		/// Supplies the scan percentage. Each PercentChanged is copied into ProgressPercent.
		/// </summary>
		private readonly SSProgressEstimator _progressEstimator;

		/// <summary>
		/// The engine that does the scanning and deleting. All of its events are wired once, in the
		/// constructor.
		/// </summary>
		private readonly WinFileDuplicatesManagement _fileDuplicatesManagement;

		/// <summary>
		/// Every group from the last scan, ordered by the original item's file name. Filtering only
		/// flags groups through FilterMatch and never removes them from this list. The field is
		/// null before the first scan completes.
		/// </summary>
		private List<WinFileDuplicateGroup> _rawResults;

		/// <summary>
		/// The views are built on first use. NavItemVm.View switches between the scan, results and
		/// removal views.
		/// </summary>
		private readonly LazyUI _guiScan;

		private readonly LazyUI _guiScanResults;

		private readonly LazyUI _guiRemoval;

		private readonly LazyLoadDispatch<DuplicatesConfirm> _guiConfirm;

		private readonly LazyLoadDispatch<Warning> _guiError;

		/// <summary>
		/// Set by StopScan or by a scan that failed to start. ScanComplete checks it to throw
		/// results away and reset.
		/// </summary>
		private bool _cancelScan;

		/// <summary>
		/// The filter dialog's last minimum, maximum and sort order. They are restored when
		/// FilterAndSort reopens the dialog and cleared by ResetValues.
		/// </summary>
		private ExponentialSliderValues _cachedMinBytesFilter;

		private ExponentialSliderValues _cachedMaxBytesFilter;

		private DuplicatesSortOrder? _cachedSortOrder;

		/// <summary>
		/// The auto-select dialog's view model, cached only after UpdateSelection has been applied,
		/// so the next AutoSelect shows the same choices.
		/// </summary>
		private DuplicatesAutoSelectViewModel _cachedAutoSelectVm;

		public event SelectionChanged SelectedDuplicateGroupChanged;

		public event SelectionChanged SelectedDuplicateItemChanged;

		public event EventHandler ScanCompleted;

		public event EventHandler<PercentEventArgs> ProgressPercentChanged;

		public event EventHandler<SmartScan.SmartScanEventArgs> SmartScanError;

		/// <summary>
		/// The null check and assignment are a plain lazy initialisation with no lock.
		/// </summary>
		public static DuplicatesViewModel Instance => _instance ?? (_instance = new DuplicatesViewModel());

		public NavigationItemViewModel NavItemVm { get; }

		/// <summary>
		/// Free users may use the feature only until their free scan grace period has expired.
		/// </summary>
		public bool AllowedOnFree => !Loadable<Account>.Instance.FreeScanGracePeriodExpired;

		public bool AllowedOnExpiredTrial { get; }

		public ICommand ScanIntroScanCommand { get; }

		public ICommand AutoSelectCommand { get; }

		public ICommand FilterCommand { get; }

		public ICommand SettingsCommand { get; }

		public ICommand ResultItemLeftArrowCommand { get; }

		public ICommand ResultItemRightArrowCommand { get; }

		public ICommand ResultItemUpArrowCommand { get; }

		public ICommand ResultItemDownArrowCommand { get; }

		public ICommand ResultItemCheckCommand { get; }

		public ICommand ShowCustomScanOptionsCommand { get; }

		public ICommand SmartScanResultsNavBackCommand { get; }

		public ICommand ScanProgressPauseCommand { get; }

		public ICommand ScanProgressResumeCommand { get; }

		public ICommand ScanProgressStopCommand { get; }

		public ICommand ScanProgressShowIntroCommand { get; }

		public ICommand ScanResultsConfirmDeleteCommand { get; }

		public ICommand ScanResultsDeleteCommand { get; }

		public ICommand ScanResultsDismissCommand { get; }

		public ICommand ScanResultsCancelDeleteCommand { get; }

		public ICommand CleanDoneButtonCommand { get; }

		public ICommand CleanDoneDismissButtonCommand { get; }

		/// <summary>
		/// The count is the engine's total found count, and the size is the found byte total
		/// formatted with zero decimal places.
		/// </summary>
		public ITranslatable ResultsHeaderText => L._ip("%1$s file duplicate issues found (%2$s)", "%1$s file duplicates issues found (%2$s)", () => FilesScannedDataPoint.Total, () => L.args(FilesScannedDataPoint.Total, ByteConverter.ToBytesString(SpaceScannedDataPoint.Total, 0)));

		/// <summary>
		/// Null when no size bound is active. ApplySortFilter then leaves only ResultsHeaderText to
		/// describe the results.
		/// </summary>
		public ITranslatable ResultsHeaderFilteredText
		{
			get
			{
				return _resultsHeaderFilteredText;
			}
			set
			{
				if (object.Equals(_resultsHeaderFilteredText, value))
				{
					return;
				}
				_resultsHeaderFilteredText = value;
				OnPropertyChanged("ResultsHeaderFilteredText");
			}
		}

		/// <summary>
		/// Depends on the account type. RefreshCleanDoneView raises it again when AppState reports
		/// that the account type changed.
		/// </summary>
		public ITranslatable CleanDoneTitle
		{
			get
			{
				if (Loadable<Account>.Instance.IsFreeOrEvaluation)
				{
					return L._ip("%1$s has removed %3$s duplicates and saved you %4$s!", "Your %1$s trial has removed %3$s duplicates and saved you %4$s!", () => _filesRemovedDataPoint.Total, () => L.args(Loadable<Config>.Instance.BrandDisplayName, _filesRemovedDataPoint.Total, ByteConverter.ToBytesString(_spaceRegainedDataPoint.Total, 2)));
				}
				return L._i("Duplicate files cleaned");
			}
		}

		public ITranslatable CleanDoneButtonText
		{
			get
			{
				if (Loadable<Account>.Instance.IsFreeOrEvaluation)
				{
					return L._i("Get Full Access");
				}
				return L._i("Return to Scan Page");
			}
		}

		/// <summary>
		/// Picks one of three texts: free scan trial, evaluation trial, or otherwise the subscriber
		/// summary of removed count and freed space.
		/// </summary>
		public ITranslatable CleanDoneText
		{
			get
			{
				if (Loadable<Account>.Instance.IsFreeScanTrial)
				{
					// The grace period is whole hours divided with integer division, so 72 hours
					// shows 3 days and 47 hours shows 1 day.
					return L._i("Safeguard your privacy! Your free trial gives you complete access and protection for %1$d days then we just need one small payment to keep giving you complete protection.", () => L.args(Loadable<Account>.Instance.FreeScanGracePeriodHours / 24));
				}
				if (Loadable<Account>.Instance.IsEvaluationTrial)
				{
					ITranslatable a = L._ip("%1$s Total Security gives you complete protection and removes issues like these automatically. Your trial expires in %3$s days. ", "%1$s Total Security gives you complete protection and removes issues like these automatically. Your trial expires in %3$s day.", () => Loadable<Account>.Instance.DaysUntilExpiry, () => L.args(Loadable<Config>.Instance.BrandDisplayName, Loadable<Account>.Instance.DaysUntilExpiry));
					ITranslatable b = L._i("View full access now");
					// The two evaluation messages are joined with a space into one wrapped
					// translatable, so the view gets them as a single text.
					return (a.Translation + " " + b.Translation).WrapAsTranslatable();
				}
				return L._ip("%1$s has removed %3$s duplicates and saved you %4$s!", "Your subscription enables us to remove duplicates automatically! %1$s has removed %3$s duplicates and saved you %4$s!", () => _filesRemovedDataPoint.Total, () => L.args(Loadable<Config>.Instance.BrandDisplayName, _filesRemovedDataPoint.Total, ByteConverter.ToBytesString(_spaceRegainedDataPoint.Total, 2)));
			}
		}

		public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }

		public ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }

		public bool ShowScanProgressControls { get; }

		public LightBoxInfo CurrentLightBox
		{
			get
			{
				return _currentLightBox;
			}
			set
			{
				if (object.Equals(_currentLightBox, value))
				{
					return;
				}
				_currentLightBox = value;
				OnPropertyChanged("CurrentLightBox");
			}
		}

		/// <summary>
		/// List&lt;T&gt; compares by reference, so editing the current list in place raises
		/// nothing. Callers must assign a new list for the view to update.
		/// </summary>
		public List<IFileDuplicateListViewItem> Results
		{
			get
			{
				return _results;
			}
			set
			{
				if (Equals(Results, value))
				{
					return;
				}
				_results = value;
				OnPropertyChanged("Results");
			}
		}

		public bool FilteredTooMany
		{
			get
			{
				return _filteredTooMany;
			}
			set
			{
				if (_filteredTooMany == value)
				{
					return;
				}
				_filteredTooMany = value;
				OnPropertyChanged("FilteredTooMany");
			}
		}

		public List<IFileDuplicateItem> ConfirmDeleteFiles
		{
			get
			{
				return _confirmDeleteFiles;
			}
			set
			{
				if (Equals(ConfirmDeleteFiles, value))
				{
					return;
				}
				_confirmDeleteFiles = value;
				OnPropertyChanged("ConfirmDeleteFiles");
			}
		}

		public bool ShowConfirmDeleteWarning
		{
			get
			{
				return _showConfirmDeleteWarning;
			}
			set
			{
				if (_showConfirmDeleteWarning == value)
				{
					return;
				}
				_showConfirmDeleteWarning = value;
				OnPropertyChanged("ShowConfirmDeleteWarning");
			}
		}

		/// <summary>
		/// There is no equality check, so each assignment raises Selected again. The setter keeps
		/// LastSelectedGroup, LastSelectedItem and the preview consistent with the new row's type.
		/// </summary>
		public IFileDuplicateListViewItem Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				_selected = value;
				OnPropertyChanged("Selected");
				WinFileDuplicateGroup winFileDuplicateGroup = value as WinFileDuplicateGroup;
				if (winFileDuplicateGroup != null)
				{
					LastSelectedGroup = winFileDuplicateGroup;
					// Raised explicitly even though the setter above raises when the value
					// changes, so bindings refresh even when the same group is chosen again.
					OnPropertyChanged("LastSelectedGroup");
					OnSelectedDuplicateGroupChanged(value);
					UpdatePreview(fromGroupNotItem: true);
					// When the remembered item is outside this group, the first item of the group
					// takes its place. The preview then ends on that item's path instead of the
					// group's original.
					if (!winFileDuplicateGroup.AllItems.Any((IFileDuplicateItem p) => p == LastSelectedItem))
					{
						LastSelectedItem = (WinFileDuplicateItem)winFileDuplicateGroup.AllItems.FirstOrDefault();
						OnPropertyChanged("LastSelectedItem");
						OnSelectedDuplicateItemChanged(LastSelectedItem);
						UpdatePreview(fromGroupNotItem: false);
					}
					return;
				}
				// Item rows rely on OwnerGroup, which ScanComplete assigns, to update the
				// remembered group as well.
				WinFileDuplicateItem winFileDuplicateItem = value as WinFileDuplicateItem;
				if (winFileDuplicateItem != null)
				{
					LastSelectedItem = winFileDuplicateItem;
					LastSelectedGroup = winFileDuplicateItem.OwnerGroup;
					OnPropertyChanged("LastSelectedItem", "LastSelectedGroup");
					OnSelectedDuplicateItemChanged(value);
					UpdatePreview(fromGroupNotItem: false);
				}
				else
				{
					// Null, or any other row type, clears both remembered selections and the
					// preview.
					LastSelectedGroup = null;
					LastSelectedItem = null;
					PreviewedFilePath = null;
				}
			}
		}

		public int SelectedIndex
		{
			get
			{
				return _selectedIndex;
			}
			set
			{
				if (_selectedIndex == value)
				{
					return;
				}
				_selectedIndex = value;
				OnPropertyChanged("SelectedIndex");
			}
		}

		public WinFileDuplicateGroup LastSelectedGroup
		{
			get
			{
				return _lastSelectedGroup;
			}
			private set
			{
				if (object.Equals(_lastSelectedGroup, value))
				{
					return;
				}
				_lastSelectedGroup = value;
				OnPropertyChanged("LastSelectedGroup");
			}
		}

		public WinFileDuplicateItem LastSelectedItem
		{
			get
			{
				return _lastSelectedItem;
			}
			private set
			{
				if (object.Equals(_lastSelectedItem, value))
				{
					return;
				}
				_lastSelectedItem = value;
				OnPropertyChanged("LastSelectedItem");
			}
		}

		/// <summary>
		/// Every assignment raises the property and the ProgressPercentChanged event. Cleaning sets
		/// fractions from 0.0 to 1.0 here, and scanning gets its values from the progress
		/// estimator.
		/// </summary>
		public double ProgressPercent
		{
			get
			{
				return _progressPercent;
			}
			set
			{
				_progressPercent = value;
				OnPropertyChanged("ProgressPercent");
				OnProgressPercentChanged(value);
			}
		}

		public OperationControlState ProgressState
		{
			get
			{
				return _progressState;
			}
			set
			{
				if (_progressState == value)
				{
					return;
				}
				_progressState = value;
				OnPropertyChanged("ProgressState");
			}
		}

		public string ProgressCurrentObject
		{
			get
			{
				return _progressCurrentObject;
			}
			set
			{
				if (string.Equals(_progressCurrentObject, value, StringComparison.Ordinal))
				{
					return;
				}
				_progressCurrentObject = value;
				OnPropertyChanged("ProgressCurrentObject");
			}
		}

		/// <summary>
		/// The computed HasScannedAndFoundIssues, HasScannedAndFoundNoIssues and
		/// SegmentIconAndState properties depend on this flag, so they are raised with it.
		/// </summary>
		public bool HasScanned
		{
			get
			{
				return _hasScanned;
			}
			set
			{
				if (_hasScanned == value)
				{
					return;
				}
				_hasScanned = value;
				OnPropertyChanged("HasScanned");
				OnPropertyChanged("HasScannedAndFoundIssues");
				OnPropertyChanged("HasScannedAndFoundNoIssues");
				OnPropertyChanged("SegmentIconAndState");
			}
		}

		/// <summary>
		/// False both before any scan, when _rawResults is null, and after ResetValues has emptied
		/// it.
		/// </summary>
		public bool HasIssues
		{
			get
			{
				List<WinFileDuplicateGroup> rawResults = _rawResults;
				if (rawResults == null)
				{
					return false;
				}
				return rawResults.Any();
			}
		}

		/// <summary>
		/// Both this and HasScannedAndFoundNoIssues are false until a scan completes.
		/// </summary>
		public bool HasScannedAndFoundIssues
		{
			get
			{
				if (HasScanned)
				{
					return HasIssues;
				}
				return false;
			}
		}

		public bool HasScannedAndFoundNoIssues
		{
			get
			{
				if (HasScanned)
				{
					return !HasIssues;
				}
				return false;
			}
		}

		public bool HasScannedAsSegmentInCurrentSmartScan
		{
			get
			{
				return _hasScannedAsSegmentInCurrentSmartScan;
			}
			set
			{
				if (_hasScannedAsSegmentInCurrentSmartScan == value)
				{
					return;
				}
				_hasScannedAsSegmentInCurrentSmartScan = value;
				OnPropertyChanged("HasScannedAsSegmentInCurrentSmartScan");
			}
		}

		public bool IsSmartScanSegmentSatisfied
		{
			get
			{
				return _isSmartScanSegmentSatisfied;
			}
			set
			{
				if (_isSmartScanSegmentSatisfied == value)
				{
					return;
				}
				_isSmartScanSegmentSatisfied = value;
				OnPropertyChanged("IsSmartScanSegmentSatisfied");
			}
		}

		public string ScannerKeyName => "DuplicatesViewModel";

		public SharedDesktop.Model.HealthStatus HealthStatus { get; }

		/// <summary>
		/// When this is set, the clean was started from Smart Scan results rather than this screen.
		/// StartScan clears it.
		/// </summary>
		public bool CleaningViaSmartScanResults
		{
			get
			{
				return _cleaningViaSmartScanResults;
			}
			set
			{
				if (_cleaningViaSmartScanResults == value)
				{
					return;
				}
				_cleaningViaSmartScanResults = value;
				OnPropertyChanged("CleaningViaSmartScanResults");
			}
		}

		public bool HasCleaned
		{
			get
			{
				return _hasCleaned;
			}
			set
			{
				if (_hasCleaned == value)
				{
					return;
				}
				_hasCleaned = value;
				OnPropertyChanged("HasCleaned");
			}
		}

		public bool CleanDoneShowingUpgrade => Loadable<Account>.Instance.IsFreeOrEvaluation;

		public string PreviewedFilePath
		{
			get
			{
				return _previewedFilePath;
			}
			set
			{
				if (string.Equals(_previewedFilePath, value, StringComparison.Ordinal))
				{
					return;
				}
				_previewedFilePath = value;
				OnPropertyChanged("PreviewedFilePath");
			}
		}

		public bool ResetScrollViewToTop
		{
			get
			{
				return _resetScrollViewToTop;
			}
			set
			{
				if (_resetScrollViewToTop == value)
				{
					return;
				}
				_resetScrollViewToTop = value;
				OnPropertyChanged("ResetScrollViewToTop");
			}
		}

		public bool ShowSmartScanResultsNavButton
		{
			get
			{
				return _showSmartScanResultsNavButton;
			}
			set
			{
				if (_showSmartScanResultsNavButton == value)
				{
					return;
				}
				_showSmartScanResultsNavButton = value;
				OnPropertyChanged("ShowSmartScanResultsNavButton");
			}
		}

		public bool AllowedOnTrial { get; } = true;

		public ITranslatable ScanIntroTitle { get; } = L._i("Duplicate File Search");

		public ITranslatable ScanIntroText { get; } = L._i("Unnecessary duplicate files could be clogging up your storage and slowing down your device. %1$s ® can safely search for and remove unnecessary duplicate files.", () => L.args(Loadable<Config>.Instance.BrandDisplayName));

		public ITranslatable ScanIntroButtonText { get; } = L._i("button_start_scan");

		public string ScanIntroGhostIcon { get; } = "duplicate_files";

		public ITranslatable SettingsToolTip { get; } = L._i("tooltip_options");

		public ITranslatable FilterToolTip { get; } = L._i("Filter/Sort");

		public ITranslatable AutoSelectToolTip { get; } = L._i("Auto-select");

		public ITranslatable SmartScanResultsNavBackToolTip { get; } = L._i("Back to Smart Scan");

		public string ProgressCircleIcon { get; } = "duplicate_files";

		public ITranslatable ScanProgressTitle { get; } = L._i("Duplicate File Search - Working");

		public ITranslatable ScanProgressNoIssuesTitle { get; } = L._i("Duplicate File Search - Complete");

		public ITranslatable ScanProgressNoIssuesText { get; } = L._i("No duplicate files were found.");

		public bool ScanProgressControlsEnabled { get; } = true;

		public ITranslatable ScanProgressCurrentLabel { get; } = L._i("Now checking");

		public ITranslatable NoResultsButtonText { get; } = L._i("OK");

		public ITranslatable ResultsHelpTooltip { get; } = L._i("To learn more, hover or click any area with this icon.");

		public ITranslatable SizeLabel { get; } = L._i("Size:");

		public ITranslatable ModifiedLabel { get; } = L._i("Last modified:");

		public ITranslatable CreatedLabel { get; } = L._i("Created:");

		public ITranslatable DeleteButtonText { get; } = L._i("button_delete_selected");

		public ITranslatable DismissButtonText { get; } = L._i("Back");

		public ITranslatable FilteredTooManyText { get; } = L._i("No duplicates match your current filters.");

		public ITranslatable ConfirmDeleteHeaderText { get; } = L._i("Remove duplicates?");

		public ITranslatable ConfirmDeleteMessageText { get; } = L._i("You have selected %1$d duplicates.");

		public ITranslatable ConfirmDeleteWarningText { get; } = L._i("You are about to delete a copy of all selected duplicates. Click OK to proceed or Back to change your selection. Note: This action cannot be undone.");

		public ITranslatable ConfirmDeleteButtonText { get; } = L._i("Remove Selected");

		public ITranslatable ConfirmCancelButtonText { get; } = L._i("Cancel");

		public ITranslatable CleanProgressTitle { get; } = L._i("Duplicate File Search - Cleaning");

		public ITranslatable CleanProgressCurrentLabel { get; } = L._i("Now cleaning");

		public ITranslatable CleanDoneDismissButtonText { get; } = L._i("Back");

		public string CleanDoneUpgradeIcon { get; } = "upgrade";

		public DataPointInfo FilesScannedDataPoint { get; }

		public DataPointInfo SpaceScannedDataPoint { get; }

		/// <summary>
		/// Views are created lazily, each with this instance as its DataContext. The engine events,
		/// logout, account type change and locale change handlers are all attached here, once, for
		/// the life of the singleton.
		/// </summary>
		private DuplicatesViewModel()
		{
			_guiScan = new LazyUI(() => new DuplicateScan
			{
				DataContext = this
			});
			_guiScanResults = new LazyUI(() => new DuplicatesResults
			{
				DataContext = this
			});
			_guiRemoval = new LazyUI(() => new DuplicateRemoval
			{
				DataContext = this
			});
			_guiConfirm = new LazyLoadDispatch<DuplicatesConfirm>(() => new DuplicatesConfirm
			{
				DataContext = this
			});
			// The error lightbox is reused. Its button only closes the current lightbox, and
			// ConfirmDelete sets its message each time.
			_guiError = new LazyLoadDispatch<Warning>(() => new Warning
			{
				ButtonMessage = L._i("Try Again"),
				ButtonCommand = new RelayCommand(CloseCurrentLightBox)
			});
			NavItemVm = new NavigationItemViewModel("DuplicatesViewModel", L._i("Duplicate File Search"), L._i("Safely detect and safeguard unnecessary duplicate files."), NavCategory.Tuneup, false, "duplicate_files", null);
			NavItemVm.View = _guiScan;
			// Leaving the page hides the way back to Smart Scan results, so a later visit does not
			// show a stale button.
			NavItemVm.PreNavItemUnshown = delegate
			{
				ShowSmartScanResultsNavButton = false;
			};
			ScanIntroScanCommand = new RelayCommand(StartScan);
			ScanProgressStopCommand = new RelayCommand(StopScan);
			ShowCustomScanOptionsCommand = new RelayCommand(ShowCustomScanOptions);
			ScanProgressShowIntroCommand = new RelayCommand(delegate
			{
				ResetValues();
			});
			ScanResultsConfirmDeleteCommand = new RelayCommand(ConfirmDelete);
			ScanResultsDeleteCommand = new RelayCommand(DeleteSelected);
			ScanResultsDismissCommand = new RelayCommand(DismissResults);
			ScanResultsCancelDeleteCommand = new RelayCommand(CloseCurrentLightBox);
			SettingsCommand = new RelayCommand(ShowSettings);
			FilterCommand = new RelayCommand(FilterAndSort);
			AutoSelectCommand = new RelayCommand(AutoSelect);
			// The method group is bound to the ProtectionStatusViewModel instance that exists when
			// this constructor runs.
			SmartScanResultsNavBackCommand = new RelayCommand(ProtectionStatusViewModel.Instance.SmartScanViewResults);
			CleanDoneButtonCommand = new RelayCommand(CleanDoneButton);
			CleanDoneDismissButtonCommand = new RelayCommand(DismissResults);
			ResultItemLeftArrowCommand = new RelayCommand(ResultItemLeftArrow);
			ResultItemRightArrowCommand = new RelayCommand(ResultItemRightArrow);
			ResultItemUpArrowCommand = new RelayCommand(ResultItemUpArrow);
			ResultItemDownArrowCommand = new RelayCommand(ResultItemDownArrow);
			ResultItemCheckCommand = new RelayCommand(ResultItemCheck);
			ScanProgressDataPoints = new ObservableCollection<DataPointInfo>();
			FilesScannedDataPoint = new DataPointInfoPlural(L._m("%d file", "%d files"), L._m("%d file scanned", "%d files scanned"));
			SpaceScannedDataPoint = new DataPointInfo(L._i("Duplicate size"), (long p) => ByteConverter.ToBytesString(p, 2));
			CleanProgressDataPoints = new ObservableCollection<DataPointInfo>();
			_filesRemovedDataPoint = new DataPointInfoPlural(L._m("%d duplicate removed", "%d duplicates removed"), L._m("%d duplicate removed", "%d duplicates removed"));
			_spaceRegainedDataPoint = new DataPointInfo(L._i("duplicate space removed"), (long p) => ByteConverter.ToBytesString(p, 2));
			_progressEstimator = new SSProgressEstimator();
			_progressEstimator.PercentChanged += delegate
			{
				ProgressPercent = _progressEstimator.Percent;
			};
			_fileDuplicatesManagement = new WinFileDuplicatesManagement(true, SharedDesktop.SSEnvironment.ScanThreadCount);
			_fileDuplicatesManagement.ItemFound += ItemFound;
			_fileDuplicatesManagement.ItemScanned += ItemScanned;
			_fileDuplicatesManagement.ScanCompleted += ScanComplete;
			_fileDuplicatesManagement.ItemDeleted += ItemDeleted;
			_fileDuplicatesManagement.CleanCompleted += CleanCompleted;
			// On logout the engine is told to stop. The view state is reset on the UI dispatcher,
			// and the intro view is restored.
			AppState.LoggedOut += delegate
			{
				_fileDuplicatesManagement.StopWork = true;
				SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
				{
					ResetValues();
					NavItemVm.View = _guiScan;
				});
			};
			AppState.AccountTypeChanged += delegate
			{
				RefreshCleanDoneView();
			};
			L.LocaleChanged += delegate
			{
				InitText();
			};
			// Also fills the two data point collections for the first time, so the progress views
			// are never bound to empty lists.
			InitText();
		}

		/// <summary>
		/// Raises every text property so bindings re-read translations after a locale change. It
		/// also invalidates each result row's texts.
		/// </summary>
		private void InitText()
		{
			OnPropertyChanged("ScanIntroTitle", "ScanIntroText", "ScanIntroButtonText", "ScanIntroGhostIcon", "SettingsToolTip", "FilterToolTip", "AutoSelectToolTip", "ProgressCircleIcon", "ScanProgressTitle", "ScanProgressNoIssuesTitle", "ScanProgressNoIssuesText", "ScanProgressControlsEnabled", "ScanProgressCurrentLabel", "NoResultsButtonText", "ResultsHelpTooltip", "SizeLabel", "ModifiedLabel", "CreatedLabel", "DeleteButtonText", "DismissButtonText", "FilteredTooManyText", "ConfirmDeleteHeaderText", "ConfirmDeleteMessageText", "ConfirmDeleteWarningText", "ConfirmDeleteButtonText", "ConfirmCancelButtonText", "CleanProgressTitle", "CleanProgressCurrentLabel", "CleanDoneDismissButtonText", "CleanDoneUpgradeIcon", "ResultsHeaderFilteredText", "SmartScanResultsNavBackToolTip");
			Results?.ForEach(delegate(IFileDuplicateListViewItem p)
			{
				p.InvalidateLocale();
			});
			// The data point collections are rebuilt on the dispatcher because they are
			// ObservableCollections bound to the UI. Clearing before adding keeps exactly two
			// entries in each.
			SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
			{
				ScanProgressDataPoints.Clear();
				ScanProgressDataPoints.Add(FilesScannedDataPoint);
				ScanProgressDataPoints.Add(SpaceScannedDataPoint);
				CleanProgressDataPoints.Clear();
				CleanProgressDataPoints.Add(_filesRemovedDataPoint);
				CleanProgressDataPoints.Add(_spaceRegainedDataPoint);
			});
		}

		public void ShowSettings(object parameter = null)
		{
			MainWindowViewModel.Instance.ShowSettingsPage(Settings.DuplicatesSettingsViewModel.Instance);
		}

		/// <summary>
		/// Each call shows the custom scan dialog with a fresh options view model, so earlier
		/// choices are not carried over.
		/// </summary>
		private void ShowCustomScanOptions(object parameter = null)
		{
			CustomDuplicateScanOptionsViewModel dataContext = new CustomDuplicateScanOptionsViewModel();
			CustomDuplicateScan customDuplicateScan = new CustomDuplicateScan
			{
				DataContext = dataContext
			};
			CurrentLightBox = new LightBoxInfo(customDuplicateScan, true, true, false, null);
		}

		/// <summary>
		/// The options lightbox is closed first. The user's folders, files and exclusions then go
		/// straight to the shared private StartScan.
		/// </summary>
		public void StartCustomScan(CustomDuplicateScanOptionsViewModel vm)
		{
			CloseCurrentLightBox();
			StartScan(vm.Folders, vm.Files, vm.FoldersIgnored, vm.FilesIgnored);
		}

		/// <summary>
		/// The default scan covers the engine's default directories with no individual files. It
		/// excludes the password vault base directory, the engine's default blacklist and the
		/// user's excluded folders and files from settings. Null folder lists are skipped rather
		/// than added.
		/// </summary>
		public void StartScan(object parameter = null)
		{
			IList<string> directories = _fileDuplicatesManagement.DefaultSearchDirectories;
			List<string> excludedDuplicateFiles = Loadable<SharedDesktop.Settings>.Instance.GetExcludedDuplicateFiles();
			List<string> list = new List<string>
			{
				PasswordVaultViewModel.Instance.BaseDirectory
			};
			if (_fileDuplicatesManagement.DefaultBlacklistedFolders != null)
			{
				list.AddRange(_fileDuplicatesManagement.DefaultBlacklistedFolders);
			}
			List<string> excludedDuplicateFolders = Loadable<SharedDesktop.Settings>.Instance.GetExcludedDuplicateFolders();
			if (excludedDuplicateFolders != null)
			{
				list.AddRange(excludedDuplicateFolders);
			}
			StartScan(directories, Enumerable.Empty<string>(), list, excludedDuplicateFiles);
		}

		/// <summary>
		/// Every scan goes through here. The lock makes the Stopped check and the switch to Started
		/// one step, so a second start while a scan runs returns without doing anything.
		/// </summary>
		private void StartScan(IEnumerable<string> directories, IEnumerable<string> files, IEnumerable<string> blacklistedDirectories, IEnumerable<string> blacklistedFiles)
		{
			try
			{
				lock (this)
				{
					if (ProgressState != OperationControlState.Stopped)
					{
						return;
					}
					// ResetValues sets ProgressState back to Stopped, which is why Started is
					// assigned after it and not before.
					ResetValues();
					CleaningViaSmartScanResults = false;
					ProgressState = OperationControlState.Started;
					ProtectionStatusViewModel.Instance.SmartScanDismissResultsForIndividualScan();
				}
				SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
				{
					NavItemVm.View = _guiScan;
				});
				// The estimator is cleared and given a single segment before the engine starts, so
				// the percentage begins from zero for this scan.
				_progressEstimator.ClearSegments();
				_progressEstimator.AddSegments(new ProgressEstimatorSegment(180000L));
				_progressEstimator.Start();
				_fileDuplicatesManagement.StartScanAsync(directories, files, blacklistedDirectories, blacklistedFiles);
			}
			catch (Exception ex)
			{
				Log.Exception(base.LogCat, ex, "DuplicatesViewModel");
				ITranslatable msg = L._i("An error has occurred while trying to scan.%1$sPlease try again.%1$sIf the problem persists please contact %3$s support (error: %2$s)", () => L.args(Environment.NewLine, ex.Message, Loadable<Config>.Instance.BrandDisplayName));
				MainWindowViewModel.Instance.ShowErrorLightgbox(msg, null, null);
				_cancelScan = true;
				ScanComplete(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A Smart Scan segment runs the same default scan as the intro button.
		/// </summary>
		public void StartScanAsSmartScanSegment()
		{
			StartScan();
		}

		/// <summary>
		/// Returns the screen to its pre-scan state. Setting Selected to null also clears the
		/// remembered group, item and preview. Each raw group is unhooked from GroupToggled before
		/// the list is emptied, so discarded groups can no longer rewrite Results.
		/// </summary>
		public void ResetValues()
		{
			_cancelScan = false;
			HasScanned = false;
			HasCleaned = false;
			HasScannedAsSegmentInCurrentSmartScan = false;
			IsSmartScanSegmentSatisfied = false;
			ResetScrollViewToTop = false;
			ProgressPercent = 0.0;
			ProgressCurrentObject = null;
			ProgressState = OperationControlState.Stopped;
			ScanProgressDataPoints.ClearTotals();
			CleanProgressDataPoints.ClearTotals();
			_progressEstimator.Finished(illBehaved: false);
			Selected = null;
			_cachedMinBytesFilter = null;
			_cachedMaxBytesFilter = null;
			_cachedSortOrder = null;
			_cachedAutoSelectVm = null;
			ResultsHeaderFilteredText = null;
			if (_rawResults != null)
			{
				foreach (WinFileDuplicateGroup rawResult in _rawResults)
				{
					rawResult.GroupToggled -= DuplicateGroup_GroupToggled;
				}
				_rawResults.Clear();
			}
			UpdateReadonlyProperties();
		}

		private void UpdateReadonlyProperties()
		{
			OnPropertyChanged("HasScannedAndFoundIssues");
		}

		/// <summary>
		/// Only moves the "now checking" path. The totals change in ItemFound.
		/// </summary>
		private void ItemScanned(object sender, FileDuplicateItemScannedEventArgs e)
		{
			ProgressCurrentObject = e.Item.FilePath;
		}

		private void ItemFound(object sender, FileDuplicateItemFoundEventArgs e)
		{
			ProgressCurrentObject = e.Item.FilePath;
			UpdateFoundValues();
		}

		/// <summary>
		/// Copies the engine's running totals into the two scan data points that ResultsHeaderText
		/// and the paywall lightbox read.
		/// </summary>
		private void UpdateFoundValues()
		{
			FilesScannedDataPoint.Total = _fileDuplicatesManagement.TotalFoundCount;
			SpaceScannedDataPoint.Total = _fileDuplicatesManagement.TotalFoundByteCount;
		}

		/// <summary>
		/// A cancelled scan is reset and reported as completed without keeping any results.
		/// Otherwise the engine's groups become _rawResults and the results view is shown if
		/// anything was found.
		/// </summary>
		private void ScanComplete(object sender, EventArgs e)
		{
			try
			{
				if (_cancelScan)
				{
					ResetValues();
					OnScanCompleted();
					return;
				}
				UpdateFoundValues();
				// Sorts by the original item's file name and casts every group to
				// WinFileDuplicateGroup. A group of any other type would throw here and be caught
				// below.
				_rawResults = (from p in _fileDuplicatesManagement.DuplicateGroups
					orderby p.OriginalItem.FileName
					select p).ToList().ConvertAll((IFileDuplicateGroup p) => (WinFileDuplicateGroup)p);
				_rawResults.ForEach(delegate(WinFileDuplicateGroup group)
				{
					// OwnerGroup lets item rows find their group. The Selected setter and the
					// arrow commands depend on it.
					foreach (WinFileDuplicateItem item in group.AllItems)
					{
						item.OwnerGroup = group;
					}
					group.GroupToggled += DuplicateGroup_GroupToggled;
				});
				_progressEstimator.FinishedWithAnimation();
				HasScanned = true;
				ProgressState = OperationControlState.Stopped;
				if (SmartScan.SmartScanViewModel.Instance.IsScanning)
				{
					HasScannedAsSegmentInCurrentSmartScan = true;
				}
				// Picks the first raw group. When there are issues, ApplySortFilter replaces this
				// with the first filtered row.
				Selected = _rawResults.FirstOrDefault();
				if (HasScannedAndFoundNoIssues)
				{
					IsSmartScanSegmentSatisfied = true;
				}
				if (HasScannedAndFoundIssues)
				{
					SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
					{
						ResetScrollViewToTop = true;
						// Uses the default arguments: no size bounds, largest first. The cached
						// dialog values were already cleared by the ResetValues in StartScan.
						ApplySortFilter();
						NavItemVm.View = _guiScanResults;
					});
				}
				else if (HasScannedAndFoundNoIssues && SmartScan.SmartScanViewModel.Instance.IsScanning)
				{
					// During a Smart Scan, an empty result clears HasScanned, so
					// HasScannedAndFoundNoIssues reads false again after the segment is marked
					// satisfied.
					HasScanned = false;
				}
				UpdateReadonlyProperties();
				OnScanCompleted();
			}
			catch (Exception ex)
			{
				// An exception here is only logged, and ScanCompleted is not raised.
				Log.Exception(base.LogCat, ex, "DuplicatesViewModel");
			}
		}

		/// <summary>
		/// Both flags are set. When the engine's ScanCompleted arrives, _cancelScan makes
		/// ScanComplete discard the results and reset.
		/// </summary>
		public void StopScan(object parameter = null)
		{
			_cancelScan = true;
			_fileDuplicatesManagement.StopWork = true;
		}

		/// <summary>
		/// Expanding inserts the group's items right after its row, and collapsing removes
		/// AllItemsCount rows from that position. For example, with [G1, G2] where G1 has items a,
		/// b and c, expanding G1 gives [G1, a, b, c, G2], and collapsing removes index 1 three
		/// times.
		/// </summary>
		private void DuplicateGroup_GroupToggled(object sender, EventArgs e)
		{
			if (!(sender is WinFileDuplicateGroup winFileDuplicateGroup))
			{
				return;
			}
			int groupIndex = Results.IndexOf(winFileDuplicateGroup);
			if (groupIndex < 0)
			{
				return;
			}
			int firstItemIndex = groupIndex + 1;
			if (winFileDuplicateGroup.IsGroupToggled)
			{
				// A position equal to Count is still valid, so the last group in the list can
				// expand at the end.
				if (firstItemIndex <= Results.Count)
				{
					Results.InsertRange(firstItemIndex, winFileDuplicateGroup.AllItems.Cast<IFileDuplicateListViewItem>());
				}
			}
			else
			{
				for (int i = 0; i < winFileDuplicateGroup.AllItemsCount; i++)
				{
					if (Results.Count > firstItemIndex)
					{
						Results.RemoveAt(firstItemIndex);
					}
				}
			}
			WinFileDuplicateItem lastSelectedItem = LastSelectedItem;
			// The list was changed in place, so a copy is assigned to get past the
			// reference-equality check in the setter and notify the view.
			Results = Results.ToList();
			// If collapsing hid the selected item, the selection moves to the group's own row.
			if (!winFileDuplicateGroup.IsGroupToggled && lastSelectedItem != null && winFileDuplicateGroup.AllItems.Contains(lastSelectedItem))
			{
				Selected = winFileDuplicateGroup;
			}
		}

		/// <summary>
		/// The target group comes from either a group row or an item row's OwnerGroup. Only an
		/// expanded group is collapsed, and the toggle handler is called directly so Results
		/// updates at once.
		/// </summary>
		private void ResultItemLeftArrow(object parameter = null)
		{
			if (!(parameter is WC.ListViewItem listViewItem))
			{
				return;
			}
			WinFileDuplicateGroup winFileDuplicateGroup = null;
			if (listViewItem.DataContext is WinFileDuplicateGroup rowGroup)
			{
				winFileDuplicateGroup = rowGroup;
			}
			else
			{
				WinFileDuplicateItem winFileDuplicateItem = listViewItem.DataContext as WinFileDuplicateItem;
				if (winFileDuplicateItem != null)
				{
					winFileDuplicateGroup = winFileDuplicateItem.OwnerGroup;
				}
			}
			if (winFileDuplicateGroup == null || !winFileDuplicateGroup.IsGroupToggled)
			{
				return;
			}
			winFileDuplicateGroup.IsGroupToggled = false;
			DuplicateGroup_GroupToggled(winFileDuplicateGroup, EventArgs.Empty);
		}

		/// <summary>
		/// Expands a collapsed group, whether reached from its row or one of its items, and selects
		/// its first item. An already expanded group is left unchanged.
		/// </summary>
		private void ResultItemRightArrow(object parameter = null)
		{
			if (!(parameter is WC.ListViewItem listViewItem))
			{
				return;
			}
			WinFileDuplicateGroup winFileDuplicateGroup = null;
			if (listViewItem.DataContext is WinFileDuplicateGroup rowGroup)
			{
				winFileDuplicateGroup = rowGroup;
			}
			else
			{
				WinFileDuplicateItem winFileDuplicateItem = listViewItem.DataContext as WinFileDuplicateItem;
				if (winFileDuplicateItem != null)
				{
					winFileDuplicateGroup = winFileDuplicateItem.OwnerGroup;
				}
			}
			if (winFileDuplicateGroup != null && !winFileDuplicateGroup.IsGroupToggled)
			{
				winFileDuplicateGroup.IsGroupToggled = true;
				DuplicateGroup_GroupToggled(winFileDuplicateGroup, EventArgs.Empty);
				Selected = (IFileDuplicateListViewItem)winFileDuplicateGroup.AllItems.FirstOrDefault();
			}
		}

		/// <summary>
		/// Moves to the row above. If that row is an expanded group, the selection is already on
		/// its first item, so the header is skipped. For example, in [G1, a, b, G2, c] with c at
		/// index 4, G2 at index 3 is expanded and b at index 2 is selected. On the first item of
		/// the first group, SelectedIndex - 2 is -1 and nothing changes.
		/// </summary>
		private void ResultItemUpArrow(object parameter = null)
		{
			if (!(parameter is WC.ListViewItem))
			{
				return;
			}
			int previousIndex = SelectedIndex - 1;
			if (previousIndex < 0)
			{
				return;
			}
			IFileDuplicateListViewItem fileDuplicateListViewItem = Results[previousIndex];
			if (!(fileDuplicateListViewItem is WinFileDuplicateGroup winFileDuplicateGroup))
			{
				Selected = fileDuplicateListViewItem;
			}
			else if (winFileDuplicateGroup.IsGroupToggled)
			{
				if (SelectedIndex - 2 >= 0)
				{
					Selected = Results[SelectedIndex - 2];
				}
			}
			else
			{
				Selected = winFileDuplicateGroup;
			}
		}

		/// <summary>
		/// Moves to the row below. An expanded group's header is skipped in favour of its first
		/// item. For example, in [G1, a, G2, c, d] with a at index 1, G2 is expanded and c is
		/// selected. A collapsed group is selected itself, and the last row stays put.
		/// </summary>
		private void ResultItemDownArrow(object parameter = null)
		{
			if (!(parameter is WC.ListViewItem))
			{
				return;
			}
			int nextIndex = SelectedIndex + 1;
			if (nextIndex >= Results.Count)
			{
				return;
			}
			IFileDuplicateListViewItem fileDuplicateListViewItem = Results[nextIndex];
			if (!(fileDuplicateListViewItem is WinFileDuplicateGroup winFileDuplicateGroup))
			{
				Selected = fileDuplicateListViewItem;
			}
			else if (winFileDuplicateGroup.IsGroupToggled)
			{
				Selected = (IFileDuplicateListViewItem)winFileDuplicateGroup.AllItems.FirstOrDefault();
			}
			else
			{
				Selected = winFileDuplicateGroup;
			}
		}

		/// <summary>
		/// Only item rows toggle IsDeletePending. Group rows and non-row parameters are ignored.
		/// </summary>
		private void ResultItemCheck(object parameter = null)
		{
			WC.ListViewItem listViewItem = parameter as WC.ListViewItem;
			if (listViewItem == null)
			{
				return;
			}
			WinFileDuplicateItem winFileDuplicateItem = listViewItem.DataContext as WinFileDuplicateItem;
			if (winFileDuplicateItem != null)
			{
				winFileDuplicateItem.IsDeletePending = !winFileDuplicateItem.IsDeletePending;
			}
		}

		/// <summary>
		/// Caches the dialog values so reopening it restores them. The minimum is floored and the
		/// maximum is ceiled. A maximum at the slider's top value becomes positive infinity, so "no
		/// upper bound" also keeps files larger than the slider can show.
		/// </summary>
		public void ApplySortFilter(DuplicatesFilterAndSortViewModel vm)
		{
			_cachedMinBytesFilter = vm.MinimumSize;
			_cachedMaxBytesFilter = vm.MaximumSize;
			_cachedSortOrder = vm.SelectedSortOrder;
			double maxSizeBytes = ((!(vm.MaximumSize.DisplayValue < vm.MaximumSizeMaximumValue)) ? double.PositiveInfinity : Math.Ceiling(vm.MaximumSize.DisplayValue));
			ApplySortFilter(Math.Floor(_cachedMinBytesFilter.DisplayValue), maxSizeBytes, _cachedSortOrder.Value);
			string minBytesStr = ByteConverter.ToBytesString(Convert.ToInt64(vm.MinimumSize.DisplayValue), 0);
			string maxBytesStr = ByteConverter.ToBytesString(Convert.ToInt64(vm.MaximumSize.DisplayValue), 0);
			// Counts every item in each group row of Results, using AllItemsCount.
			int filteredCount = 0;
			foreach (IFileDuplicateListViewItem result in Results)
			{
				if (result is WinFileDuplicateGroup winFileDuplicateGroup)
				{
					filteredCount += winFileDuplicateGroup.AllItemsCount;
				}
			}
			// Four cases: both bounds, minimum only, maximum only, or no bound. With no bound the
			// filtered header is cleared.
			if (vm.MinimumSize.DisplayValue > 0.0 && vm.MaximumSize.DisplayValue < vm.MaximumSizeMaximumValue)
			{
				ResultsHeaderFilteredText = L._ip("%1$s file duplicate issue found between %2$s and %3$s", "%1$s file duplicate issues found between %2$s and %3$s", () => filteredCount, () => L.args(filteredCount, minBytesStr, maxBytesStr));
			}
			else if (vm.MinimumSize.DisplayValue > 0.0)
			{
				ResultsHeaderFilteredText = L._ip("%1$s file duplicate issue found above %2$s", "%1$s file duplicate issues found above %2$s", () => filteredCount, () => L.args(filteredCount, minBytesStr));
			}
			else if (vm.MaximumSize.DisplayValue < vm.MaximumSizeMaximumValue)
			{
				ResultsHeaderFilteredText = L._ip("%1$s file duplicate issue found below %2$s", "%1$s file duplicate issues found below %2$s", () => filteredCount, () => L.args(filteredCount, maxBytesStr));
			}
			else
			{
				ResultsHeaderFilteredText = null;
			}
		}

		/// <summary>
		/// Flags every raw group with FilterMatch, inclusive at both ends, so a 1024-byte original
		/// passes a 1024 minimum. The matching groups are then sorted. A sort value outside these
		/// cases keeps the file-name order from ScanComplete.
		/// </summary>
		public void ApplySortFilter(double minSizeBytes = 0.0, double maxSizeBytes = double.PositiveInfinity, DuplicatesSortOrder sortOrder = DuplicatesSortOrder.SizeDescending)
		{
			_rawResults.ForEach(delegate(WinFileDuplicateGroup p)
			{
				p.FilterMatch = p.OriginalItem.Size >= minSizeBytes && p.OriginalItem.Size <= maxSizeBytes;
			});
			// This is a deferred query, enumerated twice on the dispatcher: once to collapse the
			// groups and once to build Results.
			IEnumerable<WinFileDuplicateGroup> results = _rawResults.Where((WinFileDuplicateGroup p) => p.FilterMatch);
			switch (sortOrder)
			{
			case DuplicatesSortOrder.SizeDescending:
				results = results.OrderByDescending((WinFileDuplicateGroup p) => p.OriginalItem.Size);
				break;
			case DuplicatesSortOrder.SizeAscending:
				results = results.OrderBy((WinFileDuplicateGroup p) => p.OriginalItem.Size);
				break;
			case DuplicatesSortOrder.ModifiedDescending:
				results = results.OrderByDescending((WinFileDuplicateGroup p) => p.OriginalItem.ModifiedTimestampUtc);
				break;
			case DuplicatesSortOrder.ModifiedAscending:
				results = results.OrderBy((WinFileDuplicateGroup p) => p.OriginalItem.ModifiedTimestampUtc);
				break;
			case DuplicatesSortOrder.FileType:
				results = results.OrderBy((WinFileDuplicateGroup p) => p.OriginalItem.FileExtension);
				break;
			}
			SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
			{
				ResetScrollViewToTop = false;
				results.ForEach(delegate(WinFileDuplicateGroup p)
				{
					p.IsGroupToggled = false;
				});
				Results = Enumerable.Cast<IFileDuplicateListViewItem>(results).ToList();
				FilteredTooMany = !Results.Any() && _rawResults.Any();
				ResetScrollViewToTop = true;
				// Clearing the remembered item first means Selected on the first group finds no
				// match inside it. The preview then falls through to that group's first item.
				LastSelectedGroup = null;
				LastSelectedItem = null;
				Selected = Results.FirstOrDefault();
			});
		}

		/// <summary>
		/// Applies the auto-select dialog to groups that pass the filter. Groups hidden by the
		/// filter keep their current marks. An excluded file category clears the whole group, and
		/// otherwise the chosen criterion marks the group through SelectAllForDelete.
		/// </summary>
		public void UpdateSelection(DuplicatesAutoSelectViewModel vm)
		{
			if (vm == null)
			{
				return;
			}
			_cachedAutoSelectVm = vm;
			foreach (WinFileDuplicateGroup rawResult in _rawResults)
			{
				if (!rawResult.FilterMatch)
				{
					continue;
				}
				if (vm.IncludedNothing)
				{
					rawResult.UnselectAll();
					continue;
				}
				if (!vm.IncludedEverything)
				{
					if (vm.IncludedNothing)
					{
						continue;
					}
					// The extension is stripped of its leading dot and lowercased before the
					// category lookups, so ".JPG" is checked as "jpg".
					string extension = rawResult.OriginalItem.FileExtension.TrimStart('.').ToLower();
					bool isPhoto = Utilizr.FileSystem.FileExtensions.Photos.Contains(extension);
					bool isDocument = Utilizr.FileSystem.FileExtensions.Documents.Contains(extension);
					bool isVideo = Utilizr.FileSystem.FileExtensions.Videos.Contains(extension);
					if (!vm.IncludePhotos && isPhoto)
					{
						rawResult.UnselectAll();
						continue;
					}
					if (!vm.IncludeDocuments && isDocument)
					{
						rawResult.UnselectAll();
						continue;
					}
					if (!vm.IncludeVideos && isVideo)
					{
						rawResult.UnselectAll();
						continue;
					}
					if (!vm.IncludeOthers && !(isPhoto || isDocument || isVideo))
					{
						rawResult.UnselectAll();
						continue;
					}
				}
				// Each criterion passes one particular item of the group to SelectAllForDelete. A
				// criterion without a case leaves that group's marks unchanged.
				switch (vm.SelectedCriteria)
				{
				case DuplicatesAutoSelectCriteria.OldestCreated:
					rawResult.SelectAllForDelete(rawResult.LatestItem);
					break;
				case DuplicatesAutoSelectCriteria.NewestCreated:
					rawResult.SelectAllForDelete(rawResult.OriginalItem);
					break;
				case DuplicatesAutoSelectCriteria.NewestModified:
					rawResult.SelectAllForDelete(rawResult.OldestModifiedItem);
					break;
				case DuplicatesAutoSelectCriteria.OldestModified:
					rawResult.SelectAllForDelete(rawResult.LastModifiedItem);
					break;
				}
			}
		}

		/// <summary>
		/// A fresh dialog view model is built each time. Cached values overwrite its defaults only
		/// when a previous ApplySortFilter stored them.
		/// </summary>
		private void FilterAndSort(object paramter = null)
		{
			DuplicatesFilterAndSortViewModel vm = new DuplicatesFilterAndSortViewModel(this, delegate
			{
				CloseCurrentLightBox();
			});
			if (_cachedMinBytesFilter != null)
			{
				vm.MinimumSize = _cachedMinBytesFilter;
			}
			if (_cachedMaxBytesFilter != null)
			{
				vm.MaximumSize = _cachedMaxBytesFilter;
			}
			if (_cachedSortOrder.HasValue)
			{
				vm.SelectedSortOrder = _cachedSortOrder.Value;
			}
			CurrentLightBox = new LightBoxInfo(new DuplicatesFilterAndSort(vm), true, true, false, null);
		}

		/// <summary>
		/// Reuses the cached auto-select view model when there is one, so the dialog reopens with
		/// the last applied choices. PersistCurrentValues is called on it before the view is shown.
		/// </summary>
		private void AutoSelect(object parameter = null)
		{
			DuplicatesAutoSelectViewModel duplicatesAutoSelectViewModel = _cachedAutoSelectVm ?? new DuplicatesAutoSelectViewModel(this, delegate
			{
				CloseCurrentLightBox();
			});
			duplicatesAutoSelectViewModel.PersistCurrentValues();
			DuplicatesAutoSelect view = new DuplicatesAutoSelect
			{
				DataContext = duplicatesAutoSelectViewModel
			};
			CurrentLightBox = new LightBoxInfo(view, true, true, false, null);
		}

		/// <summary>
		/// Nothing happens when the restriction check fails. Pending items are gathered from every
		/// raw group, including groups the current filter hides. An empty selection shows the
		/// reusable error lightbox instead of the confirmation.
		/// </summary>
		private void ConfirmDelete(object paramter = null)
		{
			if (!UserEnvironment.CanPreformRestrictionCheck(this))
			{
				return;
			}
			ConfirmDeleteFiles = (from p in _rawResults.SelectMany((WinFileDuplicateGroup p) => p.AllItems)
				where p.IsDeletePending
				select p).ToList();
			if (!ConfirmDeleteFiles.Any())
			{
				_guiError.Value.Message = L._i("Please make sure you have selected the files you wish to clean.");
				CurrentLightBox = new LightBoxInfo(_guiError.Value, true, true, false, null);
			}
			else
			{
				// The extra warning appears when at least one chosen item reports
				// WarnAllCopiesPendingDelete.
				ShowConfirmDeleteWarning = ConfirmDeleteFiles.Any((IFileDuplicateItem p) => p.WarnAllCopiesPendingDelete);
				CurrentLightBox = new LightBoxInfo(_guiConfirm.Value, true, true, false, null);
			}
		}

		/// <summary>
		/// Switches to the removal view and starts cleaning the snapshot taken in ConfirmDelete. If
		/// Smart Scan results exist, their inline duplicates view also switches to its working
		/// state at 0 percent.
		/// </summary>
		private void DeleteSelected(object parameter = null)
		{
			CloseCurrentLightBox();
			SmartScan.SmartScanViewModel.Instance.ScanNothingActioned = false;
			NavItemVm.View = _guiRemoval;
			ProgressPercent = 0.0;
			ProgressState = OperationControlState.Started;
			_fileDuplicatesManagement.StartCleanAsync(ConfirmDeleteFiles);
			SmartScan.DuplicateResultsViewModel duplicateResultsViewModel = SmartScan.SmartScanViewModel.Instance.ResultsViewModel?.DuplicatesViewModel;
			if (duplicateResultsViewModel != null)
			{
				duplicateResultsViewModel.InlineWorkingProgressPercent = 0.0;
				duplicateResultsViewModel.CurrentView = InlineView.Working;
			}
		}

		private void ItemDeleted(object sender, FileDuplicateItemDeletedEventArgs e)
		{
			_filesRemovedDataPoint.Total = e.Total;
			_spaceRegainedDataPoint.Total = e.TotalBytes;
			ProgressCurrentObject = e.Item.FilePath;
			// Failed deletions count as processed too. The sum is cast to double before dividing,
			// so 3 deleted plus 1 failed out of 8 gives 0.5 and not 0.
			ProgressPercent = (double)(e.Total + e.TotalFailed) / ConfirmDeleteFiles.Count;
		}

		/// <summary>
		/// Marks the clean done at 100 percent, then shows the nag lightbox before refreshing the
		/// done texts. It satisfies the Smart Scan segment and completes the inline Smart Scan
		/// view.
		/// </summary>
		private void CleanCompleted(object sender, EventArgs e)
		{
			HasCleaned = true;
			ProgressPercent = 1.0;
			ProgressState = OperationControlState.Stopped;
			ShowFreeOrTrialNagLightbox();
			RefreshCleanDoneView();
			IsSmartScanSegmentSatisfied = true;
			SmartScan.SmartScanViewModel.OnSegmentSatisfied();
			SmartScan.DuplicateResultsViewModel duplicateResultsViewModel = SmartScan.SmartScanViewModel.Instance.ResultsViewModel?.DuplicatesViewModel;
			if (duplicateResultsViewModel != null)
			{
				duplicateResultsViewModel.InlineWorkingProgressPercent = 1.0;
				duplicateResultsViewModel.CurrentView = InlineView.Complete;
				// A clean started from Smart Scan results skips this screen's done view and resets
				// straight away.
				if (CleaningViaSmartScanResults)
					DismissResults();
			}
			MainWindowViewModel.Instance.ShowPostCleanLightbox();
		}

		/// <summary>
		/// Free or evaluation users first go to the upgrade checkout, with the origin depending on
		/// which trial they are on. Every user then has the results dismissed.
		/// </summary>
		private void CleanDoneButton(object parameter = null)
		{
			if (Loadable<Account>.Instance.IsFreeOrEvaluation)
			{
				AppState.WebsiteLinks.LoginToWebsite(SS_URL.Upgrade, Loadable<Account>.Instance.IsFreeScanTrial ? SS_URL_ORIGIN.DUPLICATE_AFTER_CLEAN_NAG_FREE : SS_URL_ORIGIN.DUPLICATE_AFTER_CLEAN_NAG_TRIAL, SS_URL_ACTION.CHECKOUT);
			}
			DismissResults();
		}

		/// <summary>
		/// Returns to Smart Scan results when that button is showing. The cleaning data points are
		/// cloned for the inline Smart Scan view before ResetValues clears their totals, so the
		/// inline view keeps the final numbers. Finally the intro view is shown.
		/// </summary>
		private void DismissResults(object parameter = null)
		{
			if (ShowSmartScanResultsNavButton)
			{
				SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
				{
					ProtectionStatusViewModel.Instance.SmartScanViewResults();
				});
			}
			SmartScan.DuplicateResultsViewModel duplicateResultsViewModel = SmartScan.SmartScanViewModel.Instance.ResultsViewModel?.DuplicatesViewModel;
			if (duplicateResultsViewModel != null)
			{
				IEnumerable<DataPointInfo> clones = from p in CleanProgressDataPoints
					select (DataPointInfo)p.Clone();
				duplicateResultsViewModel.InlineCompleteDataPoints = clones.ToObservableCollection();
				duplicateResultsViewModel.InlineWorkingProgressPercent = 1.0;
				duplicateResultsViewModel.CurrentView = InlineView.Complete;
			}
			ResetValues();
			NavItemVm.View = _guiScan;
		}

		private void RefreshCleanDoneView()
		{
			OnPropertyChanged("CleanDoneTitle", "CleanDoneShowingUpgrade", "CleanDoneButtonText", "CleanDoneText");
		}

		/// <summary>
		/// A group preview shows the group's original file, and an item preview shows that item. A
		/// null selection makes the path null.
		/// </summary>
		private void UpdatePreview(bool fromGroupNotItem)
		{
			PreviewedFilePath = fromGroupNotItem ? LastSelectedGroup?.OriginalItem?.FilePath : LastSelectedItem?.FilePath;
		}

		/// <summary>
		/// Hides the lightbox by setting Show to false. CurrentLightBox keeps its reference until
		/// the next lightbox is assigned.
		/// </summary>
		private void CloseCurrentLightBox(object paramter = null)
		{
			if (CurrentLightBox != null)
			{
				CurrentLightBox.Show = false;
			}
		}

		/// <summary>
		/// Closes any open lightbox, then shows the paywall using the scanned duplicate count and
		/// the brand name.
		/// </summary>
		public void ShowFreeUserPaywallLightBox(Action closedCallback)
		{
			CloseCurrentLightBox();
			MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox("DuplicatesViewModel", L._i("See how many duplicates are hiding on your PC!"), L._i("Smart Scan has found %1$s Critical Issues on your PC", () => L.args(FilesScannedDataPoint.Total)), L._i("But we can't fix them until you buy %1$s", () => L.args(Loadable<Config>.Instance.BrandDisplayName, Environment.NewLine)), L._i("Get Full Access"), SS_URL_ORIGIN.DUPLICATE_PAYWALL_FREE, "duplicate_files_tile.png", closedCallback);
		}

		public void ShowTrialUserPaywallLightBox(Action closedCallback)
		{
		}

		/// <summary>
		/// Shown only for cleans started from Smart Scan results that removed at least one file,
		/// and only for free scan or evaluation trial accounts. The message, body text and link
		/// origins all follow the trial type.
		/// </summary>
		private void ShowFreeOrTrialNagLightbox()
		{
			if (!CleaningViaSmartScanResults || _filesRemovedDataPoint.Total < 1 || (!Loadable<Account>.Instance.IsFreeScanTrial && !Loadable<Account>.Instance.IsEvaluationTrial))
			{
				return;
			}
			bool isFreeScanTrial = Loadable<Account>.Instance.IsFreeScanTrial;
			string brandName = Loadable<Config>.Instance.BrandDisplayName;
			MainWindowViewModel.Instance.ShowFreeOrTrialUserNagLightBox(L._i("See how much more you could be missing"), L._ip("%1$s removed %3$s duplicates and saved you space!", "Your %1$s trial removed %3$s duplicates and saved you space!", () => _filesRemovedDataPoint.Total, () => L.args(brandName, _filesRemovedDataPoint.TotalString)), new List<FreeAndTrialNagDataPoint>
			{
				new FreeAndTrialNagDataPoint(_filesRemovedDataPoint.TotalString.WrapAsTranslatable(), L._i("Duplicates removed")),
				new FreeAndTrialNagDataPoint(_spaceRegainedDataPoint.TotalString.WrapAsTranslatable(), L._i("Space regained"))
			}, isFreeScanTrial ? L._i("Live every day protected. Your free trial offers you complete access, speedy solutions and whenever you need us help for %1$d days.", () => L.args(Loadable<Account>.Instance.FreeScanGracePeriodHours / 24)) : L._i("Your free trial was safeguarded. %1$s protects you all day every day. %2$s Total Security automatically cleans up your files using our highly acclaimed Virus Scanner and other tools.", () => L.args(Text.SafeBrandedEvaulationTrialMessage.Translation, brandName)), isFreeScanTrial ? SS_URL_ORIGIN.DUPLICATE_AFTER_CLEAN_NAG_FREE : SS_URL_ORIGIN.DUPLICATE_AFTER_CLEAN_NAG_TRIAL, isFreeScanTrial ? SS_URL_ORIGIN.DUPLICATE_AFTER_CLEAN_CTA_FREE : SS_URL_ORIGIN.DUPLICATE_AFTER_CLEAN_CTA_TRIAL, "DuplicatesViewModel", string.Format("duplicate files removed ({0})", _filesRemovedDataPoint.Total), $"duplicate space freed of {_spaceRegainedDataPoint.Total} bytes");
		}

		/// <summary>
		/// Each raiser below invokes its event only when there are subscribers.
		/// </summary>
		protected virtual void OnSelectedDuplicateGroupChanged(IFileDuplicateListViewItem item)
		{
			this.SelectedDuplicateGroupChanged?.Invoke(item);
		}

		protected virtual void OnSelectedDuplicateItemChanged(IFileDuplicateListViewItem item)
		{
			this.SelectedDuplicateItemChanged?.Invoke(item);
		}

		protected virtual void OnScanCompleted()
		{
			this.ScanCompleted?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnProgressPercentChanged(double value)
		{
			this.ProgressPercentChanged?.Invoke(this, new PercentEventArgs(value));
		}

		protected virtual void OnSmartScanError()
		{
			this.SmartScanError?.Invoke(this, new SmartScan.SmartScanEventArgs("DuplicatesViewModel"));
		}
	}
}
