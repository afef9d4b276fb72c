using BearingChecker.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// Purchase screen: opens the where-to-buy page.
	/// </summary>
	public class BuyViewModel : MvxViewModel
	{
		public IMvxCommand WhereToBuyCommand => new MvxCommand(() => Mvx.Resolve<IDialogService>().ShowWebBrowser(Constantes.WHERE_TO_BUY_URL));
	}
}
