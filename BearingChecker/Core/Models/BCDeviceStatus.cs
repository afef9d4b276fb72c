/*
 * Sensor link states, and the handler raised with the old and new status on each change.
 */
using System;

namespace BearingChecker.Core.Models
{
    public enum BCDeviceStatus
    {
        Connecting,
        Connected,
        Disconnecting,
        Disconnected
    }

    public delegate void BCDeviceStatusChanged(System.Object sender, BCDeviceStatusEventArgs e);
}
