using System;

namespace PWM
{
    public class CanLockCheckEventArgs : EventArgs
    {
        /// <summary>
        /// PwdAutoLock sets it true first; any handler setting false postpones the lock.
        /// </summary>
        public bool InLockableState { get; set; }
    }
}
