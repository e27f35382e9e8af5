using System.Collections.ObjectModel;
using System.Windows.Input;
using GetText;
using Garleria.WPF.Util;

namespace GUI.Win.ViewModel
{
    public interface IScanIntroViewModel
    {
        ITranslatable ScanIntroTitle { get; }
        ITranslatable ScanIntroText { get; }
        ITranslatable ScanIntroButtonText { get; }
        ICommand ScanIntroScanCommand { get; }
    }

    public interface IScanProgressViewModel
    {
        double ProgressPercent { get; }
        OperationControlState ProgressState { get; }
        string ProgressCurrentObject { get; }
        ITranslatable ScanProgressTitle { get; }
        ITranslatable ScanProgressCurrentLabel { get; }
        ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
        bool HasScannedAndFoundNoIssues { get; }
        ITranslatable ScanProgressNoIssuesText { get; }
        ITranslatable NoResultsButtonText { get; }
        ICommand ScanProgressShowIntroCommand { get; }
    }

    public interface ICleanProgressViewModel
    {
        ITranslatable CleanProgressTitle { get; }
        ITranslatable CleanProgressCurrentLabel { get; }
        ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }
    }

    public interface ICleanDoneViewModel
    {
        bool HasCleaned { get; }
        ITranslatable CleanDoneTitle { get; }
        ITranslatable CleanDoneText { get; }
        ITranslatable CleanDoneButtonText { get; }
        ICommand CleanDoneButtonCommand { get; }
        ICommand CleanDoneDismissButtonCommand { get; }
    }
}
