// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
using STT;

namespace I18N
{
    public static class NotifInAppPurchaseLightBoxV3
    {
        public static readonly SsText DescWhatYouGet = new SsText(nameof(DescWhatYouGet));
    }
}
