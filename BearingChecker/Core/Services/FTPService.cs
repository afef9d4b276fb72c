/*
 * Reads a resource file's bytes through the resolved file-management service and uploads them to
 * the sensor host over FTP, reporting the outcome through the callback rather than by return
 * value. Only a WebException becomes an Error callback; a failure while reading the bytes happens
 * before the try, so it reaches the awaiting caller instead.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using BearingChecker.Core.FileManagment;
using BearingChecker.Core.WlsCore;
using MvvmCross.Platform;

namespace BearingChecker.Core.Services
{
    public enum FTPTransferResponse
    {
        Done,
        Error
    }

    public interface IFTPService
    {
        /// <summary>
        /// The outcome arrives through pCallBack, which carries a WebException with the response.
        /// </summary>
        Task UploadFileTo(string pFileName, string pExtension, System.Action<WebException, FTPTransferResponse> pCallBack);
    }

    /// <summary>
    /// Sends a bundled file to the sensor's FTP server.
    /// </summary>
    public class FTPService : IFTPService
    {
        public async Task UploadFileTo(string pFileName, string pExtension, Action<WebException, FTPTransferResponse> pCallBack)
        {
            var content = await Mvx.Resolve<IFileManagment>().GetBytesOfResource(pExtension, pFileName);
            try
            {
                var request = (FtpWebRequest)WebRequest.Create($"ftp://{BearingCheckerDevice.HostName}/{pFileName}.{pExtension}");
                request.Method = WebRequestMethods.Ftp.UploadFile;
                using (var stream = await request.GetRequestStreamAsync())
                {
                    await stream.WriteAsync(content, 0, content.Length);
                }
                // Awaiting the response lets the server confirm the upload before Done is
                // reported.
                using (await request.GetResponseAsync())
                {
                }
                pCallBack(null, FTPTransferResponse.Done);
            }
            catch (WebException e)
            {
                pCallBack(e, FTPTransferResponse.Error);
            }
        }
    }
}
