using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using BearingChecker.Core.Services;
using MvvmCross.Plugins.Messenger;
using BearingChecker.Core.Models;
using BearingChecker.Core.Managers;
using Plugin.Media.Abstractions;
using BearingChecker.Core.WlsCore.Measurement;
using BearingChecker.Core.WlsCore;
using BearingChecker.Core.Helpers;
using BearingChecker.Core.Exporter;
using Newtonsoft.Json;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.IoC;
using WlsProtocol;
using BearingChecker.Core.ViewModels.Measure;
using BearingChecker.Core.ViewModels.Sensor;
using BearingChecker.Core.ViewModels.Report;
using Plugin.Media;
using BearingChecker.Core.Analytics;
using BearingChecker.Core.Messengers;
using System.Xml.Serialization;
using BearingChecker.Core.ViewModels.Preferences;
using BearingChecker.Core.Menu;
using BearingChecker.Core.FileManagment;
using System.Runtime.Serialization.Json;

namespace BearingChecker.Core.ViewModels
{
    /// <summary>
    /// Values follow declaration order, Home being 0 and About 7.
    /// </summary>
    public enum MenuIcon
    {
        Home,
        Bearing,
        Chart,
        Screenshot,
        SensorInfo,
        Buy,
        Settings,
        About
    }
}
