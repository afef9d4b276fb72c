/*
 * Async file access: each call takes an extension and a path, reading a resource as text or bytes,
 * or checking, reading and writing a file.
 */
using System.Threading.Tasks;

namespace BearingChecker.Core.FileManagment
{
    public interface IFileManagment
    {
        Task<string> GetContentOfResource(string pExtension, string pPath);
        Task<byte[]> GetBytesOfResource(string pExtension, string pPath);
        Task<string> GetContentOfFile(string pExtension, string pPath);
        Task<bool> FileExists(string pExtension, string pPath);
        Task WriteFile(string pExtension, string pPath, string pContent);
    }

}
