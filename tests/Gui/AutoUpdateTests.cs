using Engine.Win.ipc.SSApp;
using GUI.Win.ViewModel;
using Xunit;

namespace Security.Tests.Gui
{
    public class AutoUpdateTests
    {
        public AutoUpdateTests() => TestEnvironment.Use();

        [Fact]
        public void AnAppliedUpdateEndsTheBusyDialog()
        {
            var viewModel = new AutoUpdateViewModel(true, null);
            try
            {
                // Finding updates is expected to disable the button while the update runs.
                SSAppServiceCallbacks.Instance.UpdaterUpdatesFound(true).Wait();
                Assert.False(viewModel.IsButtonEnabled);

                // A successful update must enable the button again and record success.
                SSAppServiceCallbacks.Instance.UpdaterUpdatedSuccessfully(true).Wait();
                Assert.True(viewModel.IsButtonEnabled);
                Assert.True(viewModel.HasUpdateSucceeded);
            }
            finally
            {
                // Disposed even when an assertion fails.
                viewModel.Dispose();
            }
        }
    }
}
