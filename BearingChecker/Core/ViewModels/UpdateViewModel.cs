/*
 * Walks the user through the four steps of BaseStepViewModel. On Next at the last step, it uploads
 * the firmware file through the FTP service while a loading message shows.
 */
using System.Threading.Tasks;
using BearingChecker.Core.Services;
using MvvmCross.Platform;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// Firmware update guide of four steps; the last Next sends the firmware to the sensor.
	/// </summary>
	public class UpdateViewModel : BaseStepViewModel
	{
		private const string UPDATE_EXTENSION = "bin";

		public override int NumberOfStep
		{
			get
			{
				return 4;
			}
		}

		protected override void NextPressed()
		{
			// With 4 steps, Next advances while CurrentStep is below 3; at 3 or above it uploads.
			if (CurrentStep < NumberOfStep - 1)
				base.NextPressed();
			else
				Task.Run(UploadFirmware);
		}

		private async Task UploadFirmware()
		{
			var dialog = Mvx.Resolve<IDialogService>();
			dialog.ShowLoadingMessage("Update", "Sending the firmware to the sensor");
			await Mvx.Resolve<IFTPService>().UploadFileTo(Constantes.UPDATE_FILENAME, UPDATE_EXTENSION, (error, response) =>
			{
				dialog.HideLoadingMessage();
				// Any response other than Done is reported with the error's message, and the
				// screen stays open.
				if (response == FTPTransferResponse.Done)
				{
					Close(this);
					dialog.ShowModal("Update sent", "The sensor installs the new firmware when it restarts.");
				}
				else
				{
					dialog.ShowModal("Update failed", error.Message);
				}
			});
		}
	}
}
