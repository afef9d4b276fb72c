/*
 * Keeps one BearingCheckerDevice for the whole app and moves its settings between the device and a
 * JSON file through the resolved IFileManagment. LoadSettings and SaveSettings both end by raising
 * SettingsChanged. The handler added in the constructor is the first one on that event, so it
 * reinitializes the device's measurement before any handler that a screen adds later.
 */
using System;
using System.Threading.Tasks;
using BearingChecker.Core.FileManagment;
using BearingChecker.Core.Models;
using BearingChecker.Core.WlsCore;
using MvvmCross.Platform;
using Newtonsoft.Json;

namespace BearingChecker.Core.Managers
{
    /// <summary>
    /// Holds the app's one sensor device and its settings, saved as settings.json.
    /// </summary>
    public class DeviceManager
    {
        /// <summary>
        /// Lazy creates the instance on the first read of Instance, and only once, even when
        /// several threads read it together.
        /// </summary>
        private static readonly Lazy<DeviceManager> _instance = new Lazy<DeviceManager>(() => new DeviceManager());

        public static DeviceManager Instance => _instance.Value;

        private DeviceManager()
        {
            Device = new BearingCheckerDevice();
            SettingsChanged += (sender, e) => Device.ReinitializeMeasurement();
        }

        /// <summary>
        /// Raised once settings are loaded or saved.
        /// </summary>
        public event DeviceSettingsDatatHandler SettingsChanged;

        public BearingCheckerDevice Device { get; }

        /// <summary>
        /// Read through the device each time, so after LoadSettings replaces Device.Setting every
        /// reader gets the new object.
        /// </summary>
        public BCDeviceSetting Settings => Device.Setting;

        public async Task LoadSettings()
        {
            var files = Mvx.Resolve<IFileManagment>();
            // Without the file the device keeps its current settings, and the event is still
            // raised so the measurement starts from them.
            if (await files.FileExists(Constantes.SETTINGS_EXTENSION, Constantes.SETTINGS_FILENAME))
            {
                var content = await files.GetContentOfFile(Constantes.SETTINGS_EXTENSION, Constantes.SETTINGS_FILENAME);
                Device.Setting = JsonConvert.DeserializeObject<BCDeviceSetting>(content);
            }
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task SaveSettings()
        {
            var content = JsonConvert.SerializeObject(Settings);
            await Mvx.Resolve<IFileManagment>().WriteFile(Constantes.SETTINGS_EXTENSION, Constantes.SETTINGS_FILENAME, content);
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
