namespace GetText
{
    /// <summary>
    /// Holds the values for one message, usually built through L.args.
    /// </summary>
    public class LArgsInfo
    {
        public object[] Args { get; }

        public LArgsInfo(object[] args)
        {
            Args = args;
        }
    }
}
