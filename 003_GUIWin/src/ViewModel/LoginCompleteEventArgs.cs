/*
 * Event data holding one settable flag, CanStartSmartScan, which defaults to false.
 */
using System;

namespace GUI.Win.ViewModel
{
    public class LoginCompleteEventArgs : EventArgs
    {
        public bool CanStartSmartScan { get; set; }

        public LoginCompleteEventArgs()
        {
        }
    }
}
