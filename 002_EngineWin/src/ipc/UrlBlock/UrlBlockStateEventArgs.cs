/*
 * Event data carrying only whether URL blocking is now on or off.
 */
using System;

namespace Engine.Win.ipc.UrlBlock
{
    public class UrlBlockStateEventArgs : EventArgs
    {
        public bool IsEnabled { get; set; }

        public UrlBlockStateEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }
}
