/*
 * Backs the about screen: each property asks the resolved info service again whenever it is read,
 * and each link command opens its constant address in the dialog service's web browser.
 */
using BearingChecker.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// About screen: the app's version and OS, and the privacy, warranty and video links.
	/// </summary>
	public class InfoViewModel : MvxViewModel
	{
		public string Version => Mvx.Resolve<IInfoService>().GetCurrentVersion();

		public string OS => Mvx.Resolve<IInfoService>().GetCurrentOS().ToString();

		public IMvxCommand PrivacyPolicyCommand => new MvxCommand(() => OpenUrl(Constantes.PRIVATE_POLICY_URL));

		public IMvxCommand WarrantyRegistrationCommand => new MvxCommand(() => OpenUrl(Constantes.WARRANTY_REGISTRATION_URL));

		public IMvxCommand VideoCommand => new MvxCommand(() => OpenUrl(Constantes.YOUTUBE_VIDEO_LINK));

		/// <summary>
		/// All three link commands go through here, and the dialog service is resolved at the
		/// moment a command runs.
		/// </summary>
		private static void OpenUrl(string pUrl)
		{
			Mvx.Resolve<IDialogService>().ShowWebBrowser(pUrl);
		}
	}
}
