using System;

namespace GUI.Win.ViewModel
{
    public class LoginViewModel
    {
        public static event EventHandler<LoginCompleteEventArgs> Complete;
    }
}
