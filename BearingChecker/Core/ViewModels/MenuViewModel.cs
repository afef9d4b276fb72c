/*
 * Builds the side menu's fixed item list, each item with a title, an icon, a target view model or
 * an action, and an enabled flag. A selection closes the menu, then either navigates to the item's
 * view model by type or takes a screenshot, named by the user where the platform allows it.
 */
using System;
using System.Collections.Generic;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using BearingChecker.Core.Services;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// The side menu: one entry per MenuIcon; the spectrum entry is enabled once a record exists.
	/// </summary>
	public class MenuViewModel : MvxViewModel
	{
		public MenuViewModel()
		{
			MenuItems = new List<BCMenuItem>
			{
				new BCMenuItem("Home", MenuIcon.Home, typeof(MainViewModel)),
				new BCMenuItem("Reference bearing", MenuIcon.Bearing, typeof(BearingRefSearchViewModel)),
				new BCMenuItem("Spectrum", MenuIcon.Chart, typeof(FFTViewModel), ActionType.None, DeviceManager.Instance.Device.SpectrumValues != null),
				new BCMenuItem("Screenshot", MenuIcon.Screenshot, null, ActionType.Screenshot),
				new BCMenuItem("Sensor", MenuIcon.SensorInfo, typeof(SensorViewModel)),
				new BCMenuItem("Where to buy", MenuIcon.Buy, typeof(BuyViewModel)),
				new BCMenuItem("Settings", MenuIcon.Settings, typeof(DeviceSettingViewModel)),
				new BCMenuItem("About", MenuIcon.About, typeof(InfoViewModel))
			};
		}

		public List<BCMenuItem> MenuItems { get; }

		public IMvxCommand ItemSelectedCommand
		{
			get
			{
				return new MvxCommand<BCMenuItem>(ItemSelected);
			}
		}

		/// <summary>
		/// The menu closes first, so a screenshot shows the screen under it.
		/// </summary>
		private void ItemSelected(BCMenuItem pItem)
		{
			// A disabled item does nothing, and the menu stays open.
			if (!pItem.IsEnabled)
				return;

			Close(this);
			if (pItem.Action == ActionType.Screenshot)
				TakeScreenshot();
			else
				Mvx.Resolve<IMvxNavigationService>().Navigate(pItem.ViewModel);
		}

		private void TakeScreenshot()
		{
			var capture = Mvx.Resolve<ICaptureService>();
			// Local time to the second, so two shots in the same second get the same name.
			var name = "BearingChecker_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
			if (capture.IsSetNamePossibleOnPhoto())
				Mvx.Resolve<IDialogService>().ShowInputModal("Screenshot", "Name of the picture", "Name", name, capture.TakeScreenshot, CoreKeyboardType.AlphabeticAndNumeric);
			else
				capture.TakeScreenshot(name);
		}
	}
}
