namespace Utilizr.Logging.Loggers
{
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void Info(string message) => Log.Write(LoggingLevel.Info, _name, message);
    }
}
