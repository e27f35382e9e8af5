using System;
using System.Windows;
using Branding.Desktop;
using CyleRia.User;
using GetText;

namespace GUI.Win.Util
{
    public static class Text
    {
        public static ITranslatable BrandDisplayNameEdition => L._i("{0} {1}",
            () => L.args(Config.Instance.BrandDisplayName, Account.Instance.IsPaid ? Account.Instance.PlanName : L._("Free Edition").Translation));

        public static ITranslatable ExpiresInDays => L._ip("Expires in %1$d day", "Expires in %1$d days",
            () => Account.Instance.DaysUntilExpiry, () => L.args(Account.Instance.DaysUntilExpiry));

        public static ITranslatable SafeBrandedEvaulationTrialMessage => L._i("{0} trial", () => L.args(Config.Instance.BrandDisplayName));

        // The element hears locale changes while it is loaded; once unloaded it stops, so a closed
        // one can be freed, and loaded again it listens again.
        public static void ListenForLocaleChanges(this FrameworkElement element, EventHandler localeChanged)
        {
            L.LocaleChanged += localeChanged;
            element.Loaded += (s, e) => { L.LocaleChanged -= localeChanged; L.LocaleChanged += localeChanged; };
            element.Unloaded += (s, e) => L.LocaleChanged -= localeChanged;
        }
    }
}
