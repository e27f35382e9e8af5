namespace Utilizr.Async
{
    /// <summary>
    /// A separate delegate type, so it does not convert implicitly to System.Action.
    /// </summary>
    public delegate void Action();
}
