/*
 * Sensor operating modes and the handler for mode changes. BearingCheckerDevice casts the sensor's
 * numeric mode to this enum, so member order matters.
 */
using System;
using MvvmCross.Platform.Platform;

namespace BearingChecker.Core.Models
{
    public enum BCDeviceMode
    {
        Waiting,
        Ready,
        Factory,
        Autotest,
        Measurement,
        USBD
    }

    public delegate void BCDeviceModeChanged(System.Object sender, BCDeviceModeEventArgs e);
}
