using System.Threading.Tasks;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using BearingChecker.Core.WlsCore;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// What the sensor reports, read again when the screen opens, and the way to its update.
	/// </summary>
	public class SensorViewModel : MvxViewModel
	{
		public BearingCheckerDevice Device => DeviceManager.Instance.Device;

		public override void Start()
		{
			base.Start();
			// A sensor that is not connected is looked for again.
			Task.Run(() =>
			{
				if (Device.Status == BCDeviceStatus.Connected)
					Device.RefreshStatus();
				else
					Device.Connect();
			});
		}

		public IMvxCommand UpdateCommand
		{
			get
			{
				return new MvxCommand(() => Mvx.Resolve<IMvxNavigationService>().Navigate<UpdateViewModel>());
			}
		}
	}
}
