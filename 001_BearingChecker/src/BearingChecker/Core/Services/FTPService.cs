using System;
using System.Net;
using System.Threading.Tasks;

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
}
