namespace GUI.Win.ViewModel
{
    /// <summary>
    /// These are marker interfaces that declare no members.
    /// </summary>
    public interface IScanIntroViewModel
    {
    }

    public interface IScanProgressViewModel
    {
    }

    public interface ICleanProgressViewModel
    {
    }

    public interface ICleanDoneViewModel
    {
    }
}
