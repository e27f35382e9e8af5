using System;
using System.Windows.Controls;
using System.Windows.Input;
using CyleRia;
using Engine.Win;
using GetText;
using Garleria.WPF;
using SharedDesktop.Website;

namespace GUI.Win.Notifications.LightBox.Account
{
    public partial class InAppPurchaseOrderProcessing : UserControl
    {
        public ITranslatable Message { get; }
        public ITranslatable AccountButtonText { get; } = L._i("My account");
        public ITranslatable CloseButtonText { get; } = L._i("OK");
        public ICommand AccountCommand { get; }
        public ICommand CloseCommand { get; }

        public InAppPurchaseOrderProcessing(ITranslatable message, SS_URL_ORIGIN addon, Action closeCallback)
        {
            Message = message;
            // Opens the account page for the add-on given at construction.
            AccountCommand = new RelayCommand(p => SSApp.AppState.WebsiteLinks.LoginToWebsiteAsync(SS_URL.ACCOUNT, addon));
            // A null callback makes the close button do nothing.
            CloseCommand = new RelayCommand(p => closeCallback?.Invoke());
            InitializeComponent();
            // Set after InitializeComponent, because LayoutRoot exists only once the XAML has
            // loaded.
            LayoutRoot.DataContext = this;
        }
    }
}
