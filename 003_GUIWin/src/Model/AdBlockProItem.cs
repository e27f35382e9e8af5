using SystemToolsWindows.WebData.Implementation;

namespace GUI.Win.Model
{
    /// <summary>
    /// Reports whether one extension is installed in one browser, looked up by id or by name as
    /// chosen at construction; the flag changes only in UpdateState.
    /// </summary>
    public class AdBlockProItem
    {
        private readonly AbstractWebData _browser;
        private readonly string _extensionName;
        private readonly string _extensionId;
        private readonly bool _checkById;

        public bool IsExtensionInstalled { get; private set; }

        public AdBlockProItem(AbstractWebData browser, string extensionName, string extensionId, bool checkById)
        {
            _browser = browser;
            _extensionName = extensionName;
            _extensionId = extensionId;
            _checkById = checkById;
        }

        public void UpdateState()
        {
            var installed = _checkById
                ? _browser.HasExtensionInstalledByID(_extensionId, out _)
                : _browser.HasExtensionInstalledByName(_extensionName, out _);
            // Only a true result sets the flag; any other result, null included, leaves it false.
            IsExtensionInstalled = installed == true;
        }
    }
}
