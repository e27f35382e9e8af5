/*
 * Drives the quarantine page by keeping an observable list of quarantined items that it fetches
 * over IPC from the antivirus service, and by running restore and delete on the selected items
 * after the user confirms in a shared lightbox. Three busy flags (loading, restoring, deleting)
 * feed many computed bindable properties, and each flag's setter raises change notifications for
 * them. A reload runs when the navigation item is about to be shown, unless an operation is
 * running. It also runs when the service raises QuarantineUpdated while this page is the current
 * view. Service progress events and a loading estimator both write ProgressPercentage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using GetText;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Util;
using GUI.Win.View;
using Utilizr;
using Utilizr.Logging;
using Garleria.WPF;
using Garleria.WPF.Model;
using Garleria.WPF.Util;
using Branding.Desktop;

namespace GUI.Win.ViewModel
{
    public class QuarantineViewModel : ParentViewModel, INavigationProvider
    {
        private static QuarantineViewModel _instance;
        /// <summary>
        /// Created on first access, and the constructor is private, so this is the only way to get
        /// an instance; building it subscribes to the antivirus service callbacks.
        /// </summary>
        public static QuarantineViewModel Instance => _instance ?? (_instance = new QuarantineViewModel());
        
        public NavigationItemViewModel NavItemVm { get; }
        public ObservableCollection<QuarantineItem> Items { get; }

        /// <summary>
        /// Starts as an empty info rather than null; assigning a new LightBoxInfo is how a dialog
        /// is shown.
        /// </summary>
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        public LightBoxInfo CurrentLightBox
        {
            get { return _currentLightBox; }
            set
            {
                if (Equals(_currentLightBox, value))
                    return;
                _currentLightBox = value;
                OnPropertyChanged();
            }
        }

        private bool _isLoading;
        /// <summary>
        /// The derived properties below are computed getters with no backing fields, so this setter
        /// raises change notifications for each of them; any new property that depends on IsLoading
        /// must be added to this list.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                OnPropertyChanged(nameof(HasSelection));
                OnPropertyChanged(nameof(AreButtonsEnabled));
                OnPropertyChanged(nameof(AllSelected));
                OnPropertyChanged(nameof(IsLoadingOrDeletingOrRestoring));
                OnPropertyChanged(nameof(IsEmpty));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged();
            }
        }
        
        private bool _isRestoring;
        /// <summary>
        /// Notifies the same dependents as IsDeleting, because both feed IsDeletingOrRestoring and
        /// everything built on it.
        /// </summary>
        public bool IsRestoring
        {
            get => _isRestoring;
            set
            {
                if (_isRestoring == value)
                    return;
                _isRestoring = value;
                OnPropertyChanged(nameof(IsLoadingOrDeletingOrRestoring));
                OnPropertyChanged(nameof(AreButtonsEnabled));
                OnPropertyChanged(nameof(IsEmpty));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged(nameof(IsDeletingOrRestoring));
                OnPropertyChanged();
            }
        }
        
        private bool _isDeleting;
        public bool IsDeleting
        {
            get => _isDeleting;
            set
            {
                if (_isDeleting == value)
                    return;
                _isDeleting = value;
                OnPropertyChanged(nameof(IsLoadingOrDeletingOrRestoring));
                OnPropertyChanged(nameof(AreButtonsEnabled));
                OnPropertyChanged(nameof(IsEmpty));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged(nameof(IsDeletingOrRestoring));
                OnPropertyChanged();
            }
        }

        private double _progressPercentage;
        public double ProgressPercentage
        {
            get => _progressPercentage;
            set
            {
                // Exact comparison is enough here because it only suppresses duplicate
                // notifications.
                if (_progressPercentage == value)
                    return;
                _progressPercentage = value;
                OnPropertyChanged();
            }
        }
        
        public bool IsDeletingOrRestoring => IsDeleting || IsRestoring;
        public bool IsLoadingOrDeletingOrRestoring => IsLoading || IsDeletingOrRestoring;
        /// <summary>
        /// HasData and IsEmpty both read false while any operation runs; with 3 items and IsLoading
        /// true, neither is true.
        /// </summary>
        public bool HasData => !IsLoading && !IsDeletingOrRestoring && Items.Any();
        public bool IsEmpty => !IsLoading && !IsDeletingOrRestoring && Items.Count == 0;
        /// <summary>
        /// Enumerates Items on every read, and so does AllSelected.
        /// </summary>
        public bool HasSelection => Items.Any(a => a.Selected);
        public bool AreButtonsEnabled => HasSelection && !IsLoadingOrDeletingOrRestoring;

        public bool AllSelected
        {
            // All() on an empty sequence returns true, so with no items this reads true.
            get { return Items.All(a => a.Selected); }
            set
            {
                // If some but not all items are selected, AllSelected reads false, so setting true
                // continues and selects every item.
                if (AllSelected == value) return;
                foreach (var qi in Items)
                {
                    qi.Selected = value;
                }
                // Notifications are raised once after the loop instead of relying on per-item
                // events alone.
                OnPropertyChanged(nameof(AllSelected), nameof(HasSelection), nameof(AreButtonsEnabled));
                OnPropertyChanged(nameof(AllSelected));
            }
        }

        public ITranslatable Title
        {
            get
            {
                // Order sets priority: restoring, then deleting, then loading, then empty. The
                // final count branch is reached only when nothing is running and at least one item
                // exists.
                if (IsRestoring) return L._i(q => Loc.quarantine_progress_title_item_restoring);
                else if (IsDeleting) return L._i(q => Loc.quarantine_progress_title_item_deleting);
                else if (IsLoading) return L._i(q => Loc.quarantine_progress_title_item_loading);
                else if (IsEmpty) return L._i(q => Loc.quarantine_progress_title_no_items);
                else return L._ip(q => Loc.quarantine_progress_title_item_count, q => Loc.item_count, () => Items.Count, () => L.args(Items.Count));
            }
        }

        /// <summary>
        /// These texts are created once. InitText re-raises their change notifications after a
        /// locale change so bindings read them again.
        /// </summary>
        public ITranslatable RestoreButtonTitle { get; } = L._i(q => Loc.quarantine_restore_button);
        public ITranslatable DeleteButtonTitle { get; } = L._i(q => Loc.quarantine_delete_button);
        public ITranslatable EmptyMessage { get; } = L._i(q => Loc.quarantine_no_items_message, () => L.args(Config.Instance.BrandDisplayName));
        public ITranslatable InfoTooltip { get; } = L._i(q => Loc.quarantine_info_tooltip);

        /// <summary>
        /// The constructor wires everything once: the navigation entry and its lazily built view,
        /// the shared confirmation dialog, the service callbacks, the commands, and the loading
        /// estimator.
        /// </summary>
        private QuarantineViewModel()
        {
            NavItemVm = new NavigationItemViewModel(Loc.quarantine_nav_item_title, L._i(q => q.nav_item_action_quarantine_title), L._i(q => Loc.quarantine_nav_item_drop_down_message), NavCategory.Security, true, NavItem.Quarantine);
            NavItemVm.View = new LazyUI(() => new View.Quarantine{ DataContext = this });
            // Skips the reload while busy, so opening the page during a restore or delete does not
            // clear the list mid-operation.
            NavItemVm.PreNavItemShown = () => {
                if (IsLoadingOrDeletingOrRestoring)
                    return;
                ReloadQuarantineItems();
            };
            // One dialog serves both restore and delete. Its cancel action is fixed here, while
            // Restore and Delete fill in the header, message, confirm text and confirm command
            // each time.
            _guiConfirm = new LazyLoadDispatch<ConfirmList>(() => new ConfirmList {
                CancelButtonText = L._i(q => q.popup_button_cancel),
                CancelCommand = new RelayCommand(CloseCurrentLightBox),
            });

            AntivirusServiceCallbacks.Instance.QuarantineUpdated += OnQuarantineUpdated;
            // Delete and restore progress share one handler, because only one ProgressPercentage
            // is shown.
            AntivirusServiceCallbacks.Instance.QuarantineDeleteProgress += QuarantineProgress;
            AntivirusServiceCallbacks.Instance.QuarantineRestoreProgress += QuarantineProgress;

            RestoreCommand = new RelayCommand(Restore);
            DeleteCommand = new RelayCommand(Delete);

            _progressLimiter = new RateLimiter(100);
            // The estimator produces progress while items load, since the item fetch itself
            // reports none; its PercentChanged event is copied into ProgressPercentage.
            _loadingEstimator = new SSProgressEstimator(new Utilizr.Util.ProgressEstimatorSegment(5000));
            _loadingEstimator.PercentChanged += (s, e) => {
                ProgressPercentage = _loadingEstimator.Percent;
            };

            Items = new ObservableCollection<QuarantineItem>();
            // On a locale change, InitText refreshes every text-bearing binding.
            L.LocaleChanged += (s, e) => InitText();
        }

        private void InitText()
        {
            // Items is included so item texts in the list are re-read as well.
            OnPropertyChanged(nameof(Title), nameof(HasData), nameof(IsEmpty), nameof(Items), nameof(RestoreButtonTitle), nameof(DeleteButtonTitle), nameof(EmptyMessage), nameof(InfoTooltip));
            // The dialog is invalidated only if it was already created, so a locale change never
            // forces its construction.
            if (!_guiConfirm.IsValueLoaded)
                return;
            _guiConfirm.Value.InvalidateLocale();
        }

        private void OnQuarantineUpdated(object sender, EventArgs e)
        {
            // Passing true limits event-driven reloads to when this page is the current view.
            ReloadQuarantineItems(true);
        }

        private readonly LazyLoadDispatch<ConfirmList> _guiConfirm;
        private readonly SSProgressEstimator _loadingEstimator;
        private readonly RateLimiter _progressLimiter;

        private void QuarantineProgress(object sender, AviraLib.QuarantineProgressEventArgs e)
        {
            // Service progress callbacks go through the limiter before touching the bound
            // property.
            _progressLimiter.ExecuteActionDrop(() => {
                ProgressPercentage = e.Progress;
            });
        }
        
        /// <summary>
        /// Clears the list, fetches the items through the antivirus service, and rebuilds the list
        /// on the dispatcher thread, restoring each item's previous selection. Passing
        /// onlyReloadIfViewingNow skips the reload unless this page is the current view.
        /// </summary>
        public void ReloadQuarantineItems(bool onlyReloadIfViewingNow = false)
        {
            if (onlyReloadIfViewingNow && MainWindowViewModel.Instance.CurrentView != NavItemVm)
            {
                Log.Info(LogCat, "ReloadQuarantineItems - not running, view not active now");
                return;
            }
            // Locking makes the check and set of IsLoading one step, so a second concurrent call
            // returns instead of starting a parallel reload.
            lock (this)
            {
                if (IsLoading) return;
                ProgressPercentage = 0;
                IsLoading = true;
                _loadingEstimator.Start();
            }
            // Selection is kept by item Id; if items 4 and 7 were checked and both come back, both
            // stay checked, while Ids that no longer appear are dropped.
            var preservedSelection = Items.Where(a => a.Selected).Select(a => a.Item.Id).ToList();
            // Handlers are detached before the old items are discarded, so stale items can no
            // longer raise selection notifications.
            foreach (var item in Items)
                item.PropertyChanged -= Item_PropertyChanged;
            // The collection is bound to the view, so it is cleared and refilled on the dispatcher
            // thread.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, Items.Clear);
            
            try
            {
                IpcClients.Invoke<IAntivirusService>(av =>
                {
                    // The fetch runs inside the IPC lambda, and only the list rebuild is
                    // marshalled to the dispatcher.
                    var qItems = av.Wrapper().GetQuarantineItems();
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => {
                        foreach (var qitem in qItems)
                        {
                            var vmItem = new QuarantineItem(qitem);
                            vmItem.Selected = preservedSelection.Contains(qitem.Id);
                            vmItem.PropertyChanged += Item_PropertyChanged;
                            Items.Add(vmItem);
                        }   
                    });
                }, ar =>
                {
                    // The second lambda ends the loading state and refreshes the texts, so the
                    // title switches from loading to the item count.
                    _loadingEstimator.FinishedWithAnimation();
                    IsLoading = false;
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, InitText);
                });
            }
            catch (Exception e)
            {
                // Covers exceptions thrown by the Invoke call itself: the estimator is finished
                // with an error and IsLoading is cleared, so the page does not stay in the loading
                // state.
                _loadingEstimator.Finished(error: true);
                IsLoading = false;
                Log.Exception(LogCat, e, "GetQuarantineItems");
            }
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Selected affects the select-all state and button enablement, so other property
            // changes are ignored.
            if (e.PropertyName == nameof(QuarantineItem.Selected))
            {
                OnPropertyChanged(nameof(AllSelected), nameof(HasSelection), nameof(AreButtonsEnabled));
            }
        }

        public ICommand RestoreCommand { get; }
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// The command entry snapshots the selected items at click time, so the confirmation acts
        /// on that list even if the selection changes while the dialog is open.
        /// </summary>
        private void Restore(object paramter = null)
        {
            if (!HasSelection) return;
            var toRestore = Items.Where(a => a.Selected).Select(a => a.Item).ToList();
            
            _guiConfirm.Value.HeaderText         = L._i(q => Loc.quarantine_confirm_restore_header);
            _guiConfirm.Value.MessageText        = L._i(q => Loc.quarantine_confirm_restore_message);
            _guiConfirm.Value.ConfirmButtonText  = L._i(q => Loc.quarantine_confirm_restore_button);
            // Confirming closes the lightbox first, then calls the list overload with the
            // snapshot.
            _guiConfirm.Value.ConfirmCommand     = new RelayCommand(o => { CloseCurrentLightBox(); Restore(toRestore);});

            // The dialog lists the items' original paths in sorted order.
            _guiConfirm.Value.ConfirmItems = toRestore.Select(p => p.OriginalPath).OrderBy(p => p).ToList();
            CurrentLightBox = new LightBoxInfo(_guiConfirm.Value);
        }
        
        /// <summary>
        /// Sends the items to the service for restore, passing the user's desktop path as the
        /// second argument. The list is not reloaded here; it refreshes through
        /// ReloadQuarantineItems, for example via the QuarantineUpdated handler.
        /// </summary>
        private void Restore(List<AviraLib.QuarantineItem> toRestore)
        {
            lock (this)
            {
                // Same locked check-and-set as the loading guard, so a second confirm while a
                // restore runs is ignored.
                if (IsRestoring) return;
                ProgressPercentage = 0;
                IsRestoring = true;
            }
            
            try
            {
                IpcClients.Invoke<IAntivirusService>(av =>
                {
                    try
                    {
                        av.Wrapper().RestoreQuarantineItems(toRestore, UserEnvironment.UserDesktopPath);
                    }
                    catch (Exception e)
                    {
                        // Service errors are logged inside the worker lambda instead of
                        // propagating out of it.
                        Log.Exception(LogCat, e, "RestoreQuarantineItems");
                    }
                }, ar =>
                {
                    ProgressPercentage = 1;
                    IsRestoring = false;
                    Log.Info(LogCat, "RestoreQuarantineItems operation finished");
                });
            }
            catch (Exception e)
            {
                // This path mirrors the completion lambda, so the restoring flag is cleared
                // whether Invoke itself throws or not.
                ProgressPercentage = 1;
                IsRestoring = false;
                Log.Exception(LogCat, e, "RestoreQuarantineItems invocation");
            }
        }
        
        /// <summary>
        /// Mirrors the restore entry: it snapshots the current selection, configures the shared
        /// dialog for deletion, and shows it.
        /// </summary>
        private void Delete(object paramter = null)
        {
            if (!HasSelection) return;
            var toDelete = Items.Where(a => a.Selected).Select(a => a.Item).ToList();
            _guiConfirm.Value.HeaderText         = L._i(q => Loc.quarantine_confirm_delete_header);
            _guiConfirm.Value.MessageText        = L._i(q => Loc.quarantine_confirm_delete_message);
            _guiConfirm.Value.ConfirmButtonText  = L._i(q => Loc.delete);
            _guiConfirm.Value.ConfirmCommand     = new RelayCommand(o => { CloseCurrentLightBox(); Delete(toDelete); });
            
            _guiConfirm.Value.ConfirmItems = toDelete.Select(p => p.OriginalPath).OrderBy(p => p).ToList();
            CurrentLightBox = new LightBoxInfo(_guiConfirm.Value);
        }
        
        /// <summary>
        /// Same flow as the restore overload, guarded by IsDeleting, and without a destination
        /// path.
        /// </summary>
        private void Delete(List<AviraLib.QuarantineItem> toDelete)
        {
            lock (this)
            {
                if (IsDeleting) return;
                ProgressPercentage = 0;
                IsDeleting = true;
            }
            
            try
            {
                IpcClients.Invoke<IAntivirusService>(av =>
                {
                    try
                    {
                        av.Wrapper().DeleteQuarantineItems(toDelete);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, "DeleteQuarantineItems");
                    }
                }, ar =>
                {
                    ProgressPercentage = 1;
                    IsDeleting = false;
                    Log.Info(LogCat, "DeleteQuarantineItems operation finished");
                });
            }
            catch (Exception e)
            {
                ProgressPercentage = 1;
                IsDeleting = false;
                Log.Exception(LogCat, e, "DeleteQuarantineItems invocation");
            }
        }

        /// <summary>
        /// Hides the lightbox by setting Show to false rather than replacing CurrentLightBox.
        /// </summary>
        private void CloseCurrentLightBox(object parameter = null)
        {
            if (CurrentLightBox == null)
                return;

            CurrentLightBox.Show = false;
        }
    }
}
