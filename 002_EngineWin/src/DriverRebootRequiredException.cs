using System;

namespace Engine.Win
{
    public class DriverRebootRequiredException : Exception
    {
        /// <summary>
        /// Carries only a message, with no inner exception.
        /// </summary>
        public DriverRebootRequiredException(string message) : base(message)
        {
        }
    }
}
