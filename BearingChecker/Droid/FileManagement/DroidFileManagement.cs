/*
 * Reads and writes text files in the app's personal folder and reads packaged Android assets, each
 * addressed by a name built as path, dot, extension. Every operation runs inside Task.Run. The
 * asset reads use the current top activity's AssetManager, which is resolved through MvvmCross, so
 * they need an activity to be present.
 */
using System;
using System.Threading.Tasks;
using BearingChecker.Core.FileManagment;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using static System.Environment;
using IOPath = System.IO.Path;

namespace BearingChecker.Droid.FileManagement
{
    public class DroidFileManagement : IFileManagment
    {
        public async Task<bool> FileExists(string pExtension, string pPath)
        {
            return await Task.Run(() =>
            {
                string myDocument = GetFolderPath(SpecialFolder.Personal);
                // For example, pPath "settings" and pExtension "json" resolve to settings.json
                // directly inside the personal folder.
                string path = IOPath.Combine(myDocument, $"{pPath}.{pExtension}");
                return System.IO.File.Exists(path);
            });
        }

        public async Task<byte[]> GetBytesOfResource(string pExtension, string pPath)
        {
            return await Task.Run(() =>
            {
                var assets = GetTopActivity().Assets;
                // The reader only owns the asset stream; its BaseStream is copied raw, so the
                // bytes come back undecoded.
                using (var sr = new System.IO.StreamReader(assets.Open($"{pPath}.{pExtension}")))
                {
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        sr.BaseStream.CopyTo(memoryStream);
                        return memoryStream.ToArray();
                    }
                }
            });
        }

        public async Task<string> GetContentOfFile(string pExtension, string pPath)
        {
            return await Task.Run(() =>
            {
                string myDocument = GetFolderPath(SpecialFolder.Personal);
                string path = IOPath.Combine(myDocument, $"{pPath}.{pExtension}");
                // ReadAllText throws when the file is missing, so callers can use FileExists to
                // check first.
                return System.IO.File.ReadAllText(path);
            });
        }

        public async Task<string> GetContentOfResource(string pExtension, string pPath)
        {
            return await Task.Run(() =>
            {
                var assets = GetTopActivity().Assets;
                using (var sr = new System.IO.StreamReader(assets.Open($"{pPath}.{pExtension}")))
                {
                    // The whole asset is decoded as text by StreamReader's default encoding
                    // detection.
                    return sr.ReadToEnd();
                }
            });
        }

        public async Task WriteFile(string pExtension, string pPath, string pContent)
        {
            await Task.Run(() =>
            {
                string myDocument = GetFolderPath(SpecialFolder.Personal);
                string path = IOPath.Combine(myDocument, $"{pPath}.{pExtension}");

                // Creates the file or replaces its entire content.
                System.IO.File.WriteAllText(path, pContent);
            });
        }

        private Android.App.Activity GetTopActivity()
        {
            // Returns whichever activity MvvmCross currently tracks as topmost.
            return Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
        }
    }
}
