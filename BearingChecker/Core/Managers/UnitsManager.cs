/*
 * Declares UnitsType, the kinds of quantity a unit choice applies to, and the
 * DeviceSettingsDatatHandler delegate with plain EventArgs.
 */
using System;
using BearingChecker.Core.Models;
using BearingChecker.Core.Services;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using BearingChecker.Core.WlsCore;

namespace BearingChecker.Core.Managers
{
    public enum UnitsType { Velocity, Acceleration, Displacement, FTTDisplay, Frequency, DefaultFactor }

    public delegate void DeviceSettingsDatatHandler(System.Object sender, EventArgs e);
}
