using Utilizr;
using Utilizr.Logging;
using Branding.Desktop;
using SCAPISharp;

namespace Engine.Win.wsc
{
	/// <summary>
	/// Older Security Center path: registers the product directly with no service or update
	/// locking.
	/// </summary>
	public class VistaPlusWSCHelper : IWSCHelper
	{
		private Scapi _scapi;

		public VistaPlusWSCHelper()
		{
			_scapi = new Scapi();
		}

		public void Install(WscHelperState initialState = WscHelperState.Off)
		{
			// The remediation executable is the brand name followed by "Installer.exe" in the app
			// directory.
			var path = System.IO.Path.Combine(Utilizr.Info.AppInfo.AppDirectory, $"{Loadable<Config>.Instance.BrandName}Installer.exe");
			Log.Info("SCAPI", "Registering remediation " + path + " as " + Loadable<Config>.Instance.BrandDisplayName);
			_scapi.RegisterProduct(path, Loadable<Config>.Instance.BrandDisplayName);
		}

		public void Uninstall()
		{
			_scapi.UnregisterProduct();
		}

		public void SetProductState(WscHelperState state, bool upToDate)
		{
			_scapi.UpdateProductState(state, upToDate);
		}

		public void SuspendForUpdates()
		{
			// NoOp - apparently even though on the newer OS, not all the AMS stuff has been removed from this earlier package
		}
		public void ResumeFromUpdates()
		{
			// NoOp - apparently even though on the newer OS, not all the AMS stuff has been removed from this earlier package
		}

	}
}
