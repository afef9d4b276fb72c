/*
 * Identifies each side menu entry; MenuViewModel builds its items in this same order, one per
 * value.
 */
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using BearingChecker.Core.Services;
using MvvmCross.Plugins.Messenger;
using BearingChecker.Core.Models;
using BearingChecker.Core.Managers;
using static BearingChecker.Core.WlsCore.Measurement;
using BearingChecker.Core.WlsCore;
using Newtonsoft.Json;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.IoC;
using WlsProtocol;
using System.Xml.Serialization;
using BearingChecker.Core.FileManagment;
using System.Runtime.Serialization.Json;

namespace BearingChecker.Core.ViewModels
{
    /// <summary>
    /// Values follow declaration order, Home being 0 and About 7.
    /// </summary>
    public enum MenuIcon
    {
        /// <summary>
        /// Each member is paired in MenuViewModel with a title and a target screen, except
        /// Screenshot, which is paired with an action instead.
        /// </summary>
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
