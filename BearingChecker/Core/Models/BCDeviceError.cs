/*
 * Kinds of sensor failure: connection, configuration, status and inactivity timeout.
 */
namespace BearingChecker.Core.Models
{
    public enum BCDeviceError
    {
        ErrorConnection,
        ErrorConfiguration,
        ErrorStatus,
        ErrorInactivityTimeout
    }
}
