using GetText;

namespace SystemToolsWindows.WebData
{
    public static class BrowserEx
    {
        public static ITranslatable ToFriendlyName(this Browser browser)
        {
            switch (browser)
            {
                case Browser.InternetExplorer: return L._i("Internet Explorer");
                case Browser.Firefox: return L._i("Firefox");
                case Browser.Chrome: return L._i("Google Chrome");
                case Browser.Opera: return L._i("Opera");
                case Browser.Safari: return L._i("Safari");
                case Browser.Edge: return L._i("Microsoft Edge");
                // A Browser value added without a case here falls back to its enum name, so it
                // still gets a label.
                default:
                    return browser.ToString().WrapAsTranslatable();
            }
        }
    }
}
