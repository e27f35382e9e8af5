namespace GetText
{
    /// <summary>
    /// The format arguments of a message, as given to L.args.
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
