using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CyleRia;
using Engine.Win;
using GetText;
using Garleria.WPF;
using SharedDesktop.Website;

namespace GUI.Win.ViewModel
{
    public class InAppPurchaseViewModel : ParentViewModel
    {
        private readonly IAddonViewModel _addonVm;

        public string Image { get; }
        public ITranslatable Header { get; }
        public ITranslatable Subtitle { get; }
        public IReadOnlyList<ITranslatable> Features { get; }

        public ICommand BuyCommand { get; }

        public event EventHandler Close;

        /// <summary>
        /// Without an image, this passes null on to the full constructor.
        /// </summary>
        public InAppPurchaseViewModel(IAddonViewModel addonVm, Addon addon, ITranslatable header, ITranslatable subtitle, ITranslatable[] features)
            : this(addonVm, addon, null, header, subtitle, features)
        {
        }

        public InAppPurchaseViewModel(IAddonViewModel addonVm, Addon addon, string image, ITranslatable header, ITranslatable subtitle,
            params ITranslatable[] features)
        {
            _addonVm = addonVm;
            Image = image;
            Header = header;
            Subtitle = subtitle;
            // The features are copied to a list. Passing no features gives an empty list.
            Features = features.ToList();
            BuyCommand = new RelayCommand(p => Buy(addon));
            // Translated text is re-read by the view whenever the locale changes.
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Header), nameof(Subtitle), nameof(Features));
        }

        private void Buy(Addon addon)
        {
            // The addon's own plan code wins, and the page's plan code is used only when the addon
            // or its code is null.
            SSApp.AppState.WebsiteLinks.LoginToWebsiteAsync(SS_URL.UPGRADE, _addonVm.InAppPurchaseTrackingStillProcessing, SS_URL_ACTION.CHECKOUT,
                addon?.PlanCode ?? _addonVm.AddonPlanCode);
            // Close is raised right after the request starts, without waiting for it to complete.
            Close?.Invoke(this, EventArgs.Empty);
        }
    }
}
